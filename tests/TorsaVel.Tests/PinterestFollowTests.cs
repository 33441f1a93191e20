/*
 * Tests render the follow, unfollow and group-board pages with bUnit and check the effects in two
 * places: the follow lists of users in the shared PinterestStore, and the tables behind DBManager.
 * The constructor signs the app in, adds one Pinterest account, saves its boards and selects board
 * 2001, so every test starts with that account and board set in AccountService. FindBoards and
 * FindUsers fill the search-result tables by calling the Pinterest client directly, which gives
 * the page under test rows to click. Every change to the store is made under Store.Lock. The seed
 * helpers tag their users and boards with a new random prefix, so their counts stay apart from the
 * fixed data in the store.
 */
using System.Net;
using System.Text.Json;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Microsoft.AspNetCore.Components;
using Servers.Maker;
using Servers.Pinterest;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Views.Pages;
using TorsaVel.Views.Pages.FollowBoard;
using TorsaVel.Views.Pages.FollowUser;
using TorsaVel.Views.Pages.UnfollowBoard;
using TorsaVel.Views.Pages.UnfollowUser;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.FollowUserManager;

namespace TorsaVel.Tests;

/// <summary>
/// Jobs 35-50 (follow and unfollow boards and users, group boards) through the rendered pages, signed in
/// to the Pinterest stand-in as maya_cooks (1001) on a free plan, and the rules they rest on.
/// </summary>
public class PinterestFollowTests : AppTest
{
    /// <summary>
    /// The account added in the constructor; every DBManager query in these tests is filtered by
    /// its Id.
    /// </summary>
    private readonly Account _account;
    /// <summary>
    /// Board 2001 as read back from the database, so its Id is the local row key, while BoardId
    /// holds the Pinterest id "2001"; the managers are queried with Id.
    /// </summary>
    private readonly Board _board;
    private DBManager Db => Get<DBManager>();
    private Pinterest Pinterest => Get<Pinterest>();
    /// <summary>
    /// Read on each access, so the store is never cached in a field.
    /// </summary>
    private static PinterestStore Store => PinterestStore.Current;
    /// <summary>
    /// User 1001, the signed-in Pinterest user, looked up again on every access; its
    /// FollowingBoards and Following lists are what the follow and unfollow clicks change.
    /// </summary>
    private static PUser Maya => Store.UserById("1001");

    public PinterestFollowTests()
    {
        // A constructor cannot await, so the sign-in blocks; tests that need a PRO plan sign in
        // again with 2 as the first argument.
        SignInApp(3, 0).Wait();
        // The account and its boards stored as LogIn_Click and the sidebar do.
        _account = AddPinterestAccount("maya@example.com", "maya-pass-1");
        // The boards must be saved before the next line reads them back, because only the saved
        // rows carry the local Id that the managers key on.
        Db.BoardMgr.SaveBoards(Pinterest.GetBoards(_account).Result);
        // Single throws if board 2002's sibling 2001 is missing or stored twice, which stops every
        // test at setup.
        _board = Db.BoardMgr.GetBoards(_account.Id).Single(b => b.BoardId == "2001");
        (Get<AccountService>().SelectedAccount, Get<AccountService>().CurrentBoard) = (_account, _board);
    }

