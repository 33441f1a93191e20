/*
 * Records use of named features in a FreeUse table holding a date and a count. GetFreeUse finds a
 * feature's row, Add inserts one, and Update saves changed DateUsed or UseCount by Id.
 */
using SQLite;
using System;
using System.Linq;

namespace VelvotiaModels
{
    public class FreeUseManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public FreeUseManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            //add table if not exists
            dbConn.CreateTable<FreeUse>();

        }

        /// <summary>
        /// Feature has no unique constraint, so the first match is returned, or null when the
        /// feature has no row.
        /// </summary>
        public FreeUse GetFreeUse(string feature)
        {
            return DbConn.Table<FreeUse>().FirstOrDefault(x => x.Feature == feature);
        }

        public bool Add(FreeUse freeUse)
        {
            return DbConn.Insert(freeUse) > 0;
        }

        /// <summary>
        /// Matches on Id, so an object never inserted, whose Id is 0, updates nothing and yields
        /// false.
        /// </summary>
        public bool Update(FreeUse freeUse)
        {
            return DbConn.Update(freeUse) > 0;
        }

        public class FreeUse
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public DateTime DateUsed { get; set; }

            public string Feature { get; set; }
            public int UseCount { get; set; }
        }
    }
}
