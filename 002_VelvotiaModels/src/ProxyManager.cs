/*
 * Keeps proxy entries for each account in a SQLite table, with several rows allowed per account.
 * Callers can read the raw per-row list or a single merged Proxy object.
 */
using System.Collections.Generic;
using System.Linq;
using static VelvotiaModels.RepinUrlManager;

namespace VelvotiaModels
{
    public class ProxyManager
    {
        public string FileName { get; set; }
        public SQLite.SQLiteConnection DbConn { get; set; }

        public ProxyManager(string fileName, SQLite.SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<Proxy>();
        }

        public bool SaveProxyDetails(Proxy proxy)
        {
            return DbConn.Insert(proxy) > 0 ? true : false;
        }

        /// <summary>
        /// Merges all of the account's rows into one Proxy: the IPs are joined by newlines,
        /// UseProxy is true if any row has it, and Id comes from the first row. For rows with IP
        /// "A" then "B", IP becomes "A\nB". Returns null when the account has no rows.
        /// </summary>
        public Proxy? GetProxy(int accountId)
        {
         

            var proxies = DbConn.Table<Proxy>()
                           .Where(p => p.AccountId == accountId)
                           .ToList();
            if (!proxies.Any())
            {
                return null;
            }

            var firstProxy = proxies.First();
		   return new Proxy()
		   {
				   Id = firstProxy.Id,
				   AccountId = accountId,
				   IP = string.Join("\n", proxies.Select(p => p.IP)),
				   UseProxy = proxies.Any(p => p.UseProxy)
		   };

		}

        public int DeleteProxy(int accountID)
        {
            return DbConn.Table<Proxy>().Delete(pr => pr.AccountId == accountID);
        }
        /// <summary>
        /// Removes one proxy row, matched by both account and row Id.
        /// </summary>
        public int DeleteProxy(int accountID, int id)
        {
            return DbConn.Table<Proxy>().Delete(pr => pr.AccountId == accountID && pr.Id == id);
        }

        public bool UpdateProxy(Proxy proxy)
        {
            return DbConn.Update(proxy) > 0 ? true : false;
        }
        public List<Proxy> GetProxies(int accountId)
        {
            return DbConn.Table<Proxy>().Where(p => p.AccountId == accountId).ToList();
        }

        /// <summary>
        /// One row per proxy entry; Id is set by SQLite on insert.
        /// </summary>
        public class Proxy
        {
            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public int Id { get; set; }
            public int AccountId { get; set; }
            public string IP { get; set; }
            public bool UseProxy { get; set; }
      
        }

    }
}