    #region Follow boards (35-39)
    [Fact]
    public void Job35_SettingsSaveTheFollowBoardRuleAndKeywords()
    {
        // Another board's keyword is neither shown here nor saved under this board.
        var other = Db.BoardMgr.GetBoards(_account.Id).Single(b => b.BoardId == "2002");
        // Stored before rendering, under board 2002, so that the page's load would pick it up if
        // it did not filter by the current board.
        Db.FollowKeywordMgr.SaveFollowKeywords(["pets"], other.Id, _account.Id, TaskType.FollowBoard);
        var cut = Render<FlwBoardSettings>();
        Assert.DoesNotContain("pets", cut.Markup);
        // The first checkbox is the automatic-rule switch that the assertion on IsAutomatically
        // reads back.
        cut.FindAll("input[type=checkbox]")[0].Change(true);
        // The gap selects are set before saving, as a new rule has no gaps chosen.
        Gaps(cut);
        Add(cut, "Enter a keyword", "travel");
        // The first theme button saves the settings; the last one starts a search.
        cut.FindAll(".btn-theme-3")[0].Click();

        // The rule is stored per board, account and task type, so the FollowBoard rule of _board
        // is what the checkbox turned on.
        Assert.True(Db.AutoPostMgr.GetAutoPost(_board.Id, _account.Id, TaskType.FollowBoard).IsAutomatically);
        // Only the keyword typed on this page is expected; the other board's "pets" must not
        // appear.
        Assert.Equal(["travel"], Db.FollowKeywordMgr.GetKeywords(_board.Id, _account.Id, TaskType.FollowBoard));
    }

    [Fact]
    public async Task Job36_SearchStoresTheBoardsFoundForTheKeywordsAndListsThem()
    {
        Db.FollowKeywordMgr.SaveFollowKeywords(["travel"], _board.Id, _account.Id, TaskType.FollowBoard);
        var cut = Render<FlwBoardSettings>();
        Gaps(cut);
        // [^1] picks the last theme button, the search, after the saved keyword and the gaps are
        // in place.
        cut.FindAll(".btn-theme-3")[^1].Click();

        // The search runs after Click returns, so the assertion waits until any row is stored
        // before the exact row is checked.
        Eventually(() => Assert.NotEmpty(Db.FollowBoardMgr.GetFollowBoards(_account.Id, TaskType.FollowBoard)));
        var found = Assert.Single(Db.FollowBoardMgr.GetFollowBoards(_account.Id, TaskType.FollowBoard), b => b.FollowBoardId == "2003");
        // The pin count is counted from the store's pins for board 2003, so the expectation
        // follows the store data rather than a fixed number.
        Assert.Equal(("City Breaks", "Leo Martins", "/leo_travels/city-breaks/", "public", Store.Pins.Count(p => p.BoardId == "2003")),
            (found.BoardName, found.CreatorName, found.url, found.Privacy, found.PinCount));
        // Thumbnails are expected to point at the test host's images path.
        Assert.StartsWith(TestHost.Url + "images/", found.ImageThumbnail);
        Assert.Contains("City Breaks", Render<FlwBoardSearchResults>().Markup);
    }

    [Fact]
    public async Task Job37_FollowNowFollowsTheBoardAndQueuesItsUnfollow()
    {
        FindBoards("travel");
        // Removing 2003 first makes the follow a real change, so the later Contains proves the
        // click followed the board.
        lock (Store.Lock) Maya.FollowingBoards.Remove("2003");
        var cut = Render<FlwBoardSearchResults>();
        Row(cut, "City Breaks", "Follow Now").Click();

        Eventually(() => Assert.Contains(Db.ReportMgr.GetReports(), r => r.Link == "https://pinterest.com/leo_travels/city-breaks/"));
        Assert.Contains("2003", Maya.FollowingBoards);
        // A follow also queues the board for a later unfollow, stored under TaskType.UnfollowBoard
        // with the same Pinterest id.
        Assert.Contains(Db.UnfollowBoardMgr.GetUnfollowBoards(_account.Id, TaskType.UnfollowBoard), u => u.UnfollowBoardId == "2003");
    }

    [Fact]
    public async Task Job38_QueuedBoardsArePendingAndFollowFromThere()
    {
        FindBoards("fitness");
        lock (Store.Lock) Maya.FollowingBoards.Remove("2004");
        // Add to Queue stores the board as pending instead of following it at once.
        Row(Render<FlwBoardSearchResults>(), "Home Workouts", "Add to Queue").Click();

        var pending = Render<FlwBoardsPending>();
        // The pending page has its own Follow Now, which must follow board 2004 just as the search
        // results do.
        Row(pending, "Home Workouts", "Follow Now").Click();
        Eventually(() => Assert.Contains("2004", Maya.FollowingBoards));
    }

