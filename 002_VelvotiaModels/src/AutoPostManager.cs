/*
 * Keeps one scheduling row per account, board and task type for automatic tasks, except that the
 * four follow/unfollow types are keyed by account and type alone. SaveForAutoPost and GetAutoPost
 * apply the same key rule, so a row saved by one is found by the other. GetAutoPosts returns the
 * rows that are due, and the caller moves them forward with UpdateAutoPost. DeleteAutoPost clears
 * an account's rows of every type.
 */
using SQLite;

namespace VelvotiaModels
{
    public class AutoPostManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public class AutoPost
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public int AccountId { get; set; }
            public int BoardId { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string Link { get; set; }
            public int MinimumGap { get; set; }
            public int MaximumGap { get; set; }
            public int CertainTime { get; set; }
            public DateTime LastUpdatedOn { get; set; }
            public DateTime NextUpdatedOn { get; set; }
            public bool IsAutomatically { get; set; }
            public bool IsAutoQueue { get; set; }
            public DBGlobals.TaskType Type { get; set; }
        }

        public AutoPostManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<AutoPost>();
        }

        public bool IsAutoPostExisting(int accountID, DBGlobals.TaskType managerType)
        {
            return DbConn.Table<AutoPost>().Any(a => a.AccountId == accountID && a.Type == managerType);
        }

        /// <summary>
        /// Upserts and returns the count of rows written. For follow/unfollow types, boardID is
        /// ignored when searching: saving BoardFollow for account 3 with board 7 and then with
        /// board 9 updates one row, and its BoardId stays 7 because the update path never writes
        /// BoardId or Type. Both paths set NextUpdatedOn to now, so an IsAutomatically row becomes
        /// due for GetAutoPosts straight away.
        /// </summary>
        public int SaveForAutoPost(int boardID, int accountID, int minimumGap, int maximumGap, bool automatically, bool autoqueue, string title, string description, string link, int certaintime, DBGlobals.TaskType manageType)
        {
            AutoPost existingAutoPost;

            if (manageType == DBGlobals.TaskType.BoardFollow || manageType == DBGlobals.TaskType.BoardUnfollow ||
                manageType == DBGlobals.TaskType.UserFollow || manageType == DBGlobals.TaskType.UserUnfollow)
            {
                existingAutoPost = DbConn.Table<AutoPost>()
                    .FirstOrDefault(a => a.AccountId == accountID && a.Type == manageType);
            }
            else
            {
                existingAutoPost = DbConn.Table<AutoPost>()
                    .FirstOrDefault(a => a.BoardId == boardID && a.AccountId == accountID && a.Type == manageType);
            }

            if (existingAutoPost == null)
            {
                var autoPost = new AutoPost
                {
                    AccountId = accountID,
                    BoardId = boardID,
                    Type = manageType,
                    MinimumGap = minimumGap,
                    MaximumGap = maximumGap,
                    LastUpdatedOn = DateTime.Now,
                    NextUpdatedOn = DateTime.Now,
                    IsAutomatically = automatically,
                    IsAutoQueue = autoqueue,
                    Description = description,
                    Link = link,
                    CertainTime = certaintime,
                    Title = title
                };
                return DbConn.Insert(autoPost);
            }
            else
            {
                existingAutoPost.MinimumGap = minimumGap;
                existingAutoPost.MaximumGap = maximumGap;
                existingAutoPost.LastUpdatedOn = DateTime.Now;
                existingAutoPost.NextUpdatedOn = DateTime.Now;
                existingAutoPost.IsAutomatically = automatically;
                existingAutoPost.IsAutoQueue = autoqueue;
                existingAutoPost.Description = description;
                existingAutoPost.Link = link;
                existingAutoPost.CertainTime = certaintime;
                existingAutoPost.Title = title;

                return DbConn.Update(existingAutoPost);
            }
        }

        public AutoPost GetAutoPost(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            // Must keep the same four-type list as SaveForAutoPost; returns null when no row
            // matches.
            if (taskType == DBGlobals.TaskType.BoardFollow || taskType == DBGlobals.TaskType.BoardUnfollow ||
                taskType == DBGlobals.TaskType.UserFollow || taskType == DBGlobals.TaskType.UserUnfollow)
            {
                return DbConn.Table<AutoPost>()
                    .FirstOrDefault(a => a.AccountId == accountId && a.Type == taskType);
            }
            else
            {
                return DbConn.Table<AutoPost>()
                    .FirstOrDefault(a => a.BoardId == boardId && a.AccountId == accountId && a.Type == taskType);
            }
        }

        /// <summary>
        /// Deletes the account's rows of every task type and returns the count removed.
        /// </summary>
        public int DeleteAutoPost(int accountID)
        {
            return DbConn.Table<AutoPost>().Delete(ap => ap.AccountId == accountID);
        }

        public List<AutoPost> GetAutoPosts()
        {
            // A row is due when NextUpdatedOn is strictly before now. It keeps being returned on
            // every call until NextUpdatedOn is moved past the current time, for example through
            // UpdateAutoPost. Rows with IsAutomatically false are never returned.
            return DbConn.Table<AutoPost>().Where(a => a.NextUpdatedOn < DateTime.Now && a.IsAutomatically).ToList();
        }

        /// <summary>
        /// Writes every column by the Id primary key and returns 0 when that Id is not stored.
        /// </summary>
        public int UpdateAutoPost(AutoPost autoPost)
        {
            return DbConn.Update(autoPost);
        }
    }
}
