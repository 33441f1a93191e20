// Jobs 51-58: the report and error pages, and the background runner and its pass (AppTask with
// WorkerPoster, the managers and the Pinterest and AI clients) against the stand-ins. The pass is
// driven directly, and by the layout's runner in job 55. Background work is PRO-only, so each test
// of it first buys PRO with MakerStore.SetPurchase and signs the app in. Follows made on the
// Pinterest stand-in are undone, so Ada's follows stay as seeded.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using Bunit;
using Host;
using Microsoft.Extensions.Logging;
using Servers.Maker;
using Servers.Pinterest;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Views.Layout;
using TorsaVel.Views.Pages;
using TorsaVel.Views.Shared;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.AISettingsManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.FollowBoardManager;
using static VelvotiaModels.FollowUserManager;
using static VelvotiaModels.HarddriveImageManager;
using static VelvotiaModels.PinManager;

namespace TorsaVel.Tests;

/// <summary>
/// Tests the report and error pages, rendered with bUnit, and the background pass, run by calling
/// AppTask.ExecuteTasksAsync directly or through the runner that MainLayout starts. The background
/// tests sign the app in, then call SignInPinterest to store a Pinterest account and board, save
/// queued pins, follows and auto-post rules through DBManager, and run Pass. Each outcome is
/// checked on two sides: the records and flags in the database managers, and the pins and follows
/// in PinterestStore.Current, which is read under its Lock. Follows a test leaves on user 1003 are
/// removed afterwards, so later tests see the seeded following list. LogLines captures log messages
/// so the tests can watch the runner start and stop.
/// </summary>
public class ReportsAndBackgroundTests : AppTest
{
    private const string Demo = "demo@example.com", DemoPassword = "demo1234";
    private const string Alex = "alex@example.com", AlexPassword = "alex1234";

    /// <summary>
    /// These properties resolve from the test's service container on every access rather than
    /// caching, so each call sees the current registration.
    /// </summary>
    private AppState State => Get<AppState>();
    private DBManager Db => Get<DBManager>();
    private Pinterest Pinterest => Get<Pinterest>();
    /// <summary>
    /// Runs exactly one pass with a default, never-cancelled token, so a test controls how many
    /// passes happen and can assert between them.
    /// </summary>
    private Task Pass() => Get<AppTask>().ExecuteTasksAsync(default);
    /// <summary>
    /// Looks up user 1003 again on each access, so checks of Following and FollowingBoards read the
    /// store's current state.
    /// </summary>
    private static PUser Ada => PinterestStore.Current.UserById("1003");

    /// <summary>
    /// Signs in to the Pinterest stand-in as Ada (AddPinterestAccount), stores the
    /// account with auto-post on and its boards, and returns her board "Balcony Garden" (2005).
    /// </summary>
    private async Task<(Account, Board)> SignInPinterest()
    {
        var account = AddPinterestAccount("ada@example.com", "ada-pass-3");
        // The boards come from the remote service and are saved locally first, so the local Board
        // rows exist and have Ids before they are read back.
        Db.BoardMgr.SaveBoards(await Pinterest.GetBoards(account));
        // Single throws if board 2005 is missing or appears twice, which stops a test early
        // instead of posting to the wrong board.
        return (account, Db.BoardMgr.GetBoards(account.Id).Single(b => b.BoardId == "2005"));
    }

    private Pin SavePin(Board board, TaskType type, string pinId, bool queued = false)
    {
        // The pin has no schedule and, unless queued is set, is not queued, so the pass ignores it
        // until a test changes those fields. Its image URL points at a file the test host serves.
        var pin = new Pin
        {
            AccountId = board.AccountId, BoardId = board.Id, Type = type, PinId = pinId, Title = "Tomato basics " + pinId,
            Description = "Grow tomatoes", ImageUrl = TestHost.Url + "images/236x/tomato.png", IsQueued = queued, QueuedOn = DateTime.Now,
        };
        // The same object is returned, and callers later look up its Id with GetPinById to read
        // the flags the pass wrote.
        Db.PinMgr.SavePins([pin]);
        return pin;
    }