    [Fact]
    public async Task Job39_GrowthChartShowsTheBoardsFollowedToday()
    {
        FindBoards("travel");
        var results = Render<FlwBoardSearchResults>();
        Row(results, "City Breaks", "Follow Now").Click();
        // The growth chart reads followed boards by date, so the test waits until today's follow
        // is stored before rendering it.
        Eventually(() => Assert.NotEmpty(Db.FollowBoardMgr.GetFollowedBoardsByDateRange(_account.Id, DateTime.Today, DateTime.Today)));

        // The chart module is set up before FlwBoardGrowth renders; Loose mode lets calls that
        // have no planned result return defaults instead of failing.
        var chart = JSInterop.SetupModule("./js/chart.js");
        chart.Mode = JSRuntimeMode.Loose;
        // Argument 1 is serialized and must hold a labels array with exactly today's date as
        // yyyy-MM-dd, plus the board name.
        Render<FlwBoardGrowth>().WaitForAssertion(() => Assert.Contains(chart.Invocations["renderFollowedBoardsChart"],
            i => JsonSerializer.Serialize(i.Arguments[1]).Contains($"\"labels\":[\"{DateTime.Now:yyyy-MM-dd}\"]") && JsonSerializer.Serialize(i.Arguments[1]).Contains("City Breaks")));
    }
    #endregion

    #region Unfollow boards (40-41)
    [Fact]
    public async Task Job40_UnfollowNowUnfollowsTheBoard()
    {
        // Board 2004 is added to the follow list first, so the unfollow has something to remove.
        lock (Store.Lock) Maya.FollowingBoards.Add("2004");
        // The row is typed UnfollowBoard so that UnfBoards lists it; its Url is relative, as the
        // follow search stores it.
        var row = new UnfollowBoardManager.UnfollowBoard { AccountId = _account.Id, BoardId = _board.Id, Name = "Home Workouts", UnfollowBoardId = "2004", Url = "/leo_travels/home-workouts/", Type = TaskType.UnfollowBoard, CollectedOn = DateTime.Now };
        Db.UnfollowBoardMgr.SaveUnfollowBoard(row);
        var cut = Render<UnfBoards>();
        Row(cut, "Home Workouts", "Unfollow Now").Click();

        Eventually(() => Assert.DoesNotContain("2004", Maya.FollowingBoards));
        // The row is read back by row.Id after the save, and IsPosted marks the unfollow as done.
        Eventually(() => Assert.True(Db.UnfollowBoardMgr.GetFollowBoardByID(row.Id).IsPosted));
    }

    [Fact]
    public void Job41_AutoUnfollowBoardSettingsAreSaved()
    {
        var cut = Render<UnfBoardSettings>();
        cut.Find("input[type=checkbox]").Change(true);
        // The third select sets the time value, stored unchanged as CertainTime.
        cut.FindAll("select")[2].Change("2880");
        cut.Find(".btn-theme-3").Click();

        var rule = Db.AutoPostMgr.GetAutoPost(_board.Id, _account.Id, TaskType.UnfollowBoard);
        Assert.Equal((true, 2880), (rule.IsAutomatically, rule.CertainTime));
    }
    #endregion

