/*
 * Keeps the stored accounts in one SQLite table and offers lookups by row Id or by the UserID
 * string, plus insert, update and delete. The table is created when the manager is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;


namespace VelvotiaModels
{
    public class AccountManager
    {
       
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public class Account
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string UName { get; set; }
            public string UserID { get; set; }
            public string AccountUrl { get; set; }
            public string Bparam { get; set; }
            public string CsrfToken { get; set; }
            public string Session { get; set; }
            public string Password { get; set; }
            public string UserName { get; set; }
            public string ProfileImage { get; set; }
            public bool IsAuthorized { get; set; }
            public bool IsAutoPost { get; set; }
        }
        public AccountManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<Account>();
        }
        public bool IsAccountExist(string userId)
        {
            return DbConn.Table<Account>().Any(x => x.UserID == userId);
        }
        /// <summary>
        /// Inserts without looking at existing UserID values; IsAccountExist is the separate check
        /// for that.
        /// </summary>
        public bool AddAccount(Account account)
        {
            return DbConn.Insert(account) > 0;
        }
        public int GetAccountIdByUserId(string userId)
        {
            try
            {
                // FirstOrDefault gives null when no UserID matches, so reading .Id throws. The
                // catch turns that into 0, which no autoincrement row id takes because those start
                // at 1.
                return DbConn.Table<Account>().Where(x => x.UserID == userId).FirstOrDefault().Id;
            }
            catch (Exception) {

                return 0;


            }
        }
        public List<Account> GetAccounts()
        {
            return DbConn.Table<Account>().ToList();
        }
        public int DeleteAccount(int accountID)
        {
            // Removes the account row only and returns the count removed. Rows that the other
            // managers keep under this AccountId are deleted through their own methods.
            return (DbConn.Table<Account>().Delete(a => a.Id == accountID));
        }
        public Account GetAccountById(int id)
        {
            return DbConn.Table<Account>().Where(a => a.Id == id).FirstOrDefault();
        }

        public int UpdateAccount(Account account)
        {
            return DbConn.Update(account);
        }
    }
}
