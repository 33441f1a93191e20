/*
 * Keeps users collected for follow tasks and moves them through a lifecycle held in boolean flags
 * on each FollowUser row. Rows with neither queue flag set form the collected list. Rows with
 * IsQueued or IsAutoQueue set form the queue, and GetUnpostedFollowUser picks the earliest-queued
 * of these that is still pending. Posted rows become candidates for GetUserToUnfollow once enough
 * minutes have passed since PostedOn. Rows move between these sets as callers change the flags and
 * save through UpdateFollowUser, which matches on Id. An object must therefore keep the Id it was
 * read with.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelvotiaModels
{
    public class FollowUserManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public FollowUserManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            //create table if not exists
            dbConn.CreateTable<FollowUser>();
        }
        /// <summary>
        /// Duplicates are judged by board, account, UserId and type. New rows are inserted with the
        /// flags the caller already set, which decides which list they land in. The result is the
        /// inserted count, and repeats inside the input list are not filtered.
        /// </summary>
        public int SaveFollowUsers(List<FollowUser> users)
        {
            List<FollowUser> newUsers = new List<FollowUser>();
            //do duplicate check
            foreach (var user in users)
            {
                if (!IsUserExist(user.BoardId, user.AccountId, user.UserId, user.Type))
                {
                    newUsers.Add(user);
                }
            }
            return DbConn.InsertAll(newUsers, true);
        }
        public bool IsUserExist(int boardId, int accountId, string userId, DBGlobals.TaskType type)
        {
            return DbConn.Table<FollowUser>().Any(u => u.BoardId == boardId && u.UserId == userId && u.AccountId == accountId && u.Type == type);
        }
        /// <summary>
        /// Removes every follow user of the account across all boards and types.
        /// </summary>
        public int DeleteFollowUsers(int accountID)
        {
            return DbConn.Table<FollowUser>().Delete(fu => fu.AccountId == accountID);
        }

        /// <summary>
        /// Only rows with neither queue flag are removed, so the queue survives. Posted status is
        /// not checked, so unqueued posted rows are deleted as well.
        /// </summary>
        public int DeleteAllFollowUsers(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<FollowUser>().Delete(u => u.BoardId == boardId && u.AccountId == accountId && u.Type == taskType
            && u.IsQueued == false && u.IsAutoQueue == false);
        }
        /// <summary>
        /// Only queued rows that are still waiting are removed. Posted, hidden and error rows are
        /// kept, and posted ones remain visible to GetUserToUnfollow.
        /// </summary>
        public int DeletePendingFollowUsers(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<FollowUser>().Delete(u => u.BoardId == boardId && u.AccountId == accountId && u.Type == taskType
            && u.IsHide == false && u.IsError == false && u.IsPosted == false && (u.IsQueued == true || u.IsAutoQueue == true));
        }
        /// <summary>
        /// There is no board condition, so the list spans every board of the account.
        /// </summary>
        public List<FollowUser> GetFollowUsers(int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<FollowUser>().Where(u => u.AccountId == accountId && u.Type == taskType && u.IsQueued == false && u.IsAutoQueue == false && u.IsPosted == false && u.IsHide == false).ToList();
        }
        public int UpdateFollowUser(FollowUser user)
        {
            return DbConn.Update(user);
        }
        public List<FollowUser> GetQueuedFollowUsers(int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<FollowUser>().Where(u => u.AccountId == accountId && u.Type == taskType && (u.IsQueued == true || u.IsAutoQueue == true) && u.IsPosted == false && u.IsHide == false).ToList();
        }
        /// <summary>
        /// Returns null when no row has that Id.
        /// </summary>
        public FollowUser GetFollowUserById(int taskId)
        {
            return DbConn.Table<FollowUser>().FirstOrDefault(u => u.Id == taskId);

        }
        /// <summary>
        /// An error row is skipped here, so a user marked IsError is not handed out again by this
        /// query. Returns null when nothing is waiting.
        /// </summary>
        public FollowUser GetUnpostedFollowUser(int accountId, DBGlobals.TaskType type)
        {
            return DbConn.Table<FollowUser>().Where(u => u.AccountId == accountId && u.Type == type
            && u.IsPosted == false && u.IsHide == false && u.IsError == false && (u.IsQueued == true || u.IsAutoQueue == true))
                    .OrderBy(i => i.QueuedOn)
                    .FirstOrDefault();
        }
        /// <summary>
        /// With certainTime 60 at 14:00 the cutoff is 13:00, so only users posted at or before
        /// 13:00 qualify. The wait runs from PostedOn, and the pick is the oldest PostedOn.
        /// DateTime.Now is local time, so PostedOn must be stored in local time as well. A followed
        /// user keeps IsHide false until the unfollow sets it, so each user is unfollowed once.
        /// </summary>
        public FollowUser GetUserToUnfollow(int accountId, int certainTime, DBGlobals.TaskType type)
        {
            // certainTime is in minutes. A value of 0 makes any posted user eligible at once, and
            // a negative value moves the cutoff into the future.
            var cutoffTime = DateTime.Now.AddMinutes(-certainTime);

            // Rows flagged IsUnfollowed, IsHide or IsError are left out. Returns null when no
            // posted user has waited long enough.
            return DbConn.Table<FollowUser>().Where(u => u.AccountId == accountId && u.Type == type
            && u.IsPosted == true &&
            u.IsHide == false &&
            u.IsError == false &&
            u.IsUnfollowed == false &&
            u.PostedOn <= cutoffTime)
            .OrderBy(u => u.PostedOn)
            .FirstOrDefault();
        }

        /// <summary>
        /// Every query in this class treats IsQueued and IsAutoQueue alike, and a row counts as
        /// queued when either is true.
        /// </summary>
        public class FollowUser
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public int BoardId { get; set; }
            public int AccountId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string FullName { get; set; }
            public string UserName { get; set; }
            public string UserId { get; set; }
            public string Gender { get; set; }
            public string ImageMediumUrl { get; set; }
            public string ImageXLargeUrl { get; set; }
            public string ImageSmallUrl { get; set; }
            public string ImageLargeUrl { get; set; }
            public string Url { get; set; }
            public bool IsAutoQueue { get; set; }
            public bool IsQueued { get; set; }
            public bool IsPosted { get; set; }
            public bool IsHide { get; set; }
            public bool IsUnfollowed { get; set; }
            /// <summary>
            /// ErrorName goes with IsError. Error rows are excluded by GetUnpostedFollowUser and
            /// GetUserToUnfollow and are kept by DeletePendingFollowUsers.
            /// </summary>
            public bool IsError { get; set; }
            public string ErrorName { get; set; }
            public int PinsCount { get; set; }
            public int FollowersCount { get; set; }
            public int BoardCount { get; set; }
            public DateTime CollectedOn { get; set; }
            public DateTime QueuedOn { get; set; }
            public DateTime PostedOn { get; set; }

            public DBGlobals.TaskType Type { get; set; }
        }
    }
}
