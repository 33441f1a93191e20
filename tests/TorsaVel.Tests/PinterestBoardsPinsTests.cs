// Jobs 13-20 and 22-33: Pinterest accounts, boards, pins, repins and uploads through the app's own
// components and its Pinterest class against the Pinterest stand-in (stubs/Servers/Pinterest), as a
// FREE member of the maker's service; then the client rules they rest on (401, proxy, bookmarks).
using System.Diagnostics;
using System.Net;
using Bunit;
using Host;
using Microsoft.Extensions.DependencyInjection;
using Servers.Maker;
using Servers.Pinterest;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Views.Layout;
using TorsaVel.Views.Pages.Pin;
using TorsaVel.Views.Pages.Repin;
using TorsaVel.Views.Pages.Upload;
using TorsaVel.Views.Shared;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.HarddriveImageManager;
using static VelvotiaModels.PinManager;

namespace TorsaVel.Tests;

/// <summary>
/// Each test builds on AppTest's helpers (Get, Render, Eventually, SignInApp, JSInterop, Home,
/// TestHost). The Pinterest data lives in one static PinterestStore reached through Store, so tests
/// never assume it is empty: new board and pin names get a random six-character suffix, and Posted
/// looks for the newest matching pin rather than a count.
/// </summary>
public class PinterestBoardsPinsTests : AppTest
{
    /// <summary>
    /// Login of a seeded Pinterest user; every account the tests add goes through it, which is why
    /// server-side checks expect owner "1001".
    /// </summary>
    private const string Maya = "maya@example.com", MayaPassword = "maya-pass-1";   // Pinterest user 1001, boards 2001, 2002 (+2004)

    /// <summary>
    /// Db, Pinterest and Acc are resolved again on each access through Get, so a test always
    /// reaches the same services the rendered components use.
    /// </summary>
    private DBManager Db => Get<DBManager>();
    private Pinterest Pinterest => Get<Pinterest>();
    private AccountService Acc => Get<AccountService>();
    /// <summary>
    /// The same store object the endpoints answer from, because MapPinterest assigns
    /// PinterestStore.Current. The handlers change it under store.Lock, so a test that adds to it
    /// takes that lock too.
    /// </summary>
    private static PinterestStore Store => PinterestStore.Current;
    /// <summary>
    /// Every addToast call the components made, with its arguments joined by " | ". A toast sent as
    /// ("Saved", "success") reads "Saved | success", which is why tests match the message with
    /// StartsWith and the kind with EndsWith("| success") or EndsWith("| error").
    /// </summary>
    private IEnumerable<string> Toasts => JSInterop.Invocations.Where(i => i.Identifier == "addToast").Select(i => string.Join(" | ", i.Arguments));

    public PinterestBoardsPinsTests()
    {
        // A constructor cannot await, so the sign-in is waited on here. Tests that need PRO call
        // SignInApp(2, 0) again themselves.
        SignInApp(3, 0).Wait();
    }

    /// <summary>
    /// Tests find buttons and placeholders through the same Globals.Lang terms the components
    /// render, not through literal text.
    /// </summary>
    private static string L(string key) => Globals.Lang.Term(key);


