/*
 * Stores keyword rows in a SQLite table on the shared connection, and creates that table when the
 * manager is constructed. Each row is scoped by board, account and task type. Every lookup and
 * delete matches on all three fields, plus the keyword text where one is given. Keywords are saved
 * in batches, and any text already stored in that scope is skipped. They can be removed singly,
 * per scope or per account. Each row can also carry a bookmark string, which SaveBookmark updates
 * in place or inserts along with a new keyword row.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace VelvotiaModels
{
    public class FollowKeywordManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        /// <summary>
        /// CreateTable runs on every construction, and a table that already exists keeps its rows.
        /// </summary>
        public FollowKeywordManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            //add table if not exists
            dbConn.CreateTable<FollowKeyword>();
        }
        /// <summary>
        /// The keywords of one board of the account, as they are added, removed and cleared.
        /// </summary>
        public List<string> GetKeywords(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            // No ordering is applied, so the list follows whatever order SQLite returns the
            // matching rows in.
            return DbConn.Table<FollowKeyword>()
                .Where(k => k.BoardId == boardId && k.AccountId == accountId && k.Type == taskType)
                .Select(k=>k.Keywords)
                .ToList();
        }
        /// <summary>
        /// Each keyword costs one existence query before the single batch insert. The result is the
        /// number of rows inserted, which is 0 for an empty list or when every keyword is already
        /// stored. The check sees only stored rows, so repeats inside the list itself all pass it.
        /// For example, ["a","a"] with no stored "a" inserts two rows.
        /// </summary>
        public int SaveFollowKeywords(List<string> keywords, int boardId, int accountId, DBGlobals.TaskType keywordType)
        {
            List<FollowKeyword> newKeywords = new List<FollowKeyword>();
            //check for duplicate keywords
            foreach (var keywordText in keywords)
            {
                if (!IsKeywordExist(keywordText, boardId, accountId, keywordType))
                {
                    newKeywords.Add(new FollowKeyword { Keywords = keywordText, BoardId = boardId, AccountId = accountId, Type = keywordType });
                }
            }
            // Passing true makes sqlite-net run the whole batch in one transaction, so an
            // exception partway through rolls back the rows already inserted.
            return DbConn.InsertAll(newKeywords, true);

        }
        public bool IsKeywordExist(string keyword, int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<FollowKeyword>().Any(k => k.BoardId == boardId && k.AccountId == accountId && k.Type == taskType && k.Keywords == keyword);
        }
        /// <summary>
        /// This covers every board and task type of the account and returns the number of rows
        /// removed.
        /// </summary>
        public int DeleteFollowKeyword(int accountID)
        {
            return DbConn.Table<FollowKeyword>().Delete(fk => fk.AccountId == accountID);
        }

        /// <summary>
        /// Every row matching the four fields is removed, so a text stored twice goes in one call.
        /// The result is true when at least one row was deleted.
        /// </summary>
        public bool DeleteSingleKeyword(int boardId, int accountId, DBGlobals.TaskType taskType, string keyword)
        {
            var result = DbConn.Table<FollowKeyword>()
           .Delete(k => k.BoardId == boardId && k.AccountId == accountId && k.Type == taskType && k.Keywords == keyword);
            return result > 0 ? true : false;
        }

        /// <summary>
        /// Returns the number of rows removed, or 0 when the scope had none.
        /// </summary>
        public int ClearAllKeywords(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<FollowKeyword>()
           .Delete(k => k.BoardId == boardId && k.AccountId == accountId && k.Type == taskType);
        }

        /// <summary>
        /// Returns the whole keyword row, or null when none matches. If the text is stored more
        /// than once, the first match is returned.
        /// </summary>
        public FollowKeyword GetBookmark(string keyword, int boardId, int accountId, DBGlobals.TaskType type)
        {
            return DbConn.Table<FollowKeyword>().FirstOrDefault(k => k.Keywords == keyword && k.BoardId == boardId && k.AccountId == accountId && k.Type == type);
        }
        /// <summary>
        /// When no row exists, the insert also creates the keyword itself, so it will show up in
        /// GetKeywords. Otherwise only Bookmark is overwritten, and the existing row is saved back
        /// by its Id.
        /// </summary>
        public void SaveBookmark(string keyword, int boardId, int accountId, DBGlobals.TaskType type, string bookmark)
        {
            var existingKeyword = GetBookmark(keyword, boardId, accountId, type);
            if (existingKeyword == null)
            {
                var newKeyword = new FollowKeyword() { Keywords = keyword, BoardId = boardId, AccountId = accountId, Type = type, Bookmark = bookmark };
                DbConn.Insert(newKeyword);
                return;
            }
            existingKeyword.Bookmark = bookmark;
            DbConn.Update(existingKeyword);
        }
        /// <summary>
        /// One keyword text per row. Keywords holds the single string that SaveFollowKeywords or
        /// SaveBookmark received.
        /// </summary>
        public class FollowKeyword
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Keywords { get; set; }
            public int AccountId { get; set; }
            public int BoardId { get; set; }
            public DBGlobals.TaskType Type { get; set; }
            public string Bookmark { get; set; }
        }
    }
}
