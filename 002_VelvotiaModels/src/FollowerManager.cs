/*
 * Keeps a Follower table that pairs an account with a user id, created on construction when
 * missing. The one operation deletes all rows of an account and returns how many were removed.
 */
using SQLite;

namespace VelvotiaModels
{
    public class FollowerManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public FollowerManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            //add table if not exists
            dbConn.CreateTable<Follower>();

        }
        public int DeleteFollowers(int accountID)
        {
            return DbConn.Table<Follower>().Delete(f => f.AccountId == accountID);
        }

        public class Follower
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            [NotNull]
            public int AccountId { get; set; }
            public string UserId { get; set; }
        }
    }
}