    #region Follow users (42-47)
    [Fact]
    public void Job42_SettingsSaveTheFollowUserRuleKeywordsAndProfiles()
    {
        var cut = Render<FlwUserSettings>();
        cut.FindAll("input[type=checkbox]")[0].Change(true);
        Add(cut, "Enter a keyword", "travel");
        // Profile URLs are stored by account only, not per board, as GetProfileUrls takes just the
        // account Id.
        Add(cut, "Enter a Pinterest profile URL", "https://www.pinterest.com/leo_travels/");
        cut.FindAll(".btn-theme-3")[0].Click();

        Assert.True(Db.AutoPostMgr.GetAutoPost(_board.Id, _account.Id, TaskType.FollowUser).IsAutomatically);
        Assert.Equal(["travel"], Db.FollowKeywordMgr.GetKeywords(_board.Id, _account.Id, TaskType.FollowUser));
        Assert.Equal(["https://www.pinterest.com/leo_travels/"], Db.RepinUrlMgr.GetProfileUrls(_account.Id));

        // With no board chosen (a free plan ticks none), a keyword is refused with a prompt.
        Get<AccountService>().CurrentBoard = null;
        // The page is rendered again so that it reads the now empty CurrentBoard.
        Add(Render<FlwUserSettings>(), "Enter a keyword", "garden");
        // The last addToast call carries the localized prompt as its second argument.
        Assert.Equal(Globals.Lang.Term("followUser.alert-pleaseSelectAccountOrBoard"), JSInterop.Invocations["addToast"].Last().Arguments[1]);
        // The refused keyword must not reach _board's list, which still holds only "travel".
        Assert.Equal(["travel"], Db.FollowKeywordMgr.GetKeywords(_board.Id, _account.Id, TaskType.FollowUser));
    }

    [Fact]
    public async Task Job43_SearchFindsUsersByKeywordOverEveryPageAndByProfileUrl()
    {
        // Twelve users carry the same tag, so a keyword search on the tag must go past its first
        // result page to find them all.
        var tag = SeedUsers(12);
        Db.FollowKeywordMgr.SaveFollowKeywords([tag], _board.Id, _account.Id, TaskType.FollowUser);
        // The profile URL is saved under FollowUser, so the same search also reads users from that
        // profile.
        Db.RepinUrlMgr.SaveBoardUrl(["https://www.pinterest.com/leo_travels/"], 0, _account.Id, 100, TaskType.FollowUser);
        Render<FlwUserSettings>().FindAll(".btn-theme-3")[^1].Click();

        // A local function, so every call re-reads the stored rows.
        List<string> Found() => Db.FollowUserMgr.GetFollowUsers(_account.Id, TaskType.FollowUser).Select(u => u.UserName).ToList();
        // The search ends after Click returns; once ada_grows is stored, the count below must
        // already include all 12 tagged users.
        Eventually(() => Assert.Contains("ada_grows", Found()));
        Assert.Equal(12, Found().Count(n => n.StartsWith(tag)));
    }

    [Fact]
    public async Task Job44_FollowNowFollowsTheUserAndQueuesItsUnfollow()
    {
        // Removing 1002 makes the follow a real change.
        lock (Store.Lock) Maya.Following.Remove("1002");
        FindUsers("leo");
        var cut = Render<FlwUserSearchResults>();
        Row(cut, "leo_travels", "Follow Now").Click();

        // User reports link to the full profile URL with www, unlike the board links.
        Eventually(() => Assert.Contains(Db.ReportMgr.GetReports(), r => r.Link == "https://www.pinterest.com/leo_travels/"));
        Assert.Contains("1002", Maya.Following);
        // Following a user also queues an unfollow for it by user id.
        Assert.Contains(Db.UnfollowUserMgr.GetUnfollowUsers(_account.Id), u => u.UserId == "1002");
    }

    [Fact]
    public async Task Job45_FetchInfoCopiesTheProfileCounts()
    {
        FindUsers("ada");
        var cut = Render<FlwUserSearchResults>();
        Row(cut, "ada_grows", "Fetch Info").Click();

        // Single also requires that FindUsers("ada") stored exactly one row; the wait ends when
        // the fetched board count of 2 arrives.
        Eventually(() => Assert.Equal(2, Db.FollowUserMgr.GetFollowUsers(_account.Id, TaskType.FollowUser).Single().BoardCount));
        var ada = Db.FollowUserMgr.GetFollowUsers(_account.Id, TaskType.FollowUser).Single();
        // Both expectations are counted from the store: pins on boards 2005 and 2006, and users
        // whose Following holds 1003.
        Assert.Equal((Store.Pins.Count(p => p.BoardId is "2005" or "2006"), Store.Users.Count(u => u.Following.Contains("1003"))), (ada.PinsCount, ada.FollowersCount));
    }

