/*
 * Stores ImageAI records in a table created on construction. Each record holds an image path,
 * text, link, cost and the posted, hidden and error flags. SaveImageAI inserts a record and
 * UpdateImageAI rewrites one by Id, and both report true when at least one row changed.
 */
using SQLite;
using System;

namespace VelvotiaModels
{
    public class ImageAIManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public ImageAIManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            //add table if not exists
            dbConn.CreateTable<ImageAI>();

        }

        /// <summary>
        /// After a successful insert, sqlite-net writes the autoincrement Id back into the object,
        /// and UpdateImageAI later needs that Id to find the row.
        /// </summary>
        public bool SaveImageAI(ImageAI imageAI)
        {
            return DbConn.Insert(imageAI) > 0;
        }

        public bool UpdateImageAI(ImageAI imageAI)
        {
            // An object whose Id matches no row updates nothing and returns false.
            return DbConn.Update(imageAI) > 0;
        }

        public class ImageAI
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public int AISettingsId { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string ImagePath { get; set; }
            public string WebsiteLink { get; set; }
            public int Cost { get; set; }
            public bool IsAutoPost { get; set; }
            public bool IsPosted { get; set; }
            public bool IsHide { get; set; }
            public bool IsError { get; set; }
            public string ErrorMessage { get; set; }
            public DateTime CreatedOn { get; set; }
            public DateTime PostedOn { get; set; }
            public DBGlobals.TaskType Type { get; set; }
        }
    }
}
