/*
 * Stores the boards known for each account. For saving, a board is identified by the BoardId
 * string together with AccountId, not by the Id primary key. The readers return an account's
 * boards in Id order, optionally narrowed to selected ones and to those not flagged IsDeleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SQLite;

namespace VelvotiaModels
{
    public class BoardManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public class Board
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string BoardUrl { get; set; }
            public string BoardId { get; set; }
            public string BoardName { get; set; }
            public int AccountId { get; set; }
            public bool IsAutoQueue { get; set; }
            public bool IsAutomaticallyPin { get; set; }
            public DBGlobals.TaskType Type { get; set; }
            public string ErrorName { get; set; }
            public bool IsSelectedBoard { get; set; }
            public bool BCheck { get; set; }
            public DateTime NextSearchOn { get; set; }
            public bool IsDeleted { get; set; }
        }
        public BoardManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<Board>();
        }
        public bool IsBoardExisting(string boardID, int accountID)
        {
            return DbConn.Table<Board>().Any(b => b.BoardId == boardID && b.AccountId == accountID);
        }
        /// <summary>
        /// Upsert. For a new board, NextSearchOn is set to now before the insert. For an existing
        /// one, the stored Id is copied in and every column is overwritten with the caller's
        /// values, including NextSearchOn as passed. Returns the count of rows written.
        /// </summary>
        public int SaveBoard(Board board)
        {
            var existingBoard = DbConn.Table<Board>().FirstOrDefault(b => b.BoardId == board.BoardId && b.AccountId == board.AccountId);
            if (existingBoard == null)
            {
                board.NextSearchOn = DateTime.Now;
                return DbConn.Insert(board);
            }
            else if (existingBoard != null)
            {
                board.Id = existingBoard.Id;
                return DbConn.Update(board);
            }
            return 0;
        }

        public int SaveBoards(List<Board> boards)
        {
            // Inserts the whole list in one transaction, without the BoardId/AccountId check that
            // SaveBoard makes, and leaves NextSearchOn as each object holds it.
            return DbConn.InsertAll(boards, true);
        }
        /// <summary>
        /// Same as GetSelectedBoards, but also drops rows flagged IsDeleted.
        /// </summary>
        public List<Board> GetNotDeletedBoards(int accountID)
        {
            return DbConn.Table<Board>()
                .Where(b => b.AccountId == accountID && b.IsSelectedBoard && !b.IsDeleted)
                .OrderBy(b => b.Id)
                .ToList();
        }
        public List<Board> GetSelectedBoards(int accountId)
        {
            return DbConn.Table<Board>().Where(b => b.AccountId == accountId && b.IsSelectedBoard).OrderBy(b => b.Id).ToList();
        }
        public List<Board> GetBoards(int accountId)
        {
            return DbConn.Table<Board>().Where(b => b.AccountId == accountId).OrderBy(b => b.Id).ToList();
        }
        public Board GetBoardById(int id)
        {
            return DbConn.Table<Board>().FirstOrDefault(b => b.Id == id);
        }
        public int DeleteBoard(int accountID)
        {
            return (DbConn.Table<Board>().Delete(b => b.AccountId == accountID));
        }
        /// <summary>
        /// Removes only selected rows for this board and account, so an unselected row with the
        /// same BoardId stays. The overload above removes every board of the account.
        /// </summary>
        public int DeleteBoard(string boardId, int accountId)
        {
            return (DbConn.Table<Board>()
                .Delete(b =>
                    b.BoardId == boardId &&
                    b.AccountId == accountId &&
                    b.IsSelectedBoard));
        }
        public int UpdateBoardSelection(Board board)
        {
            return DbConn.Update(board);
        }
    }
}