    [Fact]
    public async Task Job46_QueuedUsersArePendingAndFollowFromThere()
    {
        lock (Store.Lock) Maya.Following.Remove("1003");
        FindUsers("ada");
        Row(Render<FlwUserSearchResults>(), "ada_grows", "Add to Queue").Click();

        var pending = Render<FlwUsersPending>();
        Row(pending, "ada_grows", "Follow Now").Click();
        Eventually(() => Assert.Contains("1003", Maya.Following));
    }

    [Fact]
    public void AUserFollowedAgainAfterTheUnfollowIsQueuedAgainAndCountedOnTheNewBoard()
    {
        // The plan is raised before the second follow of the same user.
        SignInApp(2, 0).Wait();   // PRO: a free plan follows one user a day
        lock (Store.Lock) Maya.Following.Remove("1002");
        FindUsers("leo");
        Row(Render<FlwUserSearchResults>(), "leo_travels", "Follow Now").Click();
        Eventually(() => Assert.NotEmpty(Db.UnfollowUserMgr.GetUnfollowUsers(_account.Id)));
        // Unfollow on the queue page takes the row out of the unfollow queue, as the next line
        // expects it empty.
        Row(Render<UnfUsers>(), "leo_travels", "Unfollow").Click();
        Eventually(() => Assert.Empty(Db.UnfollowUserMgr.GetUnfollowUsers(_account.Id)));

        // Any board other than _board; the second follow is recorded under it.
        var other = Db.BoardMgr.GetBoards(_account.Id).First(b => b.Id != _board.Id);
        // The found rows carry the other board's Id, so the follow is counted there.
        FindUsers("leo", other);
        Row(Render<FlwUserSearchResults>(), "leo_travels", "Follow Now").Click();
        Eventually(() => Assert.NotEmpty(Db.UnfollowUserMgr.GetUnfollowUsers(_account.Id)));
        // The follow of today is counted on the other board, not on _board.
        Assert.NotEmpty(Db.FollowedUserMgr.GetFollowedUsersByDateRange(other.Id, _account.Id, DateTime.Today, DateTime.Today));
    }

    [Fact]
    public async Task Job47_GrowthChartShowsTheUsersFollowedToday()
    {
        FindUsers("leo");
        var results = Render<FlwUserSearchResults>();
        Row(results, "leo_travels", "Follow Now").Click();
        // The follow must be stored under _board with today's date before the growth page is
        // rendered.
        Eventually(() => Assert.NotEmpty(Db.FollowedUserMgr.GetFollowedUsersByDateRange(_board.Id, _account.Id, DateTime.Today, DateTime.Today)));

        var chart = JSInterop.SetupModule("./js/chart.js");
        chart.Mode = JSRuntimeMode.Loose;
        // All arguments are serialized together; today's date and a series of "[1]" must both
        // appear, for the single follow.
        Render<FlwUserGrowth>().WaitForAssertion(() => Assert.Contains(chart.Invocations["renderFollowedUsersChart"],
            i => JsonSerializer.Serialize(i.Arguments).Contains(DateTime.Now.ToString("yyyy-MM-dd")) && JsonSerializer.Serialize(i.Arguments).Contains("[1]")));
    }
    #endregion

    #region Unfollow users (48-49)
    [Fact]
    public async Task Job48_UnfollowNowUnfollowsTheUser()
    {
        lock (Store.Lock) Maya.Following.Add("1003");
        // Id 1 is set explicitly so that the row can be fetched by that Id after the click.
        Db.UnfollowUserMgr.SaveUnFollowUsers(new UnfollowUserManager.UnfollowUser { Id = 1, AccountId = _account.Id, BoardId = _board.Id, UserId = "1003", UserName = "ada_grows", Type = TaskType.FollowUser }, _account.Id);
        var cut = Render<UnfUsers>();
        Row(cut, "ada_grows", "Unfollow").Click();

        Eventually(() => Assert.True(Db.UnfollowUserMgr.GetUnfollowUserById(1).IsPosted));
        // Checked only after IsPosted is set, so no wait is needed.
        Assert.DoesNotContain("1003", Maya.Following);
    }

