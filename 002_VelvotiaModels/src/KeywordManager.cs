/*
 * Keeps keyword rows scoped by board, account and KeywordType in a Keyword table, created on
 * construction. It offers a batch save that skips text already stored in the scope, single and
 * scoped deletes, a per-account delete, and a bookmark upsert on the keyword row. Every query
 * matches the scope fields together, plus the text where one is given. Keywords is declared
 * NotNull, so a null text cannot be stored.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace VelvotiaModels
{
    public class KeywordManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public KeywordManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            //add keyword table if not exist
            dbConn.CreateTable<Keyword>();
        }
        /// <summary>
        /// Only the text column is returned, with no ordering applied.
        /// </summary>
        public List<string> GetKeywords(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<Keyword>()
                .Where(k => k.BoardId == boardId && k.AccountId == accountId && k.KeywordType == taskType)
                .Select(k=>k.Keywords)
                .ToList();
        }
        /// <summary>
        /// Returns the inserted count, which is 0 for an empty list or when all texts are stored.
        /// Repeats inside the list are not filtered, since each check reads stored rows only.
        /// </summary>
        public int SaveKeywords(List<string> keywords, int boardId, int accountId, DBGlobals.TaskType keywordType)
        {
            List<Keyword> newKeywords = new List<Keyword>();
            //check for duplicate keywords
            foreach (var keywordText in keywords)
            {
                if (!IsKeywordExist(keywordText, boardId, accountId, keywordType))
                {
                    newKeywords.Add(new Keyword { Keywords = keywordText, BoardId = boardId, AccountId = accountId, KeywordType = keywordType });
                }
            }
            // Runs in one transaction, so a null text anywhere in the list fails the NOT NULL
            // constraint and rolls back the whole batch.
            return DbConn.InsertAll(newKeywords, true);
        }
        public int DeleteKeyword(int accountID)
        {
            // Removes the account's keywords on every board and type.
            return DbConn.Table<Keyword>().Delete(k => k.AccountId == accountID);
        }
        public bool IsKeywordExist(string keyword, int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<Keyword>().Any(k => k.BoardId == boardId && k.AccountId == accountId && k.KeywordType == taskType && k.Keywords == keyword);
        }
        
        /// <summary>
        /// Removes all rows matching the four fields and returns true when at least one was
        /// deleted.
        /// </summary>
        public bool DeleteSingleKeyword(int boardId, int accountId, DBGlobals.TaskType taskType, string keyword)
        {
            var result= DbConn.Table<Keyword>()
            .Delete(k => k.BoardId == boardId && k.AccountId == accountId && k.KeywordType == taskType && k.Keywords == keyword);
            return result > 0 ? true : false;
        }

        public int ClearAllKeywords(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<Keyword>()
            .Delete(k => k.BoardId == boardId && k.AccountId == accountId && k.KeywordType == taskType);
        }
        /// <summary>
        /// Returns the whole row or null, and the first match when the text is stored twice.
        /// </summary>
        public Keyword GetBookmark(string keyword, int boardId, int accountId, DBGlobals.TaskType type)
        {
            return DbConn.Table<Keyword>().FirstOrDefault(k => k.Keywords == keyword && k.BoardId == boardId && k.AccountId == accountId && k.KeywordType == type);
        }
        /// <summary>
        /// A missing keyword is inserted together with its bookmark. An existing one keeps its
        /// fields and has only Bookmark replaced, saved by Id.
        /// </summary>
        public void SaveBookmark(string keyword, int boardId, int accountId, DBGlobals.TaskType type, string bookmark)
        {
            var existingKeyword = GetBookmark(keyword, boardId, accountId, type);
            if (existingKeyword == null)
            {
                var newKeyword = new Keyword() { Keywords = keyword, BoardId = boardId, AccountId = accountId, KeywordType = type, Bookmark = bookmark };
                DbConn.Insert(newKeyword);
                return;
            }
            existingKeyword.Bookmark = bookmark;
            DbConn.Update(existingKeyword);
        }
        public class Keyword
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            /// <summary>
            /// A null Keywords makes the insert fail on the NOT NULL constraint.
            /// </summary>
            [NotNull]
            public string Keywords { get; set; }
            [NotNull]
            public int BoardId { get; set; }
            public int AccountId { get; set; }
            //Reference : DBGlobals
            public DBGlobals.TaskType KeywordType { get; set; }
            public string Bookmark { get; set; }
        }
    }
}
