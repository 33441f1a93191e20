/*
 * Tracks boards collected for follow and unfollow tasks, moving each row through flag states:
 * collected (no flags set), queued (IsQueued or IsAutoQueue), then posted (IsPosted).
 * GetFollowBoards, GetQueuedFollowBoards and GetUnpostedFollowBoard read those stages, and
 * UpdateFollowBoard writes flag changes back. GetBoardToUnfollow picks posted, hidden rows old
 * enough to undo. The two delete methods that take a board argument clear the collected or the
 * queued stage for one board, account and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static VelvotiaModels.FollowBoardManager;
using static VelvotiaModels.FollowerManager;
using SQLite;


namespace VelvotiaModels
{
    public class FollowBoardManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public class FollowBoard
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public int AccountId { get; set; }
            public int BoardId { get; set; }
            public string Name { get; set; }
            public string FollowBoardId { get; set; }
            public string BoardName { get; set; }
            public string ImageThumbnail { get; set; }
            public bool IsAutoQueue { get; set; }
            public bool IsQueued { get; set; }
            public bool IsPosted { get; set; }
            public bool IsAutoPosted { get; set; }
            public bool IsHide { get; set; }
            
            public bool IsError { get; set; }
            public string ErrorName { get; set; }
            public string CreatorName { get; set; }
            public string CreatorUsername { get; set; }
            public string url { get; set; }
            public string Privacy { get; set; }
            public int PinCount { get; set; }
            public DateTime CollectedOn { get; set; }
            public DateTime QueuedOn { get; set; }
            public DateTime PostedOn { get; set; }
            public DBGlobals.TaskType Type { get; set; }
        }
        public FollowBoardManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<FollowBoard>();
        }
        public int DeleteFollowBoards(int accountID)
        {
            return (DbConn.Table<FollowBoard>().Delete(fb => fb.AccountId == accountID));
        }
        /// <summary>
        /// Each item is checked against stored rows only, before any insert, so two equal items in
        /// the same list are both inserted. The remaining items go in with one transaction and the
        /// count inserted is returned; an empty or fully known list inserts nothing.
        /// </summary>
        public int SaveFollowBoards(List<FollowBoard> boards)
        {
            var newBoards = new List<FollowBoard>();

           foreach (var board in boards)
            {
               if (!IsFollowBoardExisting(board.BoardId, board.AccountId, board.FollowBoardId, board.Type))
                {
                    newBoards.Add(board);
                }
            }
           return DbConn.InsertAll(newBoards, true);
        }
        public int UpdateFollowBoard(FollowBoard board)
        {
            return DbConn.Update(board);
        }
        public int DeleteFollowBoard(FollowBoard board)
        {
            return DbConn.Delete(board);
        }

        /// <summary>
        /// Clears untouched collected rows for one board, account and type, while queued, hidden,
        /// errored and posted rows stay. IsAutoPosted is not tested, so a row with only that flag
        /// set is deleted here even though GetFollowBoards leaves it out.
        /// </summary>
        public int DeleteFollowBoards(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<FollowBoard>()
            .Delete(fb => fb.BoardId == boardId &&
                  fb.AccountId == accountId &&
                  fb.Type == taskType &&
                  fb.IsHide == false && fb.IsQueued == false && fb.IsError == false && fb.IsAutoQueue == false && fb.IsPosted == false);
        }

        /// <summary>
        /// Clears queued rows not yet posted; hidden or errored ones stay.
        /// </summary>
        public int DeletePendingBoards(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<FollowBoard>()
            .Delete(fb => fb.BoardId == boardId &&
                  fb.AccountId == accountId &&
                  fb.Type == taskType &&
                  fb.IsHide == false && fb.IsError == false && (fb.IsQueued == true || fb.IsAutoQueue == true) && fb.IsPosted == false);
        }

        public bool IsFollowBoardExisting(int boardId, int accountId, string fbId, DBGlobals.TaskType manageType)
        {
            return DbConn.Table<FollowBoard>().Any(fb => fb.BoardId == boardId && fb.AccountId == accountId && fb.FollowBoardId == fbId && fb.Type == manageType);
        }
      
        public List<FollowBoard> GetFollowBoards(int accountId, DBGlobals.TaskType manageType)
        {
            return DbConn.Table<FollowBoard>()
                 .Where(fb => fb.AccountId == accountId &&
                       fb.Type == manageType &&
                       fb.IsQueued == false &&
                       fb.IsHide == false &&
                       fb.IsAutoPosted == false &&
                       fb.IsAutoQueue == false &&
                       fb.IsPosted == false).ToList();
        }
        /// <summary>
        /// Unlike GetUnpostedFollowBoard, this does not exclude IsError rows, so a failed item
        /// still appears in the queue list but is never picked as the next one.
        /// </summary>
        public List<FollowBoard> GetQueuedFollowBoards(int accountId, DBGlobals.TaskType manageType)
        {
            return DbConn.Table<FollowBoard>()
                .Where(fb => fb.AccountId == accountId &&
                             fb.Type == manageType &&
                             (fb.IsQueued == true || fb.IsAutoQueue == true) &&
                             fb.IsHide == false &&
                             fb.IsPosted == false).ToList();
        }
        public FollowBoard GetFollowBoardByID(int taskId)
        {
            return DbConn.Table<FollowBoard>()
                .Where(fb => fb.Id == taskId)
                .FirstOrDefault();
        }

        /// <summary>
        /// Oldest QueuedOn comes first, so queued rows are worked in the order they were queued;
        /// returns null when nothing is pending.
        /// </summary>
        public FollowBoard GetUnpostedFollowBoard(int accountId, DBGlobals.TaskType type)
        {
            return DbConn.Table<FollowBoard>()
                .Where(fb =>
                    fb.AccountId == accountId &&
                    fb.Type == type &&
                    fb.IsPosted == false &&
                    fb.IsHide == false &&
                    fb.IsError == false &&
                    (fb.IsQueued == true || fb.IsAutoQueue == true))
                .OrderBy(i => i.QueuedOn) 
                .FirstOrDefault();
        }

        public FollowBoard GetBoardToUnfollow(int accountId, int certainTime, DBGlobals.TaskType type)
        {
            // certainTime is in minutes. At 10:00 with 60, the cutoff is 09:00, so a row posted at
            // 08:30 qualifies and one posted at 09:30 waits. The earliest posted row is returned
            // first.
            var cutoffTime = DateTime.Now.AddMinutes(-certainTime);

            return DbConn.Table<FollowBoard>()
                .Where(fb =>
                    fb.AccountId == accountId &&
                    fb.Type == type &&
                    fb.IsPosted == true &&
                    fb.IsHide == true &&
                    fb.PostedOn <= cutoffTime)
                .OrderBy(fb => fb.PostedOn)
                .FirstOrDefault();
        }

        public List<FollowBoard> GetFollowedBoardsByDateRange(int accountId, DateTime startDate, DateTime endDate)
        {
            // An endDate of 15:30 becomes that day's midnight plus one day minus one tick, which
            // is the last tick of the same day, so the whole end day counts. startDate is cut to
            // its midnight too. No Type filter applies, so rows of every task type are returned.
            var inclusiveEndDate = endDate.Date.AddDays(1).AddTicks(-1);

            return DbConn.Table<FollowBoard>()
                .Where(fb => fb.AccountId == accountId && fb.IsPosted == true
                         && fb.PostedOn >= startDate.Date && fb.PostedOn <= inclusiveEndDate)
                .OrderBy(fb => fb.PostedOn)
                .ToList();
        }



    }
}