    [Fact]
    public void Job48_ClearAllRemovesTheUsersAFollowQueuedForUnfollow()
    {
        FindUsers("leo");
        Row(Render<FlwUserSearchResults>(), "leo_travels", "Follow Now").Click();
        Eventually(() => Assert.NotEmpty(Db.UnfollowUserMgr.GetUnfollowUsers(_account.Id)));
        // Switching the board shows that the unfollow list belongs to the account: clearing it
        // still removes the row queued under _board.
        Get<AccountService>().CurrentBoard = Db.BoardMgr.GetBoards(_account.Id).First(b => b.Id != _board.Id);   // the list is the account's

        var menu = Render<TorsaVel.Views.Components.SubMenus.UnfollowUserSubMenu>();
        // Clear asks for confirmation; the yes button does the removal.
        menu.Find("button.clear-btn").Click();
        menu.Find("button.btn-yes").Click();
        Eventually(() => Assert.Empty(Db.UnfollowUserMgr.GetUnfollowUsers(_account.Id)));
    }

    [Fact]
    public void SelectingAnotherAccountRestartsTheOpenPageForIt()
    {
        SignInApp(2, 0).Wait();   // PRO: a free plan keeps one account
        // A queued unfollow for the first account, so its page has a row to show before the
        // switch.
        Db.UnfollowUserMgr.SaveUnFollowUsers(new UnfollowUserManager.UnfollowUser { AccountId = _account.Id, BoardId = _board.Id, UserId = "1003", UserName = "ada_grows", Type = TaskType.FollowUser }, _account.Id);
        // A second account makes the sidebar offer one to switch to.
        var leo = AddPinterestAccount("leo@example.com", "leo-pass-2");
        var index = Render<TorsaVel.Views.Pages.Index>();
        var sidebar = Render<TorsaVel.Views.Shared.Sidebar>();
        // The menu item is found by its localized label, which opens the unfollow-user page inside
        // Index.
        sidebar.FindAll("li").First(li => li.TextContent.Contains(Globals.Lang.Term("menuBar.unfollowUser"))).Click();
        index.WaitForAssertion(() => Assert.Contains("ada_grows", index.Markup));

        // Account entries are nav-link items; the one whose text holds "Leo" is the second
        // account.
        sidebar.FindAll("li.nav-link").First(li => li.TextContent.Contains("Leo")).Click();
        index.WaitForAssertion(() => Assert.Equal(leo.Id, Get<AccountService>().SelectedAccount.Id));
        // After the switch the first account's row is gone and no UnfUsers instance is left in
        // Index.
        index.WaitForAssertion(() => Assert.DoesNotContain("ada_grows", index.Markup));
        Assert.Empty(index.FindComponents<UnfUsers>());
    }

    [Fact]
    public void Job49_AutoUnfollowUserSettingsAreSaved()
    {
        var cut = Render<UnfUserSettings>();
        cut.Find("input[type=checkbox]").Change(true);
        // The third select sets the time value, read back as CertainTime.
        cut.FindAll("select")[2].Change("4320");
        cut.Find(".btn-theme-3").Click();

        // The rule is stored under TaskType.UnFollowUser.
        var rule = Db.AutoPostMgr.GetAutoPost(_board.Id, _account.Id, TaskType.UnFollowUser);
        Assert.Equal((true, 4320), (rule.IsAutomatically, rule.CertainTime));
    }
    #endregion

