/*
 * Stores pins in a SQLite table and moves them through states kept as boolean flags: collected,
 * queued or auto-queued, scheduled, posted, hidden and errored. Each query filters rows by board,
 * account and task type, then by a set of flags. So the flags on a pin decide whether it shows up
 * in the collected, queued or scheduled list. Posting code takes either the oldest queued pin of a
 * board or every scheduled pin that is due, and UpdatePin writes the changed flags back.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelvotiaModels
{
    public class PinManager
    {
        public string FileName { get; set; }
        public SQLite.SQLiteConnection DbConn { get; set; }

        /// <summary>
        /// Creates the Pin table on the given connection if it does not exist yet, so later queries
        /// can rely on it.
        /// </summary>
        public PinManager(string fileName, SQLite.SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<Pin>();
        }

        /// <summary>
        /// Inserts only pins whose board, account, pin id and type combination is not already
        /// stored, and returns the number of rows inserted (0 for an empty list). Existence is
        /// checked only against stored rows, so two equal pins in the same list are both inserted.
        /// </summary>
        public int SavePins(List<Pin> pins)
        {
            List<Pin> selectedPins = new List<Pin>();

            foreach (Pin pin in pins)
            {
                if (!IsPinExisting(pin.BoardId, pin.AccountId, pin.PinId, pin.Type))
                {
                    selectedPins.Add(pin);
                }
            }
            return DbConn.InsertAll(selectedPins);

        }


        public int UpdatePin(Pin pin)
        {
            return DbConn.Update(pin);
        }
        /// <summary>
        /// One row per collected pin. Id is assigned by SQLite on insert, and the Is* flags decide
        /// which list a pin belongs to.
        /// </summary>
        public class Pin
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            [NotNull]
            public int AccountId { get; set; }
            [NotNull]
            public int BoardId { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string ImageUrl { get; set; }
            public string Link { get; set; }
            public string PinId { get; set; }
            public string Thumbnail { get; set; }
            public string Keyword { get; set; }
            public string RedirectLink { get; set; }
            public bool IsAutoQueue { get; set; }
            public bool IsQueued { get; set; }
            public bool IsSchedule { get; set; }
            public bool IsPosted { get; set; }
            public bool IsHide { get; set; }
            public bool IsError { get; set; }

            public string ErrorName { get; set; }
            public DateTime CollectedOn { get; set; }
            public DateTime QueuedOn { get; set; }
            public DateTime PostedOn { get; set; }
            public DateTime ScheduleFor { get; set; }
            public DBGlobals.TaskType Type { get; set; }



        }

        public int DeletePins(int accountID)
        {
            return DbConn.Table<Pin>().Delete(p => p.AccountId == accountID);
        }

        /// <summary>
        /// Clears the collected pins of one board. Rows that are hidden, queued, auto-queued,
        /// errored or posted are kept.
        /// </summary>
        public int DeletePins(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<Pin>().Delete(p => p.BoardId == boardId &&
            p.AccountId == accountId && p.Type == taskType && !p.IsHide && !p.IsQueued && !p.IsError && !p.IsAutoQueue && !p.IsPosted);
        }

        /// <summary>
        /// Removes pins waiting in the queue, manual or automatic, and keeps hidden, errored and
        /// posted ones.
        /// </summary>
        public int DeletePendingPins(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            return DbConn.Table<Pin>().Delete(p => p.BoardId == boardId &&
           p.AccountId == accountId && p.Type == taskType && !p.IsHide && !p.IsError && !p.IsPosted && (p.IsQueued||p.IsAutoQueue));
    
        }

        public int DeleteScheduledPins(int boardId, int accountId, DBGlobals.TaskType taskType)
        {
            // A pin that was never scheduled keeps DateTime.MinValue, the DateTime default, in
            // ScheduleFor. Only times later than one minute past it count as real schedules.
            DateTime unsetDateFloor = DateTime.MinValue.AddMinutes(1);

            return DbConn.Table<Pin>().Delete(p => p.BoardId == boardId &&
            p.AccountId == accountId && p.Type == taskType && p.ScheduleFor > unsetDateFloor && p.IsSchedule && !p.IsError && p.IsSchedule && !p.IsPosted && !p.IsHide);
         
        }

        public bool IsPinExisting(int boardID, int accountID, string pinId, DBGlobals.TaskType manageType)
        {
            return DbConn.Table<Pin>().Any(p =>
                          p.BoardId == boardID && p.AccountId == accountID && p.PinId == pinId && p.Type == manageType
                );
        }

        /// <summary>
        /// Collected view: pins not yet queued, auto-queued, scheduled, hidden or posted. Errored
        /// pins are still returned.
        /// </summary>
        public List<Pin> GetPins(int boardId, int accountId, DBGlobals.TaskType manageType)
        {
           return DbConn.Table<Pin>().Where(p => p.BoardId == boardId &&
           p.AccountId == accountId && p.Type == manageType && !p.IsQueued && !p.IsAutoQueue && !p.IsHide && !p.IsPosted && !p.IsSchedule).ToList();
         
        }

        public List<Pin> GetQueuedPins(int boardId, int accountId, DBGlobals.TaskType manageType)
        {
            return DbConn.Table<Pin>().Where(p => p.BoardId == boardId &&
            p.AccountId == accountId 
            && p.Type == manageType && (p.IsQueued || p.IsAutoQueue) && !p.IsHide && !p.IsPosted).ToList();
        }

		public List<Pin> GetScheduledPins(int boardId, int accountId, DBGlobals.TaskType taskType)
		{
			DateTime unsetDateFloor = DateTime.MinValue.AddMinutes(1);
			// Newest schedule time comes first, so pins set for 10:00 and 09:00 are returned as
			// 10:00, then 09:00.
			return DbConn.Table<Pin>().Where(p => p.BoardId == boardId && p.AccountId == accountId &&
			p.Type == taskType && p.ScheduleFor > unsetDateFloor 
			&& p.IsSchedule && !p.IsError && p.IsSchedule && !p.IsPosted && !p.IsHide).OrderByDescending(p=>p.ScheduleFor).ToList();
		}

		public int DeletePin(Pin pin)
        {
            return DbConn.Delete(pin);
        }

        public Pin GetPinById(int pinId)
        {
            return DbConn.Table<Pin>().FirstOrDefault(p => p.Id == pinId);
        }

        /// <summary>
        /// Covers all boards and accounts and returns scheduled pins whose time, in local time, is
        /// now or earlier.
        /// </summary>
        public List<Pin> GetScheduledPinForPost() 
        {
            return DbConn.Table<Pin>().Where(p => p.IsSchedule && !p.IsError && !p.IsPosted && !p.IsHide && p.ScheduleFor <= DateTime.Now).ToList();
		}

        /// <summary>
        /// Returns the queued pin with the earliest QueuedOn for the board, or null when none is
        /// left. The account is not checked.
        /// </summary>
        public Pin GetUnpostedPin(int boardId, DBGlobals.TaskType type)
        {
            return DbConn.Table<Pin>().Where(p=>p.Type == type && (p.IsQueued || p.IsAutoQueue) && p.BoardId == boardId && !p.IsPosted && !p.IsError && !p.IsHide).OrderBy(p => p.QueuedOn).FirstOrDefault();
        }
    }

}
