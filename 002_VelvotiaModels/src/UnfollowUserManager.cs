/*
 * Keeps UnfollowUser rows in a SQLite table on a connection the caller supplies, and the
 * constructor creates that table before any other method can query it. Every query is scoped to an
 * AccountId. Saving acts as an upsert keyed on UserId and account, and reads return only rows that
 * are neither posted nor hidden.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelvotiaModels
{
    public class UnfollowUserManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        /// <summary>
        /// CreateTable leaves an existing table in place, so the table is ready whenever the
        /// manager is built on an already populated database.
        /// </summary>
        public UnfollowUserManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<UnfollowUser>();
        }
        /// <summary>
        /// Deletes all of the account's rows whatever their Type, and returns how many were
        /// removed.
        /// </summary>
        public int DeleteUnfollowUsers(int accountID)
        {
            return DbConn.Table<UnfollowUser>().Delete(uu => uu.AccountId == accountID);
        }
        /// <summary>
        /// Narrower than DeleteUnfollowUsers: only rows of the account whose Type equals taskType
        /// are deleted.
        /// </summary>
        public int DeleteAlUnlFollowUsers(int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<UnfollowUser>().Delete(u =>
            u.AccountId == accountId && u.Type == taskType);
        }
        /// <summary>
        /// Existence is checked on UserId and the given accountId. Update matches rows by the
        /// primary key Id, so the entry takes the stored row's Id first. Returns rows affected.
        /// </summary>
        public int SaveUnFollowUsers(UnfollowUser unfollowUser, int accountId)
        {
            if (!IsExist(unfollowUser.UserId, accountId))
            {
                return DbConn.Insert(unfollowUser);
            }
            else
            {
                // First cannot come up empty here, because IsExist has just matched the same
                // UserId and account.
                unfollowUser.Id = DbConn.Table<UnfollowUser>().First(u => u.UserId == unfollowUser.UserId && u.AccountId == accountId).Id;
                return DbConn.Update(unfollowUser);
            }
        }
        /// <summary>
        /// Both fields must match, so one user can hold a separate row under each account.
        /// </summary>
        public bool IsExist(String userId, int accountId)
        {
            return DbConn.Table<UnfollowUser>().Any(u => u.UserId == userId && u.AccountId == accountId);
        }
        public List<UnfollowUser> GetUnfollowUsers(int accountId)
        {
            // Returns the pending rows; a row with IsPosted or IsHide set to true is left out.
            return DbConn.Table<UnfollowUser>().Where(u => (u.AccountId == accountId) && (u.IsPosted == false) && (u.IsHide == false)).ToList();
        }
        public int UpdateUnfollowUser(UnfollowUser unfollowUser)
        {
            return DbConn.Update(unfollowUser);
        }
        /// <summary>
        /// Matches on the primary key Id and returns null when no row has it.
        /// </summary>
        public UnfollowUser GetUnfollowUserById(int taskId)
        {
            return DbConn.Table<UnfollowUser>().Where(u => u.Id == taskId).FirstOrDefault();
        }
        public class UnfollowUser
        {
            /// <summary>
            /// Id has no auto-increment, so the value set on the object is the value stored.
            /// </summary>
            [PrimaryKey]
            public int Id { get; set; }
            public int BoardId { get; set; }
            public int AccountId { get; set; }
            public String UserId { get; set; }
            public String FirstName { get; set; }
            public String LastName { get; set; }
            public String UserName { get; set; }
            public String ImageSmallUrl { get; set; }
            public String Url { get; set; }
            public String Bio { get; set; }
            public String AccountType { get; set; }
            public bool IsPosted { get; set; }
            public bool IsHide { get; set; }
            public bool IsError { get; set; }
            public string ErrorName { get; set; }
            public int PinsCount { get; set; }
            public int FollowingCount { get; set; }
            public int FollowersCount { get; set; }
            public String BoardsCount { get; set; }
            public DateTime CreateDate { get; set; }
            public DateTime CollectedOn { get; set; }
            public DateTime PostedOn { get; set; }
            /// <summary>
            /// DeleteAlUnlFollowUsers filters on this field.
            /// </summary>
            public DBGlobals.TaskType Type { get; set; }

        }
    }
}