    [Fact]
    public async Task Job50_GroupBoardSearchSeesMoreFiltersAndSorts()
    {
        // Twenty boards share one tag as keyword, each with a collaborator besides its owner.
        var tag = SeedGroupBoards(20);
        var cut = Render<GroupBoards>();
        cut.Find("input[placeholder='Enter any keyword']").Change(tag);
        // The clear-btn button here starts the search for the typed keyword.
        cut.Find("button.clear-btn").Click();
        // The first search shows 14 of the boards; See More loads the rest until all 20 are
        // counted.
        Eventually(() => Assert.Contains("of 14 entries", cut.Markup));

        cut.FindAll("button").First(b => b.TextContent.Contains("See More")).Click();
        Eventually(() => Assert.Contains("of 20 entries", cut.Markup));
        // A page size of 100 puts all 20 rows on one page for the checks below.
        cut.Find("select.form-select").Change("100");
        // Twenty distinct links mean See More added the missing boards with no repeats.
        Assert.Equal(20, cut.FindAll("tbody a").Select(a => a.GetAttribute("href")).Distinct().Count());
        Assert.All(cut.FindAll("tbody tr"), r => Assert.Equal("1", r.Children[3].TextContent.Trim()));

        cut.FindAll("th").First(h => h.TextContent.Contains("Pins")).Click();
        // Sorting by Pins puts "tag 0" first, the board with no pins, since board i has i pins.
        Assert.Equal($"{tag} 0", cut.Find("tbody a").TextContent);
        // The table filter narrows the list to the single board named by the text.
        cut.Find("input[placeholder='Search group boards']").Input($"{tag} 19");
        Assert.Equal($"{tag} 19", cut.Find("tbody a").TextContent);
        Assert.Single(cut.FindAll("tbody tr"));
    }

    #region Rules
    [Fact]
    public async Task SearchPagesGoOnFromTheKeywordsBookmarkAndStartOverAtTheEnd()
    {
        // Thirty boards share the tag, more than one search page holds.
        var tag = SeedGroupBoards(30);
        Db.FollowKeywordMgr.SaveFollowKeywords([tag], _board.Id, _account.Id, TaskType.FollowBoard);
        // Counts all FollowBoard rows stored for the account.
        int Found() => Db.FollowBoardMgr.GetFollowBoards(_account.Id, TaskType.FollowBoard).Count;

        await Pinterest.GetBoardsToFollowFromWeb(_account, _board, false, TaskType.FollowBoard, Db, default);
        // The first run stores one page, 25 boards, and keeps a bookmark for the keyword.
        Assert.Equal(25, Found());
        await Pinterest.GetBoardsToFollowFromWeb(_account, _board, false, TaskType.FollowBoard, Db, default);
        // The second run goes on from the bookmark and stores the remaining 5, giving 30.
        Assert.Equal(30, Found());
        // After the last page the bookmark is cleared, so the next search starts again from the
        // first page.
        Assert.Null(Db.FollowKeywordMgr.GetBookmark(tag, _board.Id, _account.Id, TaskType.FollowBoard).Bookmark);
    }

    [Fact]
    public async Task ErrorPageRetryOfAFailedFollowUserFollowsTheUser()
    {
        lock (Store.Lock) Maya.Following.Remove("1003");
        // IsError marks this follow as failed, which is what the error page lists.
        var ada = new FollowUser { AccountId = _account.Id, BoardId = _board.Id, UserId = "1003", UserName = "ada_grows", Type = TaskType.FollowUser, IsError = true };
        Db.FollowUserMgr.SaveFollowUsers([ada]);
        // The report is saved with ada.Id after SaveFollowUsers, linking the failed report to the
        // stored row.
        Db.ReportMgr.SaveReport("failed", _account.Id, _board.Id, "Maya Okafor", _board.BoardName, TaskType.FollowUser, true, ada.Id);

        var cut = Render<Error>();
        // bUnit renders event handlers as blazor:onclick attributes, so this picks the retry cell;
        // the colon is escaped for the CSS selector.
        cut.Find("td[blazor\\:onclick]").Click();
        Eventually(() => Assert.Contains("1003", Maya.Following));
    }
    #endregion