    /// <summary>The stand-in's pin that a report link (https://www.pinterest.com/pin/ID/) names.</summary>
    private static PPin Pinned(string link)
    {
        lock (PinterestStore.Current.Lock)
        {
            // The match formats each pin's id into the report link form, so the link ".../pin/12/"
            // finds the pin with Id "12". Single throws if none or several match.
            return PinterestStore.Current.Pins.Single(p => link == $"https://www.pinterest.com/pin/{p.Id}/");
        }
    }


    /// <summary>
    /// Reads one argument of the most recent addToast JavaScript call; the caller picks the index
    /// the toast text sits at.
    /// </summary>
    private string LastToast(int argument) => (string)JSInterop.Invocations["addToast"].Last().Arguments[argument];

    [Fact]
    public void Job51_ReportShowsSuccessesPagesSearchesSortsOpensALinkAndClears()
    {
        // Twelve successful reports, where only the twelfth has a different author, give a search
        // term that matches exactly one row.
        for (var i = 1; i <= 12; i++)
        {
            Db.ReportMgr.SaveReport($"https://www.pinterest.com/pin/{i}/", 1, 1, i == 12 ? "Zoe Quinn" : "Ada Lindqvist", "Board " + i, TaskType.Pin, false, i);
        }
        // An error report (flag true) is stored beside them and must not count, so the total stays
        // 12 and the clear below leaves it alone.
        Db.ReportMgr.SaveReport("Board not found.", 1, 1, "Ada Lindqvist", "Board 13", TaskType.Pin, true, 13);

        var page = Render<Report>();
        Assert.Contains("Total : 12", page.Markup);
        // Ten rows per page, so the second page holds rows 11 and 12.
        Assert.Equal(10, page.FindAll("tbody tr").Count);
        page.Find("button.btn-next").Click();
        Assert.Contains("Showing 11 to 12 of 12 entries", page.Markup);

        page.Find("input.form-control").Input("zoe");
        Assert.Single(page.FindAll("tbody tr"));
        // Opening the link goes through the launcher asynchronously, so the assertion retries
        // until the URL appears.
        page.Find("tbody button.btn-link").Click();
        page.WaitForAssertion(() => Assert.Equal("https://www.pinterest.com/pin/12/", EssentialsStandIns.Launcher.Opened.Last()));

        // With the filter cleared, the twelfth report's author is in the first row. The first
        // header click sorts that column so the other author leads, and a second click reverses
        // the order.
        page.Find("input.form-control").Input("");
        Assert.Equal("Zoe Quinn", page.Find("tbody td").TextContent);
        page.FindAll("thead th")[0].Click();
        Assert.Equal("Ada Lindqvist", page.Find("tbody td").TextContent);
        page.FindAll("thead th")[0].Click();
        Assert.Equal("Zoe Quinn", page.Find("tbody td").TextContent);

        // Confirming the clear-all dialog removes the successful reports only; the error report
        // stays, and the empty-table text appears.
        page.Find("#cancelClearAllReportModal button.btn-yes").Click();
        Assert.Empty(Db.ReportMgr.GetReports());
        Assert.Single(Db.ReportMgr.GetErrorReports());
        Assert.Contains(Globals.Lang.Term("report.noRecordAvailable"), page.Markup);
    }