    /// <summary>
    /// Takes the first button whose text contains the given text, so a term that is part of an
    /// earlier button's label matches that button instead. First throws when nothing matches yet,
    /// which lets Eventually retry until the component has rendered.
    /// </summary>
    private static void Click<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Contains(text)).Click();

    private Account AddAccount() => AddPinterestAccount(Maya, MayaPassword);

    /// <summary>Selects the account and its board (Pinterest id) as the sidebar and header do.</summary>
    private (Account, Board) SelectBoard(string boardId = "2002")
    {
        // Boards come from the Pinterest server and are stored before one is picked. Single throws
        // if the wanted Pinterest id is missing or stored twice for the account.
        var account = AddAccount();
        Db.BoardMgr.SaveBoards(Pinterest.GetBoards(account).Result);
        var board = Db.BoardMgr.GetBoards(account.Id).Single(b => b.BoardId == boardId);
        // The board is marked selected both in the database and in AccountService. This way
        // components that read either source see the same choice as after a click in the sidebar
        // and header.
        board.IsSelectedBoard = true;
        Db.BoardMgr.UpdateBoardSelection(board);
        (Acc.SelectedAccount, Acc.SelectedBoards, Acc.CurrentBoard) = (account, [board], board);
        return (account, board);
    }

    /// <summary>Finds pins for the board by keyword, as the settings pages' search does (both keep keywords under Pin).</summary>
    private List<Pin> FindPins(Account account, Board board, string keyword, TaskType type)
    {
        Db.KeywordMgr.SaveKeywords([keyword], board.Id, account.Id, TaskType.Pin);
        // The false argument stores what is found without queueing it, and default means no
        // cancellation. The pins are then read back for the requested type, Pin or Repin.
        Pinterest.GetPinFromWeb(account, board, false, type, Db, default).Wait();
        return Db.PinMgr.GetPins(board.Id, account.Id, type);
    }

    /// <summary>
    /// Reads the store without its lock. LastOrDefault returns the most recently added matching pin
    /// on the board, or null when none matches.
    /// </summary>
    private static PPin Posted(Board board, Func<PPin, bool> match) =>
        Store.Pins.Where(p => p.BoardId == board.BoardId).LastOrDefault(match);

    [Fact]
    public void Job13_AddAccountSignsInThroughTheBrowserAndStoresTheProfile()
    {
        // The run environment's part: Playwright's browser folder laid out over Debian's
        // chromium; a headed launch needs a display (xvfb-run -a).
        var browsers = Path.Combine(Home, "ms-playwright");
        // Both variables are set for the whole test process, so the browser the app launches later
        // uses the same folder that the script lays out.
        Environment.SetEnvironmentVariable("PLAYWRIGHT_BROWSERS_PATH", browsers);
        Environment.SetEnvironmentVariable("PLAYWRIGHT_SKIP_BROWSER_GC", "1");
        // The script path is resolved from the test binary folder, five levels up to the
        // repository root.
        var script = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/playwright-browsers.sh");
        using (var layout = Process.Start(new ProcessStartInfo(script) { Environment = { ["PLAYWRIGHT_BROWSERS_PATH"] = browsers } }))
        {
            layout.WaitForExit();
            // A non-zero exit stops the test here, before any login is tried against a browser
            // that is not in place.
            Assert.Equal(0, layout.ExitCode);
        }

        var cut = Render<MainLayout>();
        Eventually(() => cut.Find("#username").Change("leo@example.com"));   // the layout re-renders as its start-up calls return
        Eventually(() => cut.Find("#password").Change("leo-pass-2"));
        // The login button has no text of its own and is found by its image.
        Eventually(() => cut.FindAll("button").First(b => b.InnerHtml.Contains("images/login.png")).Click());

        // The account row is keyed by the Pinterest user id. The toasts joined into the failure
        // message show why the login did not finish if it never appears.
        Eventually(() => Assert.True(Db.AccountMgr.IsAccountExist("1002"), string.Join(" // ", Toasts)), 240);
        var account = Db.AccountMgr.GetAccountById(Db.AccountMgr.GetAccountIdByUserId("1002"));
        // One tuple compare checks every stored profile field at once.
        Assert.Equal(("leo@example.com", "leo_travels", "Leo", "Martins", true), (account.UserName, account.UName, account.FirstName, account.LastName, account.IsAuthorized));
        Assert.False(string.IsNullOrEmpty(account.Session));
        // The stored session is checked against the server directly, without the UI.
        Assert.NotEmpty(Pinterest.GetBoards(account).Result);

        // Signing in again to a stored account that lost its session authorises that row anew,
        // and the selected account becomes the new one.
        account.IsAuthorized = false;
        // Clearing IsAuthorized in the database, and selecting that row, sets up the re-login
        // path.
        Db.AccountMgr.UpdateAccount(account);
        cut.InvokeAsync(() => Get<AccountService>().SelectedAccount = account).Wait();
        Eventually(() => cut.Find("#username").Change("leo@example.com"));
        Eventually(() => cut.Find("#password").Change("leo-pass-2"));
        Eventually(() => cut.FindAll("button").First(b => b.InnerHtml.Contains("images/login.png")).Click());
        Eventually(() => Assert.True(Db.AccountMgr.GetAccountById(account.Id).IsAuthorized, string.Join(" // ", Toasts)), 240);
        // Each POST /login/ makes its session from two fresh Guids, so a second login always
        // yields a different cookie value. The test uses this to tell that the row was updated.
        Assert.NotEqual(account.Session, Db.AccountMgr.GetAccountById(account.Id).Session);
        // The selected account in AccountService must carry the new session too, not the stale
        // object selected before the login.
        Assert.Equal(Db.AccountMgr.GetAccountById(account.Id).Session, Get<AccountService>().SelectedAccount.Session);
    }

    [Fact]
    public void Job13_AProxyThatDoesNotAnswerStopsTheLoginWithAnError()
    {
        var cut = Render<MainLayout>();
        Eventually(() => cut.Find("#username").Change(Maya));
        Eventually(() => cut.Find("#password").Change(MayaPassword));
        // The proxy points at port 1 on the loopback address, where the test expects nothing to
        // answer.
        Eventually(() => cut.Find("#proxy").Change("127.0.0.1:1"));
        Eventually(() => cut.FindAll("button").First(b => b.InnerHtml.Contains("images/login.png")).Click());

        // The error toast must name the proxy that failed.
        Eventually(() => Assert.Contains(Toasts, t => t.Contains("127.0.0.1:1") && t.EndsWith("| error")));
        // A failed login must leave no account behind for that Pinterest user.
        Assert.False(Db.AccountMgr.IsAccountExist("1001"));
    }

    [Fact]
    public void Job14_SelectingAnAccountFetchesItsBoardsAndAsksForBoards()
    {
        var account = AddAccount();
        var cut = Render<Sidebar>();
        // Clicking the account entry in the sidebar is what triggers the board fetch.
        cut.FindAll("li.nav-link").First(li => li.TextContent.Contains("Maya")).Click();

        // Superset rather than Equal, because boards made by other tests on the same store may
        // also come back.
        Eventually(() => Assert.Superset(new HashSet<string> { "Weeknight Dinners", "Baking Day", "Home Workouts" }, Db.BoardMgr.GetBoards(account.Id).Select(b => b.BoardName).ToHashSet()));
        Assert.Equal(account.Id, Acc.SelectedAccount.Id);
        // A freshly selected account asks the user to choose boards through this dialog.
        Assert.Contains(JSInterop.Invocations, i => i.Identifier == "showModal" && (string)i.Arguments[0] == "manageBoardModal");

        // An account whose session Pinterest refused (401) opens the login again instead.
        account.Session = "expired";
        // "expired" is not a key in store.Sessions, so UserOf finds no user and every resource
        // answers 401. GetBoards then returns an empty list.
        Assert.Empty(Pinterest.GetBoards(account).Result);
        // The page is refreshed before the second click so the sidebar reads the account again.
        cut.InvokeAsync(Acc.RefreshPage).Wait();
        cut.FindAll("li.nav-link").First(li => li.TextContent.Contains("Maya")).Click();
        Eventually(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "showModal" && (string)i.Arguments[0] == "loginModal"));
    }

    [Fact]
    public void Job15_AccountSettingsValidateProxiesAndSaveThem()
    {
        var account = AddAccount();
        var cut = Render<Sidebar>();
        cut.FindAll("img[src='images/settings.png']").First().ClickAsync(new()).Wait();
        var standIn = new Uri(TestHost.Url).Authority;

        Eventually(() => cut.Find($"input[placeholder='{L("sidebar.enterProxyAddressHere")}']").Change("127.0.0.1:1"));
        Eventually(() => Click(cut, L("sidebar.addproxy")));
        // Port 1 does not answer, so validation fails before the working address is tried.
        Eventually(() => Assert.Contains(Toasts, t => t.StartsWith(L("sidebar.alert-validationFailed"))));
        Eventually(() => cut.Find($"input[placeholder='{L("sidebar.enterProxyAddressHere")}']").Change(standIn));
        Eventually(() => Click(cut, L("sidebar.addproxy")));
        Eventually(() => Assert.Contains(Toasts, t => t.StartsWith(L("sidebar.alert-success"))));

        Eventually(() => cut.Find("#useProxies").Change(true));
        Eventually(() => cut.Find("#autoPosting").Change(false));
        Eventually(() => Click(cut, L("sidebar.save")));

        // Only the validated address was saved, with the useProxies switch applied to it.
        Eventually(() => Assert.Equal([(standIn, true)], Db.ProxyMgr.GetProxies(account.Id).Select(p => (p.IP, p.UseProxy))));
        Assert.False(Db.AccountMgr.GetAccountById(account.Id).IsAutoPost);

        // A proxy whose validation throws (port out of range) hides the wait again, on adding and on re-checking.
        Eventually(() => cut.Find($"input[placeholder='{L("sidebar.enterProxyAddressHere")}']").Change("127.0.0.1:99999"));
        Eventually(() => Click(cut, L("sidebar.addproxy")));
        Eventually(() => Assert.Single(Toasts, t => t.Contains("Failed to validate proxy")));
        // The loading state must be cleared after the exception as well, or the wait overlay would
        // stay up.
        Assert.False(Get<LoadingService>().IsLoading);
        // Saved directly to the database to get past validation, so the re-check button in the
        // reopened settings has a throwing entry to validate.
        Db.ProxyMgr.SaveProxyDetails(new ProxyManager.Proxy { AccountId = account.Id, IP = "127.0.0.1:99999", UseProxy = true });
        cut.FindAll("img[src='images/settings.png']").First().ClickAsync(new()).Wait();
        // Last picks the validate button of the entry just added, which is listed after the saved
        // address.
        Eventually(() => cut.FindAll("button").Last(b => b.InnerHtml.Contains("images/validate.png")).Click());
        // The count includes the toast from adding, so two means the re-check produced exactly one
        // more.
        Eventually(() => Assert.Equal(2, Toasts.Count(t => t.Contains("Failed to validate proxy"))));
        Assert.False(Get<LoadingService>().IsLoading);

        // A removal left unsaved is dropped when the settings open again, so a later save keeps the proxy.
        var saved = Toasts.Count();
        // The remove button is clicked, but settings are reopened without saving.
        Eventually(() => cut.FindAll("button").First(b => b.InnerHtml.Contains("images/remove.png")).Click());
        cut.FindAll("img[src='images/settings.png']").First().ClickAsync(new()).Wait();
        Eventually(() => Click(cut, L("sidebar.save")));
        Eventually(() => Assert.True(Toasts.Count() > saved));
        // Two rows remain: the validated address and the one saved directly. The unsaved removal
        // was discarded when the dialog reopened.
        Assert.Equal(2, Db.ProxyMgr.GetProxies(account.Id).Count);
    }

    [Fact]
    public void Job16_DeleteAccountRemovesItWithItsBoardsAndPins()
    {
        var (account, board) = SelectBoard();
        // Pins are stored first so the test can check that they are removed along with the
        // account.
        FindPins(account, board, "travel", TaskType.Pin);
        var cut = Render<Sidebar>();
        cut.FindAll("img[src='images/bin.png']").First().Click();
        Click(cut, L("button.yes"));

        Eventually(() => Assert.Null(Db.AccountMgr.GetAccountById(account.Id)));
        Assert.Empty(Db.BoardMgr.GetBoards(account.Id));
        Assert.Empty(Db.PinMgr.GetPins(board.Id, account.Id, TaskType.Pin));
        // After deletion the selected account is an empty account with Id 0, not null.
        Assert.Equal(0, Acc.SelectedAccount.Id);
        Assert.DoesNotContain("Maya", cut.Markup);

        // Enter in the dialog deletes too, and the list is shown again once the dialog has closed.
        AddAccount();
        // The hideModal call for this dialog stays pending until SetVoidResult, which lets the
        // test control when the dialog counts as closed.
        var hide = JSInterop.SetupVoid("hideModal", "deleteAccountModal");
        cut = Render<Sidebar>();
        // Counts every JS call whose identifier ends in "focus". A rise after the click shows the
        // dialog has opened and taken focus.
        int Focused() => JSInterop.Invocations.Count(i => i.Identifier.EndsWith("focus"));
        var focused = Focused();
        cut.FindAll("img[src='images/bin.png']").First().Click();
        Eventually(() => Assert.True(Focused() > focused));   // the dialog is open and focused
        // Enter on the dialog confirms the deletion, like the Yes button.
        cut.Find("#deleteAccountModal").KeyDown("Enter");
        hide.SetVoidResult();
        // The list re-renders without the account only after the pending hideModal completes.
        cut.WaitForAssertion(() => Assert.DoesNotContain("Maya", cut.Markup));
    }

    [Fact]
    public void Job17_ManageBoardsChoosesAFetchedBoardAndFetchesNewOnes()
    {
        // FREE may tick no board (Header.CheckBoardsLimit); PRO has no limit.
        SignInApp(2, 0).Wait();
        var account = AddAccount();
        (Acc.SelectedAccount, Acc.CurrentBoard) = (account, new Board());   // as the sidebar leaves them on selecting the account
        var cut = Render<Header>();
        // The boards are set after the first render, so the header is rendered again to show them.
        Acc.Boards = Pinterest.GetBoards(account).Result;
        Db.BoardMgr.SaveBoards(Acc.Boards);
        cut.Render();

        // The checkbox sits beside its label under the same parent, so it is found through the
        // label's text.
        cut.FindAll("label").First(l => l.TextContent == "Baking Day").ParentElement.QuerySelector("input").Change(true);
        Click(cut, L("button.submit"));
        Eventually(() => Assert.Equal(["Baking Day"], Db.BoardMgr.GetSelectedBoards(account.Id).Select(b => b.BoardName)));
        Eventually(() => Assert.Contains("Baking Day", cut.Find("ul.board-ul").TextContent));
        Assert.Equal("2002", Acc.CurrentBoard.BoardId);   // the first chosen board becomes the current one
        // Clicking the chosen board in the header list keeps it as the current board.
        cut.Find("ul.board-ul li").Click();
        Assert.Equal("2002", Acc.CurrentBoard.BoardId);

        // A board made on Pinterest elsewhere comes in with "Fetch boards".
        var name = "Fetched " + Guid.NewGuid().ToString("N")[..6];
        // Taken because the endpoint handlers change the same lists under store.Lock.
        lock (Store.Lock)
        {
            // The slug is the lower-cased name with its space replaced by a hyphen, so "Fetched
            // ab12cd" becomes "fetched-ab12cd".
            Store.Boards.Add(new PBoard { Id = Store.NewId(), OwnerId = "1001", Name = name, Slug = name.ToLowerInvariant().Replace(' ', '-') });
        }
        Click(cut, L("header.fetchBoard"));
        Eventually(() => Assert.Contains(Db.BoardMgr.GetBoards(account.Id), b => b.BoardName == name));
    }

    [Fact]
    public void Job18_CreateBoardMakesItOnPinterestAndListsIt()
    {
        var (account, _) = SelectBoard();
        var cut = Render<Header>();
        // The random suffix keeps the name new, since the store keeps boards that earlier tests
        // created.
        var name = "Soups " + Guid.NewGuid().ToString("N")[..6];
        cut.FindAll("label").First(l => l.TextContent == L("header.boardName")).ParentElement.QuerySelector("input").Change(name);
        Click(cut, L("header.createBoard"));

        Eventually(() => Assert.Contains(Db.BoardMgr.GetBoards(account.Id), b => b.BoardName == name));
        // The board exists on the server too, owned by the signed-in Pinterest user.
        Assert.Contains(Store.Boards, b => b.Name == name && b.OwnerId == "1001");
        Assert.Contains(Toasts, t => t.EndsWith("| success"));

        // The same name again is refused by Pinterest: an error, nothing new.
        cut.FindAll("label").First(l => l.TextContent == L("header.boardName")).ParentElement.QuerySelector("input").Change(name);
        // BoardResource/create compares names of the same owner ignoring case and answers 400 when
        // one already exists.
        Click(cut, L("header.createBoard"));
        Eventually(() => Assert.Contains(Toasts, t => t.EndsWith("| error")));
        // Exactly one board with the name is left on the server after the refused second attempt.
        Assert.Single(Store.Boards, b => b.Name == name);
    }

    [Fact]
    public void Job19_RemoveBoardDropsTheCurrentBoardFromTheApp()
    {
        var (account, board) = SelectBoard();
        var cut = Render<PinSettings>();
        Click(cut, L("pin.deleteBoard"));
        // The Yes button inside the confirmation dialog carries out the removal.
        cut.Find("#deleteBoardModal .btn-yes").Click();

        Eventually(() => Assert.DoesNotContain(Db.BoardMgr.GetBoards(account.Id), b => b.Id == board.Id));
        // The removed board must also leave the in-memory list of selected boards, not only the
        // database.
        Assert.DoesNotContain(Acc.SelectedBoards, b => b.Id == board.Id);
    }

    [Fact]
    public void Job20_PinSettingsKeepKeywordsBoardUrlsAndTheTemplate()
    {
        var (account, board) = SelectBoard();
        var cut = Render<PinSettings>();
        cut.Find($"input[placeholder='{L("pin.enterKeyword")}']").Change("garden");
        // Each input adds its value with the button that shares its parent element.
        cut.Find($"input[placeholder='{L("pin.enterKeyword")}']").ParentElement.QuerySelector("button").Click();
        cut.Find($"input[placeholder='{L("pin.enterBoardUrl")}']").Change("https://www.pinterest.com/leo_travels/city-breaks/");
        cut.Find($"input[placeholder='{L("pin.enterBoardUrl")}']").ParentElement.QuerySelector("button").Click();
        // A URL outside Pinterest is refused with a toast and is not kept.
        cut.Find($"input[placeholder='{L("pin.enterBoardUrl")}']").Change("https://example.com/not-pinterest/");
        cut.Find($"input[placeholder='{L("pin.enterBoardUrl")}']").ParentElement.QuerySelector("button").Click();
        cut.Find($"input[placeholder='{L("pin.enterUrl")}']").Change("https://shop.example/");
        Click(cut, L("pin.saveSetting"));

        // The shop link is stored as the Link of the board's Pin auto-post settings.
        Eventually(() => Assert.Equal("https://shop.example/", Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, TaskType.Pin)?.Link));
        Assert.Contains(Toasts, t => t.Contains("invalid Pinterest Board URL"));
        // A fresh render loads from the database, so these checks prove the values were saved, not
        // just displayed.
        var again = Render<PinSettings>();
        Assert.Contains("garden", again.Markup);
        Assert.Contains("leo_travels/city-breaks", again.Markup);
        Assert.DoesNotContain("not-pinterest", again.Markup);
    }

    [Fact]
    public void Job22_SearchPinsFindsByKeywordAndBoardUrlAndListsThem()
    {
        var (account, board) = SelectBoard();
        Db.KeywordMgr.SaveKeywords(["garden"], board.Id, account.Id, TaskType.Pin);
        // Keyword and board URL are stored directly, without using the settings inputs.
        Db.RepinUrlMgr.SaveBoardUrl(["https://www.pinterest.com/leo_travels/city-breaks/"], board.Id, account.Id, 100, TaskType.Pin);
        var cut = Render<PinSettings>();
        // Last picks the search button at the bottom of the settings.
        cut.FindAll("button").Last(b => b.TextContent.Contains(L("pin.searchPins"))).Click();

        Eventually(() => Assert.Contains(Toasts, t => t.StartsWith(L("pin.alert-searchCoplete"))));
        var found = Db.PinMgr.GetPins(board.Id, account.Id, TaskType.PinSearchBot);
        // Keyword hits keep the keyword they came from, and their pictures are served by the test
        // host.
        Assert.Contains(found, p => p.Title == "Tomatoes in pots" && p.Keyword == "garden" && p.ImageUrl.StartsWith(TestHost.Url));
        // This pin comes from the saved board URL, not from the keyword.
        Assert.Contains(found, p => p.Title == "Three days in Lisbon");
        // A pin that matches neither the keyword nor the board must not be listed.
        Assert.DoesNotContain(found, p => p.Title == "Sourdough loaf");
        Assert.Contains("Three days in Lisbon", Render<PinSearchResults>().Markup);
    }

    [Fact]
    public void Job23_ReviewPinsQueuesAndHidesThem()
    {
        var (account, board) = SelectBoard();
        FindPins(account, board, "fitness", TaskType.Pin);
        var cut = Render<PinSearchResults>();
        var first = cut.FindAll(".search-item-sec")[0];
        var firstTitle = first.QuerySelector(".search-con .search-con").TextContent.Trim();
        first.QuerySelectorAll("button")[1].Click();   // add to queue
        Eventually(() => Assert.Contains(Db.PinMgr.GetQueuedPins(board.Id, account.Id, TaskType.Pin), p => p.Title == firstTitle));

        // The queued pin has left the list, so index 0 now holds a different pin.
        var second = cut.FindAll(".search-item-sec")[0];
        var secondTitle = second.QuerySelector(".search-con .search-con").TextContent.Trim();
        // The fourth button deletes the item, after a confirmation.
        second.QuerySelectorAll("button")[3].Click();   // delete
        cut.Find("#deletePinModal .btn-yes").Click();
        Eventually(() => Assert.DoesNotContain(Db.PinMgr.GetPins(board.Id, account.Id, TaskType.Pin), p => p.Title == secondTitle));
        Assert.Contains(firstTitle, Render<PinPending>().Markup);

        // A page that was left no longer answers "move current page to queue".
        DisposeComponentsAsync().Wait();
        var queued = Db.PinMgr.GetQueuedPins(board.Id, account.Id, TaskType.Pin).Count;
        var menu = Render<TorsaVel.Views.Components.SubMenus.PinSubMenu>();   // opens on found pins, as after the page was left
        // If a disposed results page were still listening, it would move its pins to the queue
        // now. The unchanged count shows it no longer reacts.
        menu.InvokeAsync(Acc.NotifyClickMove).Wait();   // what its "move current page to queue" does
        Assert.Equal(queued, Db.PinMgr.GetQueuedPins(board.Id, account.Id, TaskType.Pin).Count);
    }

    [Fact]
    public void Job24_PinNowPostsTheFoundPinToTheBoard()
    {
        var (account, board) = SelectBoard();
        var pin = FindPins(account, board, "decor", TaskType.Pin).First();
        var cut = Render<PinSearchResults>();
        // The first button of an item posts it at once.
        cut.FindAll(".search-item-sec")[0].QuerySelectorAll("button")[0].Click();

        // Posting goes out to the server, so the wait is longer than usual.
        Eventually(() => Assert.Contains(Toasts, t => t.EndsWith("| success")), 10);
        Assert.True(Db.PinMgr.GetPinById(pin.Id).IsPosted);
        var posted = Posted(board, p => p.Title == pin.Title);
        // PinResource/create keeps the file name of an image_url under this host's /images/ as the
        // pin's Image. The test expects that name to be the found pin's PinId.
        Assert.Equal(pin.PinId, posted.Image);   // the found pin's picture
        // The report links to the pin id that the server gave the new pin.
        Assert.Contains(Db.ReportMgr.GetReports(), r => r.Link == $"https://www.pinterest.com/pin/{posted.Id}/");
        cut.WaitForAssertion(() => Assert.DoesNotContain(pin.Title, cut.Markup));   // the posted pin leaves the list
    }

    [Fact]
    public void Job25_ScheduledPinsWaitOnTheScheduleTab()
    {
        var (account, board) = SelectBoard();
        var pin = FindPins(account, board, "travel", TaskType.Pin).First();
        var cut = Render<PinSearchResults>();
        // The third button opens the schedule dialog, and its schedule button confirms with the
        // dialog's default time.
        cut.FindAll(".search-item-sec")[0].QuerySelectorAll("button")[2].Click();
        cut.Find("#scheduleModal .btn-sch").Click();

        Eventually(() => Assert.True(Db.PinMgr.GetPinById(pin.Id).IsSchedule));
        // The schedule time must lie in the future.
        Assert.True(Db.PinMgr.GetPinById(pin.Id).ScheduleFor > DateTime.Now);
        // A scheduled pin leaves the results list and shows up on the schedule tab.
        Assert.DoesNotContain(pin.Title, cut.Markup);
        Assert.Contains(pin.Title, Render<PinSchedule>().Markup);
    }

    [Fact]
    public void Job26_PinManuallyPostsTheTypedPin()
    {
        var (_, board) = SelectBoard();
        var title = "Manual " + Guid.NewGuid().ToString("N")[..6];
        var cut = Render<PinManually>();
        cut.Find($"input[placeholder='{L("pin.enterTitleOfPin")}']").Change(title);
        cut.Find($"textarea[placeholder='{L("pin.enterDiscription")}']").Change("typed by hand");
        // The URL points at this host's /images/originals/, so the server stores the picture by
        // file name without its extension: "handmade.png" becomes Image "handmade", as the last
        // assert expects.
        cut.Find($"input[placeholder='{L("pin.enterImageUrl")}']").Change(TestHost.Url + "images/originals/handmade.png");
        cut.Find($"input[placeholder='{L("pin.enterUrl")}']").Change("https://shop.example/hand");
        Click(cut, L("pin.pinNow"));

        Eventually(() => Assert.Contains(Toasts, t => t.EndsWith("| success")));
        var posted = Posted(board, p => p.Title == title);
        Assert.Equal(("typed by hand", "https://shop.example/hand", "handmade"), (posted.Description, posted.Link, posted.Image));
    }

    [Fact]
    public void Job27_RepinSettingsKeepKeywordsBoardUrlsAndTheDescription()
    {
        (Acc.SelectedAccount, Acc.CurrentBoard) = (null, null);
        Render<RepinSettings>();   // loads with nothing selected
        var (account, board) = SelectBoard();
        var cut = Render<RepinSettings>();
        // 10080 minutes is 7 × 24 × 60, one week, and the option label shows both units.
        Assert.Equal("7 Days (10080 min)", cut.Find("option[value='10080']").TextContent.Trim());
        cut.Find($"input[placeholder='{L("pin.enterKeyword")}']").Change("travel");
        cut.Find($"input[placeholder='{L("pin.enterKeyword")}']").ParentElement.QuerySelector("button").Click();
        cut.Find($"input[placeholder='{L("pin.enterBoardUrl")}']").Change("https://www.pinterest.com/ada_grows/balcony-garden/");
        cut.Find($"input[placeholder='{L("pin.enterBoardUrl")}']").ParentElement.QuerySelector("button").Click();
        cut.Find($"textarea[placeholder='{L("pin.enterDescription")}']").Change("via Maya");
        Click(cut, L("pin.saveSetting"));

        // The description is stored in the board's Repin auto-post settings, apart from the Pin
        // settings.
        Eventually(() => Assert.Equal("via Maya", Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, TaskType.Repin)?.Description));
        var again = Render<RepinSettings>();
        Assert.Contains("travel", again.Markup);
        Assert.Contains("ada_grows/balcony-garden", again.Markup);
    }

    [Fact]
    public void Job28_SearchRepinsListsThePinsFound()
    {
        var (account, board) = SelectBoard();
        var cut = Render<RepinSettings>();
        cut.Find($"input[placeholder='{L("pin.enterKeyword")}']").Change("fitness");
        cut.Find($"input[placeholder='{L("pin.enterKeyword")}']").ParentElement.QuerySelector("button").Click();
        cut.Find($"input[placeholder='{L("pin.enterBoardUrl")}']").Change("https://www.pinterest.com/ada_grows/balcony-garden/");
        cut.Find($"input[placeholder='{L("pin.enterBoardUrl")}']").ParentElement.QuerySelector("button").Click();
        // Last picks the search button at the bottom of the settings.
        cut.FindAll("button").Last(b => b.TextContent.Contains(L("pin.searchRepins"))).Click();

        Eventually(() => Assert.Contains(Toasts, t => t.StartsWith(L("pin.alert-searchCoplete"))));
        var results = Render<RepinSearchResults>().Markup;
        Assert.Contains("Core in ten", results);
        Assert.Contains("Herb window box", results);
    }

    [Fact]
    public void Job29_RepinNowSavesACopyOfThePinToTheBoard()
    {
        var (account, board) = SelectBoard();
        // Found pins are stored as Repin candidates.
        var found = FindPins(account, board, "garden", TaskType.Repin);
        var cut = Render<RepinSearchResults>();
        cut.FindAll("button").First(b => b.TextContent.Contains(L("pin.repinNow"))).Click();

        Eventually(() => Assert.Contains(Toasts, t => t.EndsWith("| success")), 10);
        // RepinResource/create copies source.Image ?? source.Id as the picture. The copy's Image
        // therefore links it back to one of the found pins.
        var repinned = Posted(board, p => found.Any(f => f.PinId == p.Image));   // the copy keeps the original's picture
        Assert.Contains(Db.ReportMgr.GetReports(), r => r.Link == $"https://www.pinterest.com/pin/{repinned.Id}/");
        // The repinned candidate is no longer listed.
        Assert.DoesNotContain(Db.PinMgr.GetPins(board.Id, account.Id, TaskType.Repin), p => p.PinId == repinned.Image);

        // A repin of a pin that no longer exists fails, and the failure is flagged on its record
        // (as PRO, past the free plan's one repin a day).
        SignInApp(2, 0).Wait();
        // No pin with id "gone" exists on the server, so RepinResource/create answers 404 "Pin not
        // found.".
        var gone = new Pin { AccountId = account.Id, BoardId = board.Id, Type = TaskType.Repin, PinId = "gone", Description = "Gone pin" };
        Db.PinMgr.SavePins([gone]);
        // The item is found by its description, then its own repin button.
        Render<RepinSearchResults>().FindAll(".search-item-sec").Single(i => i.TextContent.Contains("Gone pin"))
            .QuerySelectorAll("button").First(b => b.TextContent.Contains(L("pin.repinNow"))).Click();
        Eventually(() => Assert.True(Db.PinMgr.GetPinById(gone.Id).IsError));
    }

    [Fact]
    public void Job30_ReviewRepinsQueuesAndHidesThem()
    {
        var (account, board) = SelectBoard();
        // The number found before anything is queued or deleted.
        var found = FindPins(account, board, "decor", TaskType.Repin).Count;
        var cut = Render<RepinSearchResults>();
        cut.FindAll("button").First(b => b.TextContent.Contains(L("pin.addToQueue"))).Click();
        Eventually(() => Assert.Single(Db.PinMgr.GetQueuedPins(board.Id, account.Id, TaskType.Repin)));
        var queued = Db.PinMgr.GetQueuedPins(board.Id, account.Id, TaskType.Repin).Single();
        Assert.Contains(queued.Title, Render<RepinPending>().Markup);

        // The delete button of the first remaining item, then the last Yes button, which belongs
        // to the confirmation dialog.
        cut.FindAll("button").First(b => b.TextContent.Contains(L("pin.delete"))).Click();
        cut.FindAll("button").Last(b => b.TextContent.Trim() == L("pin.yes")).Click();
        // Two fewer than found, because GetPins counts neither the queued pin nor the deleted one.
        Eventually(() => Assert.Equal(found - 2, Db.PinMgr.GetPins(board.Id, account.Id, TaskType.Repin).Count));
    }

    private string[] PickedImages()
    {
        // The folder is created under the test home, and each file is a 40×40 PNG drawn from its
        // own path.
        var folder = Directory.CreateDirectory(Path.Combine(Home, "Pictures")).FullName;
        var files = new[] { "a.png", "b.png" }.Select(f => Path.Combine(folder, f)).ToArray();
        foreach (var f in files)
        {
            File.WriteAllBytes(f, Png.Draw(f, 40, 40));
        }
        // Points the file picker at this folder so "select images" returns a.png and b.png in that
        // order.
        EssentialsStandIns.FilePicker.Folder = folder;
        return files;
    }

    [Fact]
    public void Job31_UploadSettingsAddThePickedImages()
    {
        var (account, board) = SelectBoard();
        var files = PickedImages();
        var cut = Render<UploadSettings>();
        cut.Find("input[title='select images']").Click();
        // The picked paths are kept in the order the picker returned them.
        Eventually(() => Assert.Equal(files, cut.Instance.ImagePaths));
        // One link per image, separated by commas and matched to the images in order: the first
        // link goes to a.png, the second to b.png.
        cut.Find($"input[placeholder='{L("upload.enterUrl")}']").Change("https://shop.example/a,https://shop.example/b");
        Click(cut, L("upload.uploadImages"));

        // Local file paths are stored as the image URLs, in the picked order.
        Eventually(() => Assert.Equal(files, Db.HarddriveImageMgr.GetImages(board.Id, account.Id).Select(i => i.ImageUrl)));
        Assert.Equal(["https://shop.example/a", "https://shop.example/b"], Db.HarddriveImageMgr.GetImages(board.Id, account.Id).Select(i => i.RedirectLink));
    }

    [Fact]
    public void Job32_PinNowUploadsTheImageFileAndPinsIt()
    {
        var (account, board) = SelectBoard();
        var file = PickedImages()[0];
        var title = "Upload " + Guid.NewGuid().ToString("N")[..6];
        // The image row is stored directly, with a local file path as its URL.
        Db.HarddriveImageMgr.SaveImage(new HarddriveImage { AccountId = account.Id, BoardId = board.Id, Title = title, ImageUrl = file, RedirectLink = "https://shop.example/u", Type = TaskType.UploadImage, CollectedOn = DateTime.Now });
        var cut = Render<UploadSearchResults>();
        // Pin now first sends the file to /upload-image/, which stores the bytes under "up" plus a
        // new id. The pin is then made from the returned image_url on this host.
        Click(cut, L("button.pinNow"));

        Eventually(() => Assert.Contains(Toasts, t => t.EndsWith("| success")), 10);
        var posted = Posted(board, p => p.Title == title);
        Assert.Equal("https://shop.example/u", posted.Link);
        // The uploaded file is served byte for byte as the pin's picture.
        Assert.Equal(File.ReadAllBytes(file), Store.Images[posted.Image]);
    }

    [Fact]
    public void Job33_ReviewUploadsQueuesAndHidesThem()
    {
        var (account, board) = SelectBoard();
        var files = PickedImages();
        foreach (var f in files)
        {
            // Each file's name is used as its title, which the pending check below looks for.
            Db.HarddriveImageMgr.SaveImage(new HarddriveImage { AccountId = account.Id, BoardId = board.Id, Title = Path.GetFileName(f), ImageUrl = f, Type = TaskType.UploadImage, CollectedOn = DateTime.Now });
        }
        var cut = Render<UploadSearchResults>();
        // The first item is queued.
        Click(cut, L("button.addToQueue"));
        Eventually(() => Assert.Single(Db.HarddriveImageMgr.GetQueuedImages(board.Id, account.Id)));
        Assert.Contains("a.png", Render<UploadPending>().Markup);

        Click(cut, L("button.delete"));
        // Last picks the Yes button of the confirmation dialog.
        cut.FindAll("button").Last(b => b.TextContent.Contains(L("button.yes"))).Click();
        // Every remaining image is now either queued or hidden.
        Eventually(() => Assert.DoesNotContain(Db.HarddriveImageMgr.GetImages(board.Id, account.Id), i => !i.IsQueued && !i.IsHide));
    }

    [Fact]
    public async Task Rule_ARefusedSessionMarksTheAccountUnauthorized()
    {
        var (account, board) = SelectBoard();
        // A session unknown to the server makes it answer 401.
        account.Session = "expired";
        Assert.Empty(await Pinterest.GetBoards(account));
        // The 401 also marks the stored account as unauthorized, not only the object held in
        // memory.
        Assert.False(Db.AccountMgr.GetAccountById(account.Id).IsAuthorized);

        // The account is authorized again so the posting path meets the same refusal on its own.
        account.IsAuthorized = true;
        Db.AccountMgr.UpdateAccount(account);
        var (ok, message) = await Pinterest.PostPin(new Pin { Title = "x", ImageUrl = TestHost.Url + "images/originals/x.png" }, account, board);
        Assert.False(ok);
        Assert.Equal("Authorization failed.", message);
        // Posting marks the account as unauthorized again, just as the board fetch did.
        Assert.False(Db.AccountMgr.GetAccountById(account.Id).IsAuthorized);
    }

    [Fact]
    public async Task Rule_RequestsGoThroughTheAccountsProxy()
    {
        var (account, board) = SelectBoard();
        // The account's proxy points at a port the test expects to stay silent.
        Db.ProxyMgr.SaveProxyDetails(new ProxyManager.Proxy { AccountId = account.Id, IP = "127.0.0.1:1", UseProxy = true });
        // The board fetch and the post both go through the proxy, so both fail.
        Assert.Empty(await Pinterest.GetBoards(account));
        Assert.False((await Pinterest.PostPin(new Pin { Title = "x", ImageUrl = TestHost.Url + "images/originals/x.png" }, account, board)).Success);
        var proxy = Db.ProxyMgr.GetProxy(account.Id);
        // Once the proxy is turned off, requests go directly again and the boards come back.
        proxy.UseProxy = false;
        Db.ProxyMgr.UpdateProxy(proxy);
        Assert.NotEmpty(await Pinterest.GetBoards(account));
    }

    [Fact]
    public async Task Rule_KeywordSearchesPageOnWithTheSavedBookmarkAndStartOverAtTheEnd()
    {
        var (account, board) = SelectBoard();
        // The first search fills one full page of 25 pins and saves a bookmark, which shows more
        // pages remain.
        Assert.Equal(25, FindPins(account, board, "recipes", TaskType.Pin).Count);
        Assert.NotNull(Db.KeywordMgr.GetBookmark("recipes", board.Id, account.Id, TaskType.Pin).Bookmark);

        // With true, the page fetched from the saved bookmark goes into the queue.
        await Pinterest.GetPinFromWeb(account, board, true, TaskType.Pin, Db, default);
        // The earlier unqueued pins stay at 25.
        Assert.Equal(25, Db.PinMgr.GetPins(board.Id, account.Id, TaskType.Pin).Count);
        // The next page is queued. The range allows for a shorter last page.
        Assert.InRange(Db.PinMgr.GetQueuedPins(board.Id, account.Id, TaskType.Pin).Count, 5, 25);   // the next page, queued
        // At the end the bookmark is cleared, so the next search starts again from the first page.
        Assert.Null(Db.KeywordMgr.GetBookmark("recipes", board.Id, account.Id, TaskType.Pin).Bookmark);

        // A token that is already cancelled makes the search throw. ThrowsAnyAsync also accepts
        // TaskCanceledException, which derives from OperationCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Pinterest.GetPinFromWeb(account, board, false, TaskType.Pin, Db, new CancellationToken(true)));
    }
}