    /// <summary>Picks the gap presets 20 and 30 minutes, as a new rule has none.</summary>
    private static void Gaps(IRenderedComponent<FlwBoardSettings> cut)
    {
        // The first two selects of the page hold the gaps.
        cut.FindAll("select")[0].Change("20");
        cut.FindAll("select")[1].Change("30");
    }

    /// <summary>Types into the input with this placeholder and clicks the add button beside it.</summary>
    private static void Add<T>(IRenderedComponent<T> cut, string placeholder, string value) where T : IComponent
    {
        cut.Find($"input[placeholder='{placeholder}']").Change(value);
        // The adjacent-sibling selector picks the button directly after the input.
        cut.Find($"input[placeholder='{placeholder}'] + button").Click();
    }

    /// <summary>The button of a list row: the row whose text holds rowText, the button whose text holds label.</summary>
    private static IElement Row<T>(IRenderedComponent<T> cut, string rowText, string label) where T : IComponent =>
        cut.FindAll(".search-item-sec").First(r => r.TextContent.Contains(rowText)).QuerySelectorAll("button").First(b => b.TextContent.Contains(label));

    private void FindBoards(string keyword)
    {
        // The keyword is saved first, since GetBoardsToFollowFromWeb takes its keywords from the
        // stored rows.
        Db.FollowKeywordMgr.SaveFollowKeywords([keyword], _board.Id, _account.Id, TaskType.FollowBoard);
        // Blocks until the results are stored, so the page rendered next already lists them.
        Pinterest.GetBoardsToFollowFromWeb(_account, _board, false, TaskType.FollowBoard, Db, default).Wait();
    }

    private void FindUsers(string keyword, Board board = null)
    {
        // The search returns users without account, board or task fields, so they are filled in
        // before saving.
        var users = Pinterest.GetUsersUsingKeywordAsync(_account, keyword, default).Result;
        // board defaults to _board; passing another board records the rows and the follow under
        // it.
        users.ForEach(u => (u.AccountId, u.BoardId, u.Type, u.CollectedOn) = (_account.Id, (board ?? _board).Id, TaskType.FollowUser, DateTime.Now));
        Db.FollowUserMgr.SaveFollowUsers(users);
    }

    /// <summary>Adds users named tag0..tagN-1 to the stand-in and returns the tag.</summary>
    private static string SeedUsers(int count)
    {
        // "u" and eight hex digits from a new Guid give a fresh tag on every call.
        var tag = "u" + Guid.NewGuid().ToString("N")[..8];
        lock (Store.Lock)
        {
            for (var i = 0; i < count; i++)
            {
                // Username is the tag followed by the index, so the seeded users are named tag0
                // through tag(N-1).
                Store.Users.Add(new PUser { Id = Store.NewId(), Username = $"{tag}{i}", FirstName = tag, LastName = $"{i}" });
            }
        }
        return tag;
    }

    /// <summary>Adds leo_travels' boards "tag 0".."tag N-1" (board i has i pins), each shared with ada_grows.</summary>
    private static string SeedGroupBoards(int count)
    {
        // "g" and eight hex digits, fresh on every call.
        var tag = "g" + Guid.NewGuid().ToString("N")[..8];
        lock (Store.Lock)
        {
            for (var i = 0; i < count; i++)
            {
                // Keywords lets a keyword search find the board; collaborator 1003 makes it a
                // group board.
                var board = new PBoard { Id = Store.NewId(), OwnerId = "1002", Name = $"{tag} {i}", Slug = $"{tag}-{i}", Keywords = [tag], Collaborators = ["1003"] };
                Store.Boards.Add(board);
                // Board i gets i pins, so board 0 has none, which the sort by Pins relies on.
                for (var p = 0; p < i; p++)
                {
                    Store.Pins.Add(new PPin { Id = Store.NewId(), BoardId = board.Id, Title = $"{tag} pin", CreatedAt = DateTime.UtcNow });
                }
            }
        }
        return tag;
    }
}