    [Fact]
    public void Job52_ExportSavesReportCsvOfTheMappedRowsOrSaysThereIsNoData()
    {
        // The export target is the Downloads folder under the test's Home directory.
        var file = Path.Combine(Home, "Downloads", "Report.csv");
        // With no reports, export raises a toast and writes no file.
        Render<Report>().Find("button.btn-theme-3").Click();
        Assert.Equal("No data found", LastToast(0));
        Assert.False(File.Exists(file));

        // Each row pairs a report type and link with the type label expected in the CSV. A null
        // label marks a row, such as the RePin row or the empty link, that must be absent from the
        // export.
        var rows = new (TaskType Type, string Link, string Csv)[]
        {
            (TaskType.Pin, "https://www.pinterest.com/pin/1/", "Pin"),
            (TaskType.UploadImage, "https://www.pinterest.com/pin/2/", "Upload"),
            (TaskType.FollowBoard, "https://pinterest.com/leo_travels/city-breaks/", "Follow Board"),
            (TaskType.UnfollowBoard, "https://pinterest.com/leo_travels/home-workouts/", "Unfollow Board"),
            (TaskType.FollowUser, "https://www.pinterest.com/leo_travels/", "Follow User"),
            (TaskType.UnfollowUser, "https://www.pinterest.com/maya_cooks/", "Unfollow User"),
            (TaskType.RePin, "https://www.pinterest.com/pin/3/", null),
            (TaskType.Pin, "", null),
        };
        foreach (var (type, link, _) in rows)
        {
            Db.ReportMgr.SaveReport(link, 1, 1, "Ada Lindqvist", "Balcony Garden", type, false, 1);
        }

        var page = Render<Report>();
        page.Find("button.btn-theme-3").Click();
        page.WaitForAssertion(() => Assert.Equal("Data Exported Successfully!", LastToast(1)));
        // The expected lines are joined with the current culture's list separator, the same
        // separator the export is checked against.
        var sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        var lines = File.ReadAllLines(file);
        Assert.Equal("URL" + sep + "Type", lines[0]);
        // Both sides are sorted, so the test does not depend on the order in which the export
        // writes rows.
        Assert.Equal(rows.Where(r => r.Csv != null).Select(r => r.Link + sep + r.Csv).Order(), lines.Skip(1).Order());
    }

    [Fact]
    public async Task Job53_ErrorsListFailuresRetriesEachByItsTypeAndClears()
    {
        var (account, board) = await SignInPinterest();
        var pin = SavePin(board, TaskType.Pin, "e1");
        var user = new FollowUser { AccountId = account.Id, BoardId = board.Id, UserName = "leo_travels", UserId = "1002", Type = TaskType.FollowUser };
        Db.FollowUserMgr.SaveFollowUsers([user]);
        // Three error reports: a pin, a follow-user, and an unfollow-board whose task id 99 has no
        // saved record. The test never retries that third one, so it stays listed.
        Db.ReportMgr.SaveReport("Board not found.", account.Id, board.Id, "Ada Lindqvist", board.BoardName, TaskType.Pin, true, pin.Id);
        Db.ReportMgr.SaveReport("Could not follow leo_travels.", account.Id, board.Id, "Ada Lindqvist", board.BoardName, TaskType.FollowUser, true, user.Id);
        Db.ReportMgr.SaveReport("Authorization failed.", account.Id, board.Id, "Ada Lindqvist", board.BoardName, TaskType.UnfollowBoard, true, 99);

        var page = Render<Error>();
        // Retry finds the single row whose fifth cell shows the type label and clicks its seventh
        // cell.
        void Retry(string type) => page.FindAll("tbody tr").Single(r => r.Children[4].TextContent == type).Children[6].Click();
        Assert.Equal(3, page.FindAll("tbody tr").Count);

        Retry("Pin");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
        // A successful retry drops the error row and adds a success report whose link names a pin
        // on board 2005. The saved pin is then marked posted.
        Assert.Equal("2005", Pinned(Db.ReportMgr.GetReports().Single().Link).BoardId);
        Assert.True(Db.PinMgr.GetPinById(pin.Id).IsPosted);

        Retry("Follow User");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        // The finally block undoes the follow even when an assertion fails, so user 1003's
        // following list stays as seeded for other tests.
        try
        {
            Assert.Contains("1002", Ada.Following);
            Assert.True(Db.FollowUserMgr.GetFollowUserById(user.Id).IsPosted);
        }
        finally
        {
            await Pinterest.UnFollowUserAsync(account, "1002");
        }

        // Clearing errors removes only the error reports, leaving the two success reports from the
        // retries.
        page.Find("#cancelClearErrorReportModal button.btn-yes").Click();
        Assert.Empty(Db.ReportMgr.GetErrorReports());
        Assert.Equal(2, Db.ReportMgr.GetReports().Count);
        Assert.Contains(Globals.Lang.Term("error.noError"), page.Markup);
    }

