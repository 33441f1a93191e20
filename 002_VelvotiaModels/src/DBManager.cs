/*
 * Opens a single SQLite connection on a database file under the user's application data folder and
 * hands it to every manager, each of which is built here in turn. The folder is created first
 * because SQLite's Create flag makes the file but not missing directories. All managers share the
 * one connection, so their tables live in one file and access goes through the same serialized
 * handle. Managers are reached through the properties once the constructor returns.
 */
using System;
using System.IO;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.FollowBoardManager;
using static VelvotiaModels.FollowedUserManager;
using static VelvotiaModels.FollowerManager;
using static VelvotiaModels.FollowKeywordManager;
using static VelvotiaModels.FollowUserManager;
using static VelvotiaModels.FreeUseManager;
using static VelvotiaModels.HarddriveImageManager;
using static VelvotiaModels.ImageAIManager;
using static VelvotiaModels.KeywordManager;
using static VelvotiaModels.PinManager;
using static VelvotiaModels.ProxyManager;
using static VelvotiaModels.RepinUrlManager;
using static VelvotiaModels.UnfollowBoardManager;
using static VelvotiaModels.UnfollowUserManager;

namespace VelvotiaModels;
public class DBManager
{
    public AccountManager AccountMgr { get; set; }
    public AutoPostManager AutoPostMgr { get; set; }
    public BoardManager BoardMgr { get; set; }
    public FollowBoardManager FollowBoardMgr { get; set; }
    public FollowedUserManager FollowedUserMgr { get; set; }
    public FollowerManager FollowerMgr { get; set; }
    public FollowKeywordManager FollowKeywordMgr { get; set; }
    public FollowUserManager FollowUserMgr { get; set; }
    public FreeUseManager FreeUseMgr { get; set; }
    public HarddriveImageManager HarddriveImageMgr { get; set; }
    public KeywordManager KeywordMgr { get; set; }
    public PinManager PinMgr { get; set; }
    public ProxyManager ProxyMgr { get; set; }
    public RepinUrlManager RepinUrlMgr { get; set; }
    public UnfollowBoardManager UnfollowBoardMgr { get; set; }
    public UnfollowUserManager UnfollowUserMgr { get; set; }
    public ReportManager ReportMgr { get; set; }
    public SettingsManager SettingsMgr { get; set; }
    public ImageAIManager ImageAIMgr { get; set; }
    public AISettingsManager AISettingsMgr { get; set; }


    private SQLite.SQLiteConnection conn;
    /// <summary>
    /// The path is application data, then the company folder, then the app folder, then the
    /// database file, all taken from DBGlobals.
    /// </summary>
    private string DbFilePath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DBGlobals.COMPANY_NAME, DBGlobals.APP_NAME_WITH_VERSION, DBGlobals.DB_FILE) ?? "";
    public DBManager()
    {
        // Only the directory is prepared here; the file itself is made by the
        // SQLiteOpenFlags.Create flag when the connection opens.
        if (!File.Exists(DbFilePath))
        {
            var dir = Path.GetDirectoryName(DbFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            
        }
        // FullMutex opens the connection in serialized mode, so threads using different managers
        // can share it. The trailing true stores DateTime values as ticks, so date tests in the
        // managers' queries, such as NextUpdatedOn < DateTime.Now, compare tick counts.
        conn = new SQLite.SQLiteConnection(DbFilePath,
            SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.FullMutex, true);
        // Each manager shown here calls CreateTable in its constructor, so its table exists before
        // the property is set. The order of these lines sets the order in which tables are
        // created.
        AccountMgr = new AccountManager(DbFilePath, conn);
        AutoPostMgr = new AutoPostManager(DbFilePath, conn);
        BoardMgr = new BoardManager(DbFilePath, conn);
        FollowBoardMgr = new FollowBoardManager(DbFilePath, conn);
        FollowedUserMgr = new FollowedUserManager(DbFilePath, conn);
        FollowerMgr = new FollowerManager(DbFilePath, conn);
        FollowKeywordMgr = new FollowKeywordManager(DbFilePath, conn);
        FollowUserMgr = new FollowUserManager(DbFilePath, conn);
        FreeUseMgr = new FreeUseManager(DbFilePath, conn);
        HarddriveImageMgr = new HarddriveImageManager(DbFilePath, conn);
        KeywordMgr = new KeywordManager(DbFilePath, conn);
        PinMgr = new PinManager(DbFilePath, conn);
        ProxyMgr = new ProxyManager(DbFilePath, conn);
        RepinUrlMgr = new RepinUrlManager(DbFilePath, conn);
        UnfollowBoardMgr = new UnfollowBoardManager(DbFilePath, conn);
        UnfollowUserMgr = new UnfollowUserManager(DbFilePath, conn);
        ReportMgr = new ReportManager(DbFilePath, conn);
        SettingsMgr = new SettingsManager(DbFilePath, conn);
        ImageAIMgr = new ImageAIManager(DbFilePath, conn);
        AISettingsMgr = new AISettingsManager(DbFilePath, conn);

    }
}
