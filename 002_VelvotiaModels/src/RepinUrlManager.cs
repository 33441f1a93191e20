/*
 * Stores source URLs in one SQLite table, each tied to an account, a board and a task type.
 * UserFollow rows with BoardId 0 are profile-level URLs: GetProfileUrls reads them and
 * ClearAllProfileUrls clears them. All other rows belong to a board. Saving skips a URL already
 * stored for the same board, account and type, so a URL can appear once per board.
 */
using SQLite;
using System;
using System.Linq;
using System.Collections.Generic;
using static VelvotiaModels.RepinUrlManager;
using static VelvotiaModels.DBGlobals;
using DBGlobals = VelvotiaModels.DBGlobals;

namespace VelvotiaModels
{
    public class RepinUrlManager
    {
        public string FileName { get; set; }
        public SQLite.SQLiteConnection DbConn { get; set; }

        public RepinUrlManager(string fileName, SQLite.SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<RepinUrl>();
        }

        /// <summary>
        /// Both branches filter by account, board and type, so UserFollow URLs are also read per
        /// board.
        /// </summary>
        public List<string> GetBoardUrls(int boardId, int accountId,TaskType taskType)
        {
		
			if (taskType == DBGlobals.TaskType.UserFollow)
			{
				return DbConn.Table<RepinUrl>()
			.Where(ru => ru.AccountId == accountId && ru.BoardId == boardId &&  ru.Type == taskType)
			.Select(ru => ru.Url).ToList();
			}
			else
			{
				return DbConn.Table<RepinUrl>()
				.Where(ru => ru.BoardId == boardId && ru.AccountId == accountId && ru.Type == taskType)
				.Select(ru => ru.Url).ToList();
			}

			

		}

		/// <summary>
		/// Profile URLs are the UserFollow rows with BoardId 0.
		/// </summary>
		public List<string> GetProfileUrls(int accountId)
		{
			return DbConn.Table<RepinUrl>()
		.Where(ru => ru.AccountId == accountId && ru.Type == TaskType.UserFollow && ru.BoardId == 0)
		.Select(ru => ru.Url).ToList();
		}

		/// <summary>
		/// Every new URL gets the same SelectPinCount. Returns how many rows were inserted. A URL
		/// repeated inside the list is inserted once per occurrence, because only stored rows are
		/// checked.
		/// </summary>
		public int SaveBoardUrl(List<string> boardUrls, int boardID, int accountID, int selectPinCount, TaskType taskType)
        {
            List<RepinUrl> selectedUrls = new List<RepinUrl>();

            foreach (string boardUrl in boardUrls)
            {
                if (!IsBoardUrlExist(boardUrl, boardID, accountID, taskType))
                {
                    selectedUrls.Add(new RepinUrl() { Url = boardUrl, BoardId = boardID, AccountId = accountID, Type = taskType, SelectPinCount = selectPinCount });
                }
            }
            return DbConn.InsertAll(selectedUrls);
        }


        /// <summary>
        /// One saved URL; Id is set by SQLite on insert.
        /// </summary>
        public class RepinUrl
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public int BoardId { get; set; }
            public string Url { get; set; }
            public int AccountId { get; set; }
            public TaskType Type { get; set; }

            public int SelectPinCount { get; set; }
        }

        public bool IsBoardUrlExist(string boardUrl, int boardID, int accountID, TaskType taskType)
        {

            return DbConn.Table<RepinUrl>().Any(ru =>
                         ru.Url == boardUrl &&
                         ru.BoardId == boardID &&
                         ru.AccountId == accountID &&
                         ru.Type == taskType
               );
        }

        public int DeleteRepinUrl(int accountID)
        {
            return DbConn.Table<RepinUrl>().Delete(ru => ru.AccountId == accountID);
        }

        /// <summary>
        /// For UserFollow the board is ignored, so the URL is removed from every board of the
        /// account. Other types remove it only from the given board. Returns true if at least one
        /// row was deleted.
        /// </summary>
        public bool DeleteSingleBoardUrl(string url,int boardId,  int accountId, TaskType taskType)
        {
			int n;
			if (taskType == DBGlobals.TaskType.UserFollow)
			{
			    n = DbConn.Table<RepinUrl>()
				.Delete(ru => ru.Url == url && ru.AccountId == accountId && ru.Type == taskType);
			}
			else
			{
				n = DbConn.Table<RepinUrl>()
				.Delete(ru => ru.Url == url && ru.BoardId == boardId && ru.AccountId == accountId && ru.Type == taskType);
			}

			return n > 0 ? true : false;
        }

        public int ClearAllBoardUrls(int boardId, int accountId, TaskType taskType)
        {
			if (taskType == DBGlobals.TaskType.UserFollow)
			{
				return DbConn.Table<RepinUrl>().Delete(ru =>  ru.AccountId == accountId  && ru.Type == taskType && ru.BoardId == boardId);

			}
			return DbConn.Table<RepinUrl>().Delete(ru => ru.BoardId ==boardId && ru.AccountId == accountId && ru.Type == taskType);
		
		}

		/// <summary>
		/// Unlike GetProfileUrls, this uses the caller's task type instead of fixing it to
		/// UserFollow.
		/// </summary>
		public int ClearAllProfileUrls(int accountId, TaskType taskType)
		{
			return DbConn.Table<RepinUrl>().Delete(ru => ru.BoardId == 0 && ru.AccountId == accountId && ru.Type == taskType);
		}
	}

}
