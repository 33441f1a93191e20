/*
 * Records users that were followed, one row per UserId, and reads them back for one board and
 * account within a range of days.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using VelvotiaModels;

namespace VelvotiaModels
{
    public class FollowedUserManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }

        public class FollowedUser
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string FullName { get; set; }
            public string Username { get; set; }
            public string UserId { get; set; }
            public string Gender { get; set; }
            public DateTime LastUpdated { get; set; }
            public DateTime NextUpdatedOn { get; set; }
            public int IsFollowed { get; set; }
            public DateTime FollowedDate { get; set; }
            public int AccountId { get; set; }
            public int BoardId { get; set; }
        }

        public FollowedUserManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<FollowedUser>();
        }
        public int SaveFollowedUserDetails(FollowedUser followedUser)
        {
            // Existence is checked on UserId alone, across all accounts and boards. The update
            // path writes by the Id primary key, so the object takes the stored row's Id first.
            // Returns the number of rows affected.
            if (!IsUserExist(followedUser.UserId))
            {
                return DbConn.Insert(followedUser);
            }
            else
            {
                // First cannot miss here, because IsUserExist has just found the UserId. The
                // stored AccountId and BoardId are replaced with the caller's, so saving a user
                // again under another account moves the single row to that account.
                followedUser.Id = DbConn.Table<FollowedUser>().First(f => f.UserId == followedUser.UserId).Id;
                return DbConn.Update(followedUser);
            }
        }
        private bool IsUserExist(string userId)
        {
            return DbConn.Table<FollowedUser>().Any(f => f.UserId == userId);

        }
        public List<FollowedUser> GetFollowedUsersByDateRange(int boardId , int accountId, DateTime startDate, DateTime endDate)
        {
            try
            {
                // Uses the same inclusive day range as FollowBoardManager: the end date's whole
                // day is kept by running to its last tick.
                var inclusiveEndDate = endDate.Date.AddDays(1).AddTicks(-1);
                return DbConn.Table<FollowedUser>()
                            .Where(p => p.BoardId == boardId && p.AccountId == accountId 
                            && p.FollowedDate >= startDate.Date 
                            && p.FollowedDate <= inclusiveEndDate)
                            .OrderBy(p => p.FollowedDate)
                            .ToList();
            }
            catch (Exception ex)
            {
                // Any failure is written to the console and an empty list is returned, so callers
                // see an error the same way as no matches.
                Console.WriteLine("Error in GetFollowedUsersByDateRange: " + ex.Message);
                return new List<FollowedUser>(); 
            }
        }

    }
}