    [Fact]
    public async Task Job55_RunnerStartedByTheLayoutRunsThePassForProNotForFreeAndStopsOnExit()
    {
        var (account, board) = await SignInPinterest();
        var pin = SavePin(board, TaskType.Pin, "r1", queued: true);
        Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, 30, 60, true, false, "", "", "", 0, TaskType.Pin);
        // Registering LogLines as a provider collects the runner's messages, so each start,
        // refusal and cancellation can be counted.
        var log = new LogLines();
        Get<ILoggerFactory>().AddProvider(log);

        const string NoRun = "TaskRunnerService will not start in FREE version.", Ended = "TaskRunnerService has been canceled.";
        var layout = Render<MainLayout>();   // signed out (level 0), then FREE: neither runs a loop
        Eventually(() => Assert.Contains(NoRun, log.Lines));
        // The login page signs in on the UI's dispatcher, which the sidebar's level handler needs.
        await layout.InvokeAsync(() => SignInApp(3, 0));
        Render<MainLayout>();
        Eventually(() => Assert.Equal(2, log.Lines.Count(l => l == NoRun)));
        Assert.False(Db.PinMgr.GetPinById(pin.Id).IsPosted);

        // At level 2 the runner's loop runs and posts the queued pin under its due rule.
        await layout.InvokeAsync(() => SignInApp(2, 0));
        Render<MainLayout>();
        Eventually(() => Assert.True(Db.PinMgr.GetPinById(pin.Id).IsPosted));
        Render<MainLayout>();   // a new start ends the loop before it
        Eventually(() => Assert.Contains(Ended, log.Lines));
        var sidebar = Render<Sidebar>();
        // Signing out ends the running loop, bringing the cancellation count to two.
        sidebar.FindAll("button").Single(b => b.TextContent.Contains("Sign Out")).Click();
        Eventually(() => Assert.Equal(2, log.Lines.Count(l => l == Ended)));

