/*
 * Keeps boards collected for unfollowing in a SQLite table, per account and task type. A board
 * counts as already stored when its UnfollowBoardId, account and type match a row, and both the
 * single and bulk saves skip such boards. Every read except the error list leaves hidden boards
 * out. The auto list also keeps only rows flagged IsAutoUnfollow.
 */
using VelvotiaModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using static VelvotiaModels.FollowBoardManager;
using static VelvotiaModels.DBGlobals;

namespace VelvotiaModels
{
    public class UnfollowBoardManager
    {
        public string FileName { get; set; }
        public SQLite.SQLiteConnection DbConn { get; set; }

        public UnfollowBoardManager(string fileName, SQLite.SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<UnfollowBoard>();
        }

        public int DeleteUnfollowBoards(int accountID)
        {
            return DbConn.Table<UnfollowBoard>().Delete(ub => ub.AccountId == accountID);
        }

        /// <summary>
        /// Returns 1 when the board was inserted, or 0 when a matching row already existed.
        /// </summary>
        public int SaveUnfollowBoard(UnfollowBoard board)
        {
            if (!IsUnfollowBoardExisting(board.UnfollowBoardId, board.AccountId, board.Type))
            {
                return DbConn.Insert(board);
            }
            return 0;
        }

        /// <summary>
        /// Each board is checked only against stored rows, so two equal boards in one list are both
        /// inserted. Returns the number of rows inserted.
        /// </summary>
        public int SaveUnfollowBoards(List<UnfollowBoard>? boards)
        {
            var uniqueUnfollowBoards = boards.Where(b => !IsUnfollowBoardExisting(b.UnfollowBoardId, b.AccountId, b.Type)).ToList();
            return DbConn.InsertAll(uniqueUnfollowBoards);
        }

        public int UpdateUnfollowBoard(UnfollowBoard board)
        {
            return DbConn.Update(board);
        }

        /// <summary>
        /// BoardId is not part of this match.
        /// </summary>
        public bool IsUnfollowBoardExisting(string unfollowBoardId, int accountId, TaskType type)
        {
            return DbConn.Table<UnfollowBoard>().Any(ub => ub.UnfollowBoardId == unfollowBoardId && ub.AccountId == accountId && ub.Type == type);
        }

        public List<UnfollowBoard> GetUnfollowBoards(int accountId, TaskType type)
        {
            return DbConn.Table<UnfollowBoard>().Where(ub => ub.AccountId == accountId && ub.Type == type && ub.IsHide==false).ToList();
        }

        public List<UnfollowBoard> GetAutoUnfollowBoards(int accountId, TaskType type)
        {
            return DbConn.Table<UnfollowBoard>().Where(ub => ub.AccountId == accountId && ub.Type == type && ub.IsAutoUnfollow==true && ub.IsHide==false).ToList();
        }

        /// <summary>
        /// Unlike the other reads, this one includes hidden rows.
        /// </summary>
        public List<VelvotiaModels.UnfollowBoardManager.UnfollowBoard> GetErrorUnfollowBoards(int accountId, TaskType type)
        {
            return DbConn.Table<UnfollowBoard>().Where(ub => ub.AccountId == accountId && ub.Type == type && ub.IsError == true).ToList();
        }

        public int DeleteUnfollowBoard(UnfollowBoard board)
        {
            return DbConn.Delete(board);
        }

        /// <summary>
        /// Removes all of the account's rows for one task type; the single-argument overload
        /// removes every type.
        /// </summary>
        public int DeleteUnfollowBoards(int accountId, TaskType type)
        {
            return DbConn.Table<UnfollowBoard>().Delete(ub => ub.AccountId == accountId && ub.Type == type);
        }

        /// <summary>
        /// Looks up by the table's own Id, not by UnfollowBoardId, and returns null when no row
        /// matches.
        /// </summary>
        public UnfollowBoard GetFollowBoardByID(int taskId)
        {
            return DbConn.Table<UnfollowBoard>().Where(ub => ub.Id == taskId).FirstOrDefault();
        }

        /// <summary>
        /// One collected board. Id is set by SQLite on insert, and CreatedDate is kept as text.
        /// </summary>
        public class UnfollowBoard
		{
			[PrimaryKey, AutoIncrement]
			public int Id { get; set; }
		
		
			public int BoardId { get; set; }
			public int AccountId { get; set; }
			public string UnfollowBoardId { get; set; }
			public string Name { get; set; }
			public string Description { get; set; }
			public string Url { get; set; }
			public string ImageThumbnail { get; set; }
			public string CreatedDate { get; set; }
			public string Privacy { get; set; }
			public bool IsAutoUnfollow { get; set; }
			public bool IsPosted { get; set; }
			public bool IsHide { get; set; }
			public bool IsError { get; set; }
			public int PinCount { get; set; }
			public int CollaboratorsCount { get; set; }
			public int FollowersCount { get; set; }
			public string CreatorUrl { get; set; }
			public string CreatorFirstName { get; set; }
			public string CreatorLastName { get; set; }
			public string CreatorUserName { get; set; }

			public string ErrorName { get; set; }

			public DateTime PostedOn { get; set; }
			public DateTime CollectedOn { get; set; }
			public TaskType Type { get; set; }

	
		}
    }
}
