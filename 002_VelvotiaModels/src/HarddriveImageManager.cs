/*
 * Manages image entries for posting tasks in a HarddriveImage table, using the same flag lifecycle
 * as the follow users. GetImages lists entries with neither queue flag. GetQueuedImages lists
 * those with either flag, and GetUnpostedImage yields the earliest-queued entry still pending.
 * Saves skip an image whose board, account, type and ImageUrl are already stored, and flag changes
 * are saved by Id through UpdateImage.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelvotiaModels
{
    public class HarddriveImageManager
    {
        public string FileName { get; set; }
        public SQLiteConnection DbConn { get; set; }
        public HarddriveImageManager(string fileName, SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<HarddriveImage>();
        }
        /// <summary>
        /// ImageUrl is compared as an exact string, so URLs that differ only in letter case count
        /// as different images.
        /// </summary>
        public bool IsImageExist(HarddriveImage image)
        {
            return DbConn.Table<HarddriveImage>().Any(i => i.BoardId == image.BoardId && i.AccountId == image.AccountId && i.Type == image.Type && i.ImageUrl == image.ImageUrl);
        }
        /// <summary>
        /// Returns 1 when the row was inserted and 0 when an equal image already exists.
        /// </summary>
        public int SaveImage(HarddriveImage image)
        {
            if (!IsImageExist(image))
            {
                return DbConn.Insert(image);
            }
            return 0;
        }
        /// <summary>
        /// Checks each image against stored rows only, so repeats inside the list are all inserted.
        /// The whole batch is inserted in one transaction and the inserted count is returned.
        /// </summary>
        public int SaveImages(List<HarddriveImage> images)
        {
            List<HarddriveImage> newImages = new List<HarddriveImage>();
            foreach (var image in images)
            {
                if (!IsImageExist(image))
                {
                    newImages.Add(image);
                }
            }
            return DbConn.InsertAll(newImages, true);
        }
        public int UpdateImage(HarddriveImage image)
        {
            return DbConn.Update(image);
        }
        /// <summary>
        /// Unlike the deletes, this list has no type condition and returns unqueued entries of
        /// every type.
        /// </summary>
        public List<HarddriveImage> GetImages(int boardId, int accountId)
        {
            return DbConn.Table<HarddriveImage>().Where(i => i.BoardId == boardId && i.AccountId == accountId && i.IsQueued == false && i.IsAutoQueue == false && i.IsHide == false && i.IsPosted == false).ToList();
        }
        public List<HarddriveImage> GetQueuedImages(int boardId, int accountId)
        {
            return DbConn.Table<HarddriveImage>().Where(i => i.BoardId == boardId && i.AccountId == accountId && (i.IsQueued == true || i.IsAutoQueue == true) && i.IsHide == false && i.IsPosted == false).ToList();
        }
        public int DeleteHardDriveImage(int accountID)
        {
            return DbConn.Table<HarddriveImage>().Delete(hd => hd.AccountId == accountID);
        }
        /// <summary>
        /// Removes unqueued entries whatever their posted, hidden or error state.
        /// </summary>
        public int DeleteImages(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<HarddriveImage>().Delete(p => p.BoardId == boardId && p.AccountId == accountId && p.Type == taskType && p.IsQueued == false && p.IsAutoQueue == false);
        }
        /// <summary>
        /// Removes every queued or auto-queued entry of the scope, including posted, hidden and
        /// error ones.
        /// </summary>
        public int DeletePendingImages(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<HarddriveImage>().Delete(p => p.BoardId == boardId && p.AccountId == accountId && p.Type == taskType && (p.IsQueued == true || p.IsAutoQueue == true));
        }
        public HarddriveImage GetImageById(int imageId)
        {
            return DbConn.Table<HarddriveImage>().FirstOrDefault(i => i.Id == imageId);
        }
        /// <summary>
        /// Filters by board and type only, with no account condition. Returns the lowest QueuedOn
        /// among pending queued entries, or null.
        /// </summary>
        public HarddriveImage GetUnpostedImage(int boardId, DBGlobals.TaskType type)
        {
            return DbConn.Table<HarddriveImage>().Where(i => i.BoardId == boardId && i.Type == type
             && i.IsPosted == false && i.IsHide == false && i.IsError == false && (i.IsQueued == true || i.IsAutoQueue == true))
                     .OrderBy(i => i.QueuedOn)
                     .FirstOrDefault();
        }
        public class HarddriveImage
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public int AccountId { get; set; }
            public int BoardId { get; set; }
            public string BoardName { get; set; }
            public string ImageUrl { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string RedirectLink { get; set; }
            public bool IsAutoQueue { get; set; }
            public bool IsQueued { get; set; }
            public bool IsPosted { get; set; }
            public bool IsHide { get; set; }
            public bool IsError { get; set; }
            public string ErrorName { get; set; }
            public DateTime QueuedOn { get; set; }
            public DateTime PostedOn { get; set; }
            public DateTime CollectedOn { get; set; }
            public DBGlobals.TaskType Type { get; set; }
        }
    }
}
