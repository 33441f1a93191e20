/*
 * Stores AI posting settings in a SQLite table through sqlite-net, with rows told apart by account
 * id, board id and task type. SaveSettings looks for a row with that triple and then updates or
 * inserts, Get reads one row back, GetAISettings lists the ImageAI rows that have auto-posting on,
 * and TurnOffAI switches auto-posting off for all of them at once. The manager only keeps the
 * connection it is given and creates the table when it is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;


namespace VelvotiaModels;

public class AISettingsManager
{
    public string FileName { get; set; }
    public SQLiteConnection DbConn { get; set; }
    public class AISettings
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AccountId { get; set; }
        public int BoardId { get; set; }
        public int MinGap { get; set; }
        public int MaxGap { get; set; }
        public bool IsAutoPost { get; set; }
        public bool IsWriteTitle { get; set; }
        public bool IsWriteDes { get; set; }
        public bool IsGenerateImg { get; set; }
        public string TextAIModel { get; set; }
        public string ImageAIModel { get; set; }
        public string ImageRatio { get; set; }
        public string ImageStyle { get; set; }
        public string ImageTopics { get; set; }
        public string WebsiteLink { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public DateTime NextUpdatedOn { get; set; }
        public DBGlobals.TaskType Type { get; set; }
    }
    public AISettingsManager(string fileName, SQLiteConnection dbConn)
    {
        FileName = fileName;
        DbConn = dbConn;
        dbConn.CreateTable<AISettings>();
    }
    public bool IsAISettingsExist(int accountID, int boardID, DBGlobals.TaskType type)
    {
        return DbConn.Table<AISettings>().Any(a => a.AccountId == accountID && a.BoardId == boardID && a.Type == type);
    }
    /// <summary>
    /// The existence check uses the account/board/type triple, but Update matches on the Id primary
    /// key. On the update path, settings must therefore carry the stored row's Id, for example an
    /// object read with Get. With Id 0 no row changes and false is returned.
    /// </summary>
    public bool SaveSettings(AISettings settings)
    {
        if (IsAISettingsExist(settings.AccountId, settings.BoardId, settings.Type))
        {
            return DbConn.Update(settings) > 0;
        }
        else
        {
            return DbConn.Insert(settings) > 0;
        }
    }

    public AISettings Get(int accountId, int boardId, DBGlobals.TaskType type)
    {
        return DbConn.Table<AISettings>().FirstOrDefault(a => a.AccountId == accountId && a.BoardId == boardId && a.Type == type);
    }

    public List<AISettings> GetAISettings()
    {
        return DbConn.Table<AISettings>().Where(a => a.IsAutoPost && a.Type == DBGlobals.TaskType.ImageAI).ToList();
    }
    public bool UpdateAISettings(AISettings settings)
    {
        return DbConn.Update(settings) > 0;
    }

    public bool TurnOffAI()
    {
        string query = "UPDATE AISettings SET IsAutoPost = ? WHERE Type = ?";
        // Clears IsAutoPost on every ImageAI row of every account in one statement, and returns
        // false only when no ImageAI row exists.
        return DbConn.Execute(query, false, DBGlobals.TaskType.ImageAI) > 0;
    }
}
