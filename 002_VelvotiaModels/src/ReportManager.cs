/*
 * Writes one report row per posted action, successful or failed, and lists or clears the two kinds
 * separately by the IsError flag. Lists come back newest first by PostedOn.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using static VelvotiaModels.DBGlobals;

namespace VelvotiaModels
{
    public class ReportManager
    {
        public string FileName { get; set; }
        public SQLite.SQLiteConnection DbConn { get; set; }

        public ReportManager(string fileName, SQLite.SQLiteConnection dbConn)
        {
            FileName = fileName;
            DbConn = dbConn;
            dbConn.CreateTable<Report>();
        }

        public List<Report> GetReports()
        {
            return DbConn.Table<Report>().Where(p => p.IsError==false).OrderByDescending(p=>p.PostedOn).ToList();
        }

		/// <summary>
		/// True when a report for the same task, account and board is already stored.
		/// </summary>
		private bool IsReportExist(int accountId, int boardId, int taskId)
		{
			return DbConn.Table<Report>().Any(r =>
						 r.TaskId == taskId && r.AccountId == accountId && r.BoardId == boardId);
		}

		/// <summary>
		/// Builds a report from the arguments, stamps PostedOn with the current local time and
		/// returns the count from Insert, which is 1 on success.
		/// </summary>
		public int SaveReport(string link, int accountId,int boardId, string accountName,string boardName, TaskType type, bool isError, int taskId)
        {
            Report newReport = new Report();
			newReport.TaskId = taskId;
            newReport.AccountId = accountId;
			newReport.BoardId = boardId;
			newReport.AccountName = accountName;
			newReport.BoardName = boardName;
			newReport.PostedOn = DateTime.Now;
			newReport.Link = link;
			newReport.Type = type;
			newReport.IsError = isError;	
			return DbConn.Insert(newReport);
        }

        public int UpdateReport(Report report)
        {
            return DbConn.Update(report);
        }
        /// <summary>
        /// Deletes successful reports only. Error reports stay until ClearErrorReport removes them.
        /// </summary>
        public int ClearAllReport()
        {
            return DbConn.Table<Report>().Delete(p => p.IsError == false);
           
        }

		public List<Report> GetErrorReports()
		{
			return DbConn.Table<Report>().Where(p => p.IsError == true).OrderByDescending(p => p.PostedOn).ToList();
		}
		public int ClearErrorReport()
		{
			return DbConn.Table<Report>().Delete(p => p.IsError == true);

		}
		/// <summary>
		/// Id is assigned by SQLite on insert; the name and link fields may be null.
		/// </summary>
		public class Report
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public int AccountId { get; set; }
            public int BoardId { get; set; }
            public int TaskId { get; set; }
            public string? AccountName { get; set; }
            public string? BoardName { get; set; }
            public string? Link { get; set; }
            public bool IsError { get; set; }
            public DateTime PostedOn { get; set; }
            public TaskType Type { get; set; }
        }

    }
}
