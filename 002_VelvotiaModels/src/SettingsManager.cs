/*
 * Stores key and value pairs as rows in a SQLite table. Keys are not unique in the schema, so Get
 * returns the first matching row and Delete removes every row with that key.
 */
using System.Linq;

namespace VelvotiaModels
{
    public class SettingsManager
    {
        public string FileName { get; set; }
        public SQLite.SQLiteConnection DbConn { get; set; }
        public SettingsManager(string fileName, SQLite.SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<Settings>();
        }



        /// <summary>
        /// last_insert_rowid on the same connection returns the Id of the row just inserted.
        /// </summary>
        public long Insert(Settings settings)
        {
            DbConn.Insert(settings);
			string commandText = "SELECT last_insert_rowid();";
			return DbConn.ExecuteScalar<long>(commandText);
		}

        public bool Delete(string key)
        {
            return DbConn.Table<Settings>().Delete(x => x.Key == key) > 0 ? true : false;
        }

        public bool Update(Settings settings)
        {
            return DbConn.Update(settings) > 0 ? true : false;
		}

        /// <summary>
        /// Returns null when no row has the key.
        /// </summary>
        public Settings Get(string key)
        {
            return DbConn.Table<Settings>().FirstOrDefault(x => x.Key == key);
        }

        


        public class Settings
        {
            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public int Id { get; set; }
            public string Key { get; set; }
            public string Value { get; set; }
        }

    }
}