        await layout.InvokeAsync(() => SignInApp(2, 0));
        Render<MainLayout>();
        // The third start message shows the loop came back after signing in again.
        Eventually(() => Assert.Equal(3, log.Lines.Count(l => l == "TaskRunnerService is starting.")));
        _ = Get<IApplication>();   // the app the exit quits
        // Confirming the exit dialog ends the third loop, giving three cancellations.
        sidebar.Find("#exitModal button.btn-yes").Click();
        Eventually(() => Assert.Equal(3, log.Lines.Count(l => l == Ended)));
    }

    [Fact]
    public async Task Job56_OnePassPostsTheDueItemOfEachRuleTypeAndReschedulesItWithinItsGaps()
    {
        await SignInApp(2, 0);
        var (account, board) = await SignInPinterest();
        var upload = Path.Combine(Home, "upload.png");
        // The image is downloaded to a local file, because the UploadImage record carries a file
        // path rather than a URL.
        File.WriteAllBytes(upload, await new HttpClient().GetByteArrayAsync(TestHost.Url + "images/236x/upload.png"));
        SavePin(board, TaskType.Pin, "q1", queued: true);
        SavePin(board, TaskType.Repin, "3001", queued: true);
        Db.HarddriveImageMgr.SaveImage(new HarddriveImage { AccountId = account.Id, BoardId = board.Id, Type = TaskType.UploadImage, ImageUrl = upload, Title = "My tomatoes", IsQueued = true, QueuedOn = DateTime.Now });
        Db.FollowBoardMgr.SaveFollowBoards([new FollowBoard { AccountId = account.Id, BoardId = board.Id, FollowBoardId = "2003", BoardName = "City Breaks", url = "/leo_travels/city-breaks/", Type = TaskType.FollowBoard, IsQueued = true, QueuedOn = DateTime.Now }]);
        Db.FollowUserMgr.SaveFollowUsers([new FollowUser { AccountId = account.Id, BoardId = board.Id, UserName = "leo_travels", UserId = "1002", Type = TaskType.FollowUser, IsQueued = true, QueuedOn = DateTime.Now }]);
        // In this order the follows come first, and the unfollows (after 0 minutes) then undo them.
        TaskType[] types = [TaskType.Post, TaskType.Repost, TaskType.PostImage, TaskType.FollowBoard, TaskType.FollowUser, TaskType.UnFollowBoard, TaskType.UnFollowUser];
        foreach (var type in types)
        {
            // Every rule uses gaps of 30 to 60 minutes, runs automatically and has an unfollow
            // delay of 0, so the unfollows become due in the same pass as the follows.
            Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, 30, 60, true, false, "", "", "", 0, type);
        }

        var start = DateTime.Now;
        await Pass();

        Assert.Empty(Db.ReportMgr.GetErrorReports());
        var reports = Db.ReportMgr.GetReports();
        // Seven rules give one success report each and no errors.
        Assert.Equal(types.Order(), reports.Select(r => r.Type).Order());
        foreach (var type in new[] { TaskType.Pin, TaskType.RePin, TaskType.HardDriveImages })
        {
            Assert.Equal("2005", Pinned(reports.Single(r => r.Type == type).Link).BoardId);
        }
        // The unfollow reports name the board and user that this pass followed and then
        // unfollowed.
        Assert.Equal("https://pinterest.com/leo_travels/city-breaks/", reports.Single(r => r.Type == TaskType.UnFollowBoard).Link);
        Assert.Equal("https://www.pinterest.com/leo_travels/", reports.Single(r => r.Type == TaskType.UnFollowUser).Link);
        Assert.DoesNotContain("1002", Ada.Following);
        Assert.DoesNotContain("2003", Ada.FollowingBoards);
        // One unfollow record is kept for the board and one for the user. The followed-user log
        // holds user 1002 for today.
        Assert.Single(Db.UnfollowBoardMgr.GetUnfollowBoards(account.Id, TaskType.UnfollowBoard));
        Assert.Single(Db.UnfollowUserMgr.GetUnfollowUsers(account.Id));
        Assert.Equal("1002", Db.FollowedUserMgr.GetFollowedUsersByDateRange(board.Id, account.Id, DateTime.Today, DateTime.Today).Single().UserId);
        foreach (var type in types)
        {
            // Each rule is rescheduled between start plus its 30-minute minimum and now plus its
            // 60-minute maximum.
            Assert.InRange(Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, type).NextUpdatedOn, start.AddMinutes(30), DateTime.Now.AddMinutes(60));
        }

        // Nothing is left to do and no rule is due, so a second pass changes nothing.
        await Pass();
        // The count is still seven, so the second pass posted nothing.
        Assert.Equal(7, Db.ReportMgr.GetReports().Count);
        // Due again, the unfollow-board rule finds nothing: an unfollowed board is not picked again.
        Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, 30, 60, true, false, "", "", "", 0, TaskType.UnFollowBoard);
        await Pass();
        // Seven again, so the due unfollow-board rule found no board to act on.
        Assert.Equal(7, Db.ReportMgr.GetReports().Count);

        // A repin of a pin that no longer exists fails, and the failure is flagged on its record.
        var gone = SavePin(board, TaskType.Repin, "gone", queued: true);
        Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, 30, 60, true, false, "", "", "", 0, TaskType.Repost);
        await Pass();
        Assert.True(Db.PinMgr.GetPinById(gone.Id).IsError);
    }

    [Fact]
    public async Task AFollowedUserWaitsTheUnfollowTimeFromItsFollowNotFromItsQueueing()
    {
        await SignInApp(2, 0);
        var (account, board) = await SignInPinterest();
        // The follow was queued a day ago, and the unfollow delay below is 60 minutes. The follow
        // only happens in this pass, so the unfollow is not yet due even though the queue time is
        // old.
        Db.FollowUserMgr.SaveFollowUsers([new FollowUser { AccountId = account.Id, BoardId = board.Id, UserName = "leo_travels", UserId = "1002", Type = TaskType.FollowUser, IsQueued = true, QueuedOn = DateTime.Now.AddDays(-1) }]);
        Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, 30, 60, true, false, "", "", "", 0, TaskType.FollowUser);
        Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, 30, 60, true, false, "", "", "", 60, TaskType.UnFollowUser);

        await Pass();

        // The follow is read first and removed under the store's lock before asserting, so a
        // failed assertion still leaves the seeded list intact.
        var followed = Ada.Following.Contains("1002");
        lock (PinterestStore.Current.Lock) Ada.Following.Remove("1002");
        Assert.True(followed);
        // Only the follow is reported; the unfollow waits its 60 minutes from the follow.
        Assert.Equal(TaskType.FollowUser, Db.ReportMgr.GetReports().Single().Type);
    }

    [Fact]
    public async Task AQueuedPinIsPostedOnlyWhenItsRuleIsAutomaticAndDueAndTheAccountAutoPosts()
    {
        await SignInApp(2, 0);
        var (account, board) = await SignInPinterest();
        var pin = SavePin(board, TaskType.Pin, "d1", queued: true);
        // The rule starts as manual; PassPosts rewrites its conditions before each pass.
        Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, 30, 60, false, false, "", "", "", 0, TaskType.Pin);
        var rule = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, TaskType.Pin);
        // Sets three conditions on the shared rule and account objects, saves both, runs one pass,
        // and reports whether the pin was posted.
        async Task<bool> PassPosts(bool automatic, int nextInMinutes, bool accountAutoPost)
        {
            (rule.IsAutomatically, rule.NextUpdatedOn, account.IsAutoPost) = (automatic, DateTime.Now.AddMinutes(nextInMinutes), accountAutoPost);
            Db.AutoPostMgr.UpdateAutoPost(rule);
            Db.AccountMgr.UpdateAccount(account);
            await Pass();
            return Db.PinMgr.GetPinById(pin.Id).IsPosted;
        }

        // Each of these three passes breaks exactly one condition: the rule is manual, the rule is
        // due a minute from now, or the account does not auto-post. None of them posts or reports.
        Assert.False(await PassPosts(automatic: false, nextInMinutes: -1, accountAutoPost: true));
        Assert.False(await PassPosts(automatic: true, nextInMinutes: 1, accountAutoPost: true));
        Assert.False(await PassPosts(automatic: true, nextInMinutes: -1, accountAutoPost: false));
        Assert.Empty(Db.ReportMgr.GetReports());
        // With all three conditions met, the pin posts, and its report carries the pin's id as
        // TaskId.
        Assert.True(await PassPosts(automatic: true, nextInMinutes: -1, accountAutoPost: true));
        Assert.Equal(pin.Id, Db.ReportMgr.GetReports().Single().TaskId);

        // The rule's links take turns from one post to the next.
        Pin[] more = [SavePin(board, TaskType.Pin, "d2", queued: true), SavePin(board, TaskType.Pin, "d3", queued: true)];
        // Two comma-separated links on the rule; PassPosts saves them with UpdateAutoPost before
        // each pass.
        rule.Link = "https://shop.example/a,https://shop.example/b";
        await PassPosts(automatic: true, nextInMinutes: -1, accountAutoPost: true);
        await PassPosts(automatic: true, nextInMinutes: -1, accountAutoPost: true);
        // Sorted comparison: which pin got which link is not fixed, but each got a different one.
        Assert.Equal(["https://shop.example/a", "https://shop.example/b"], more.Select(p => Db.PinMgr.GetPinById(p.Id).Link).Order());
    }

    [Fact]
    public async Task Job57_ADueScheduledPinIsPostedEvenWithoutAPinRuleAndALaterOneWaits()
    {
        await SignInApp(2, 0);
        var (_, board) = await SignInPinterest();
        // Saves an unqueued pin, then marks it scheduled a given number of minutes from now;
        // negative means already due.
        Pin Schedule(string id, int inMinutes)
        {
            var pin = SavePin(board, TaskType.Pin, id);
            (pin.IsSchedule, pin.ScheduleFor) = (true, DateTime.Now.AddMinutes(inMinutes));
            Db.PinMgr.UpdatePin(pin);
            return pin;
        }
        var due = Schedule("s1", -1);
        var later = Schedule("s2", 60);
        var deleted = Schedule("s3", -1);
        deleted.IsHide = true;   // as the schedule tab's delete leaves it
        Db.PinMgr.UpdatePin(deleted);

        await Pass();

        // Only the due, visible scheduled pin posts. There is no Pin rule, so scheduling alone
        // drives it.
        Assert.True(Db.PinMgr.GetPinById(due.Id).IsPosted);
        Assert.False(Db.PinMgr.GetPinById(later.Id).IsPosted);
        Assert.False(Db.PinMgr.GetPinById(deleted.Id).IsPosted);
        var report = Db.ReportMgr.GetReports().Single();
        Assert.Equal((TaskType.Pin, due.Id), (report.Type, report.TaskId));
        // The remote pin sits on board 2005 and carries the local pin's title.
        Assert.Equal(("2005", due.Title), (Pinned(report.Link).BoardId, Pinned(report.Link).Title));
    }

    [Fact]
    public async Task Job58_ADueAiSettingGeneratesAnImageOfItsTopicAndPinsItAndTooFewCreditsTurnAiOff()
    {
        // Signs in with 400 credits, enough for one generation.
        await SignInApp(2, 400, Alex, AlexPassword);
        var (account, board) = await SignInPinterest();
        // The setting was due a minute ago and carries a topic, a style, a ratio and models, so
        // the pass generates an image and then pins it.
        Db.AISettingsMgr.SaveSettings(new AISettings
        {
            AccountId = account.Id, BoardId = board.Id, MinGap = 30, MaxGap = 60, IsAutoPost = true, Type = TaskType.ImageGeneration,
            ImageTopics = "autumn forest", ImageStyle = "anime", ImageRatio = "1:1", TextAIModel = "gpt-4o-mini", ImageAIModel = "GPT_Image_1",
            WebsiteLink = "https://shop.example/autumn", NextUpdatedOn = DateTime.Now.AddMinutes(-1),
        });

        var start = DateTime.Now;
        await Pass();

        var report = Db.ReportMgr.GetReports().Single();
        Assert.Equal(TaskType.TaskAI, report.Type);
        var pinned = Pinned(report.Link);
        Assert.Equal(("2005", "https://shop.example/autumn"), (pinned.BoardId, pinned.Link));
        // The generated title contains the topic in title case.
        Assert.Contains("Autumn Forest", pinned.Title);
        // Credits dropped but stayed positive, and the server-side balance for the same login
        // matches the local one.
        Assert.InRange(State.Credits, 1, 399);
        Assert.Equal(State.Credits, (await Get<LoginMgr>().GetUserInfoAsync(Alex, Security.HashIt(AlexPassword))).Item1);
        // The setting is rescheduled within its 30 to 60 minute gaps.
        Assert.InRange(Db.AISettingsMgr.Get(account.Id, board.Id, TaskType.ImageAI).NextUpdatedOn, start.AddMinutes(30), DateTime.Now.AddMinutes(60));

        // Signing in again with 249 credits and making the setting due again tests the low-credit
        // path.
        await SignInApp(2, 249, Alex, AlexPassword);
        var setting = Db.AISettingsMgr.Get(account.Id, board.Id, TaskType.ImageAI);
        setting.NextUpdatedOn = DateTime.Now.AddMinutes(-1);
        Db.AISettingsMgr.UpdateAISettings(setting);
        await Pass();

        // With too few credits the pass turns the setting's auto-post off and raises the popup. It
        // adds no report and leaves the credits unchanged.
        Assert.False(Db.AISettingsMgr.Get(account.Id, board.Id, TaskType.ImageAI).IsAutoPost);
        Assert.True(State.ShowInsufficientCreditPopup);
        Assert.Contains("low credits", State.InsufficientCreditMessage);
        Assert.Single(Db.ReportMgr.GetReports());
        Assert.Equal(249, State.Credits);
    }

    /// <summary>
    /// One object serves as both the provider and every logger it hands out. All levels are
    /// enabled, and each formatted message goes into a concurrent queue, because the runner's loop
    /// can log from another thread while the test reads the queue.
    /// </summary>
    private sealed class LogLines : ILoggerProvider, ILogger
    {
        public readonly ConcurrentQueue<string> Lines = new();
        public ILogger CreateLogger(string categoryName) => this;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => Lines.Enqueue(formatter(state, exception));
        public bool IsEnabled(LogLevel logLevel) => true;
        public IDisposable BeginScope<TState>(TState state) => null;
        public void Dispose() { }
    }
}
