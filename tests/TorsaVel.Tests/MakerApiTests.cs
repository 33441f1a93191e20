// Jobs 1-3, 5-8, 21, 34 and 54: the app's sign-in, level, credits, transactions, AI and update
// feed through its own code against the maker's stand-in (stubs/Servers/Maker). Level and credits
// are purchases: each test sets them with its own MakerStore.SetPurchase call.
using System.IO.Compression;
using Bunit;
using Bunit.TestDoubles;
using Host;
using Microsoft.Extensions.DependencyInjection;
using Servers.Maker;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Views.Layout;
using TorsaVel.Views.Pages;
using TorsaVel.Views.Pages.ImageAI;
using TorsaVel.Views.Pages.Pin;
using TorsaVel.Views.Shared;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.SettingsManager;

namespace TorsaVel.Tests;

public class MakerApiTests : AppTest
{
    // Each account is used by the tests named beside it, so the stand-in's history stays theirs.
    private const string Demo = "demo@example.com", DemoPassword = "demo1234";   // most tests
    private const string Alex = "alex@example.com", AlexPassword = "alex1234";   // AI
    /// <summary>
    /// Job7 counts exact rows in Sam's history: eleven rewrites plus the one purchase from its
    /// sign-in make twelve entries. Any other test that spends Sam's credits would change that
    /// count.
    /// </summary>
    private const string Sam = "sam@example.com", SamPassword = "sam1234";       // transactions

    private AppState State => Get<AppState>();
    private DBManager Db => Get<DBManager>();
    /// <summary>
    /// These are the URIs that bunit's navigation manager has recorded. The sign-in and sign-out
    /// jobs check them for "/" or "/login" instead of reading the page.
    /// </summary>
    private IEnumerable<string> Visited => Services.GetRequiredService<BunitNavigationManager>().History.Select(h => h.Uri);

    /// <summary>Selects an account and a board as the sidebar and header do.</summary>
    private void SelectBoard()
    {
        // The board is stored as selected for account 1. Reading it back through GetSelectedBoards
        // gives CurrentBoard its database Id, which the AI settings lookups later key on.
        Db.BoardMgr.SaveBoard(new Board { BoardId = "b1", BoardName = "Recipes", AccountId = 1, IsSelectedBoard = true });
        Get<AccountService>().SelectedAccount = new Account { Id = 1 };
        Get<AccountService>().CurrentBoard = Db.BoardMgr.GetSelectedBoards(1).Single();
    }

    /// <summary>
    /// This asks the maker's service itself with the hashed password. The result is the service's
    /// own count, so it can be compared with the app's State.Credits.
    /// </summary>
    private Task<(int credits, int level)> ServerBalance(string email, string password) =>
        Get<LoginMgr>().GetUserInfoAsync(email, Security.HashIt(password));

    /// <summary>
    /// This compares the first four bytes with the start of the PNG signature. A file shorter than
    /// four bytes makes the range throw, not return false.
    /// </summary>
    private static bool IsPng(string path) => File.ReadAllBytes(path)[..4].SequenceEqual(new byte[] { 137, 80, 78, 71 });

    [Fact]
    public void Job1_LoginPageRequiresBothFieldsShowsTheRefusalAndSignsIn()
    {
        // The app reads level 3 as MembershipLevel.FREE, as the final assertion of this test
        // checks.
        MakerStore.SetPurchase(Demo, 3, 0);
        var page = Render<Login>();
        page.Find("button.btn-login").Click();
        // With both fields empty, one click shows a required label under each field, so the count
        // is exactly two.
        Assert.Equal(2, page.FindAll("label.text-danger").Count(l => l.TextContent == "This field is required"));

        page.Find("input[type=email]").Change(Demo);
        page.Find("input[type=password]").Change("wrong");
        page.Find("button.btn-login").Click();
        page.WaitForAssertion(() => Assert.Contains("Invalid email or password.", page.Markup));
        // A refused sign-in stores no credentials.
        Assert.Null(Db.SettingsMgr.Get("email"));

        page.InvokeAsync(() => page.Find("input[type=password]").Change(DemoPassword)).Wait();   // the refusal re-renders the page
        page.Find("button.btn-login").Click();
        page.WaitForAssertion(() => Assert.Contains("/", Visited));
        // The password is stored only as its Security.HashIt hash, never as typed.
        Assert.Equal((Demo, Security.HashIt(DemoPassword)), (Db.SettingsMgr.Get("email").Value, Db.SettingsMgr.Get("password").Value));
        Assert.Equal((true, "Demo User", AppState.MembershipLevel.FREE, 0), (State.LoggedIn, State.UserName, State.UserLevel, State.Credits));
    }

    [Fact]
    public void Job2_StartSignsInWithTheStoredCredentialsAndARefusalClearsThem()
    {
        MakerStore.SetPurchase(Demo, 3, 75);
        Db.SettingsMgr.Insert(new Settings { Key = "email", Value = Demo });
        Db.SettingsMgr.Insert(new Settings { Key = "password", Value = Security.HashIt(DemoPassword) });
        // MainLayout signs in on start from the stored email and hash. The check waits because
        // that sign-in runs asynchronously.
        Render<MainLayout>().WaitForAssertion(() => Assert.True(State.LoggedIn));
        Assert.Equal((AppState.MembershipLevel.FREE, 75), (State.UserLevel, State.Credits));
        Assert.DoesNotContain("/login", Visited);

        // A service that can't be reached is no refusal: the credentials stay for the next start.
        var offline = new LoginMgr(Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>(), new HttpClient { Timeout = TimeSpan.FromTicks(1) }, Db, State);
        Assert.False(offline.CheckLoggedIn().Result);
        Assert.Equal(Demo, Db.SettingsMgr.Get("email").Value);

        // Replacing the stored hash makes the service refuse. The next layout then clears both
        // settings and navigates to /login.
        var stored = Db.SettingsMgr.Get("password");
        stored.Value = Security.HashIt("an old password");
        Db.SettingsMgr.Update(stored);
        Render<MainLayout>().WaitForAssertion(() => Assert.Contains("/login", Visited));
        Assert.Equal((false, null, null), (State.LoggedIn, Db.SettingsMgr.Get("email"), Db.SettingsMgr.Get("password")));
    }

    [Fact]
    public async Task Job3_SignOutForgetsTheCredentialsAndOpensTheLoginPage()
    {
        await SignInApp(3, 0);
        var sidebar = Render<Sidebar>();
        sidebar.FindAll("button").Single(b => b.TextContent.Contains("Sign Out")).Click();
        // Sign Out drops the sign-in state and both stored credentials, then navigates to /login.
        Assert.Equal((false, null, null), (State.LoggedIn, Db.SettingsMgr.Get("email"), Db.SettingsMgr.Get("password")));
        Assert.Equal("/login", Visited.Last());
    }

    [Fact]
    public async Task Job5_ALevelRefusalShowsTheUpgradePromptWhoseYesOpensTheLevelsPage()
    {
        SelectBoard();
        var layout = Render<MainLayout>();
        // Each refused level opens its own page from the prompt's Yes button. Level 3 opens the
        // vendor's root page, and level 1 opens the velvotiapro page.
        foreach (var (level, page) in new[] { (3, "http://vendor.example/"), (1, "http://vendor.example/velvotiapro") })
        {
            // The sign-in changes the state the layout shows, so it runs on the layout's
            // dispatcher.
            await layout.InvokeAsync(() => SignInApp(level, 500));
            // Saving the image settings is the action that triggers the level check.
            Render<ImageGeneratorAI>().FindAll("button").Single(b => b.TextContent.Contains("Save Settings")).Click();
            layout.WaitForAssertion(() => Assert.Contains("AI features are not available", layout.Find("#upgradeModel").TextContent));
            layout.Find("#upgradeModel button.btn-yes").Click();
            Assert.Equal(page, EssentialsStandIns.Launcher.Opened.Last());
            Assert.Empty(layout.FindAll("#upgradeModel"));
        }
        // No image settings row was saved under either refused level.
        Assert.Null(Db.AISettingsMgr.Get(1, Get<AccountService>().CurrentBoard.Id, TaskType.ImageGeneration));
    }

    [Fact]
    public async Task Job6_CreditsComeFromTheServiceAndLowCreditsOfferTheBuyLink()
    {
        await SignInApp(2, 120);
        SelectBoard();
        var header = Render<Header>();
        // 120 shows as is. 1200 is formatted with N0 under the current culture, giving "1,200" in
        // en-US, which is why the expected text uses ToString("N0").
        Assert.Equal("120", header.Find(".credit-sec-count span").TextContent);

        MakerStore.SetPurchase(Demo, 2, 1200);
        // UpdateCredits rereads the balance from the service. Changing the purchase alone does not
        // change the header.
        await header.InvokeAsync(header.Instance.UpdateCredits);
        header.WaitForAssertion(() => Assert.Equal(1200.ToString("N0"), header.Find(".credit-sec-count span").TextContent));

        MakerStore.SetPurchase(Demo, 2, 100);
        await header.InvokeAsync(header.Instance.UpdateCredits);
        var layout = Render<MainLayout>();
        // With 100 credits, saving image settings brings up the low credits prompt, while Job5 and
        // Job34 pass the same save with 500 and 400.
        Render<ImageGeneratorAI>().FindAll("button").Single(b => b.TextContent.Contains("Save Settings")).Click();
        layout.WaitForAssertion(() => Assert.Contains("low credits", layout.Markup));
        layout.FindAll("button").Single(b => b.TextContent == "Buy Credits").Click();
        // The buy link carries the email and the user's name in lower case with its space escaped
        // as %20. The launcher is checked with Eventually because it may be called after the
        // render.
        Eventually(() => Assert.Equal("https://credits.example/credits/buycredits?email=demo@example.com&name=demo%20user&appname=velvotia", EssentialsStandIns.Launcher.Opened.Last()));
        // Clicking Buy Credits also closes the prompt.
        Assert.DoesNotContain("low credits", layout.Markup);
    }

    [Fact]
    public async Task Job7_TransactionsPagePagesSortsAndSearchesTheCreditHistory()
    {
        await SignInApp(2, 100, Sam, SamPassword);
        var ai = Get<VelvotiaAIApi>();
        for (var i = 0; i < 11; i++)
        {
            // Each rewrite charges Sam at the service and adds a Subtract row to his history.
            Assert.True((await ai.ReWriteTitle("title " + i, "gpt-4o-mini", default)).Item1);
        }
        // The page's balance is compared with State.Credits, so the test first takes it from the
        // service.
        State.Credits = (await ServerBalance(Sam, SamPassword)).credits;

        var page = Render<Transactions>();
        // Twelve rows, eleven rewrites and the purchase, at ten a page give this first-page
        // summary.
        page.WaitForAssertion(() => Assert.Contains("Showing 1 to 10 of 12 entries", page.Markup));
        Assert.Contains(State.Credits.ToString(), page.Find(".credit-con").TextContent);
        // Every row on the first page is a rewrite, so the purchase, made first, falls to the last
        // page.
        Assert.All(page.FindAll("tbody tr"), row => Assert.Contains("Subtract", row.TextContent));

        page.Find("button.btn-nxt").Click();
        page.WaitForAssertion(() => Assert.Contains("Showing 11 to 12 of 12 entries", page.Markup));
        Assert.Contains("Credits purchased", page.FindAll("tbody tr").Last().TextContent);
        // Changing the page size to 25 shows all twelve rows on one page.
        page.Find("select#results").Change("25");   // 25 a page, from page 1
        page.WaitForAssertion(() => Assert.Equal(12, page.FindAll("tbody tr").Count));
        Assert.Contains("Showing 1 to 12 of 12 entries", page.Markup);

        // The reloads re-render the page: find and click on its dispatcher, so the click meets the newest handlers.
        page.InvokeAsync(() => page.FindAll("th").Single(th => th.TextContent.Contains("Credits")).Click()).Wait();
        // The first click on the Credits header brings a rewrite row to the top, and the second
        // click reverses the order so the purchase leads.
        page.WaitForAssertion(() => Assert.Contains("rewrite title", page.FindAll("tbody tr").First().TextContent));
        page.InvokeAsync(() => page.FindAll("th").Single(th => th.TextContent.Contains("Credits")).Click()).Wait();
        page.WaitForAssertion(() => Assert.Contains("Credits purchased", page.FindAll("tbody tr").First().TextContent));

        page.Find("input.form-control").Input("purchased");
        // The search text leaves only the purchase row, which is an Add entry.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")));
        Assert.Contains("Add", page.Find("tbody tr").TextContent);
    }

    [Fact]
    public async Task Job8_StartOffersTheFeedsNewerVersionDownloadsItAndShowsAFeedError()
    {
        await SignInApp(3, 0);
        var layout = Render<MainLayout>();
        // On start, the layout finds the feed's version newer and shows the update modal.
        layout.WaitForAssertion(() => layout.Find("#updateModal"));
        layout.FindAll("#updateModal button").Single(b => b.TextContent == "Download").Click();
        layout.WaitForAssertion(() => Assert.Contains("Install Update", layout.Find("#updateModal").TextContent), TimeSpan.FromSeconds(10));
        using (var zip = ZipFile.OpenRead(Path.Combine(Path.GetTempPath(), Globals.TEMP_DOWNLOAD_FOLDER, "Velvotia.zip")))
        {
            Assert.Equal("placeholder.txt", zip.Entries.Single().Name);
        }
        // A later layout's check (after Sign Out and sign in) removes that download and offers Download again.
        var next = Render<MainLayout>();
        next.WaitForAssertion(() => Assert.Contains(next.FindAll("#updateModal button"), b => b.TextContent == "Download"));

        // A feed that does not answer JSON is shown as an update error.
        var feed = Globals.APP_CAST_URL;
        // Pointing the feed at a zip file makes the answer fail to parse as JSON.
        Globals.APP_CAST_URL = TestHost.Url + "downloads/Velvotia.zip";
        try
        {
            var failed = Render<MainLayout>();
            failed.WaitForAssertion(() => Assert.Equal("Update Error", JSInterop.VerifyInvoke("addToast").Arguments[0]));
            Assert.Empty(failed.FindAll("#updateModal"));
        }
        finally
        {
            // APP_CAST_URL is a static value, so it is restored even if the check fails. Otherwise
            // later tests would read the broken feed.
            Globals.APP_CAST_URL = feed;
        }
    }

    [Fact]
    public async Task Job21_AiRewritesTitleAndDescriptionTakesTheirCostAndShowsARefusal()
    {
        // Alex starts with 60 credits. The service's count after both rewrites must equal the
        // app's own count.
        await SignInApp(2, 60, Alex, AlexPassword);
        SelectBoard();
        var page = Render<PinSettings>();
        page.FindAll("textarea")[0].Change("cozy cabin decor");
        page.FindAll("textarea")[1].Change("a warm little cabin in the woods");
        page.FindAll("button.btn-width-55")[0].Click();
        page.WaitForAssertion(() => Assert.Contains("Cozy Cabin Decor", page.FindAll("textarea")[0].GetAttribute("value")));
        page.FindAll("button.btn-width-55")[1].Click();
        // The rewritten description is expected to start with the original sentence followed by
        // "Save this pin".
        page.WaitForAssertion(() => Assert.Contains("A warm little cabin in the woods. Save this pin", page.FindAll("textarea")[1].GetAttribute("value")));
        Assert.InRange(State.Credits, 0, 59);
        Assert.Equal(State.Credits, (await ServerBalance(Alex, AlexPassword)).credits);

        // The app's floor of 50 passes on its own count, but the service holds fewer credits.
        State.Credits = 50;
        MakerStore.SetPurchase(Alex, 2, 3);
        page.FindAll("button.btn-width-55")[0].Click();
        page.WaitForAssertion(() => Assert.Contains("Not enough credits", (string)JSInterop.VerifyInvoke("addToast").Arguments[1]));
        // After the refusal, neither the app's count nor the service's count changes.
        Assert.Equal(50, State.Credits);
        Assert.Equal(3, (await ServerBalance(Alex, AlexPassword)).credits);
    }

    [Fact]
    public async Task Job34_AiImageSettingsAreSavedAndTheirModelsGiveImagesForTheirCost()
    {
        await SignInApp(2, 400, Alex, AlexPassword);
        SelectBoard();
        var page = Render<ImageGeneratorAI>();
        page.Find($"input[placeholder='{Globals.Lang.Term("imageGeneration.enterTopic")}']").Change("autumn forest");
        page.FindAll("button").Single(b => b.TextContent.Contains("Add Topic")).Click();
        page.FindAll("button").Single(b => b.TextContent.Contains("Save Settings")).Click();
        // The topic added through the page is stored in the ImageGeneration settings row for
        // account 1 and the selected board.
        var saved = Db.AISettingsMgr.Get(1, Get<AccountService>().CurrentBoard.Id, TaskType.ImageGeneration);
        Assert.Equal("autumn forest", saved.ImageTopics);

        var ai = Get<VelvotiaAIApi>();
        // The saved model and GPT_Image_1 are each tried in turn.
        foreach (var model in new[] { saved.ImageAIModel, "GPT_Image_1" })
        {
            var before = State.Credits;
            var (ok, path, imageTitle, _, cost) = await ai.GenImageWithTitleDesc("autumn forest", saved.ImageStyle, saved.ImageRatio, saved.TextAIModel, model, default);
            Assert.True(ok, path);
            Assert.Contains("Autumn Forest", imageTitle);
            Assert.True(IsPng(path));
            Assert.StartsWith(Globals.GetDataPath(), path);
            // The service must have charged exactly the returned cost. The test then lowers
            // State.Credits itself, so the next loop's before value matches the service.
            Assert.Equal(before - cost, (await ServerBalance(Alex, AlexPassword)).credits);
            State.Credits -= cost;
        }
        var (unique, uniquePath, _) = await ai.AnalyzeAndCreateUniqueImage(TestHost.Url + "images/236x/source.png", "1:1", "anime", "FluxSchnell", default);
        Assert.True(unique, uniquePath);
        Assert.True(IsPng(uniquePath));

        MakerStore.SetPurchase(Alex, 2, 10);
        var (refused, message, _, _, refusedCost) = await ai.GenImageWithTitleDesc("autumn forest", "anime", "1:1", "gpt-4o-mini", "GPT_Image_1", default);
        // A refused generation returns false with a cost of 0, and its message goes in the path
        // slot.
        Assert.Equal((false, 0), (refused, refusedCost));
        Assert.Contains("Not enough credits", message);
    }

    [Fact]
    public async Task Job54_FreeAccountGetsItsDailyUsesAndAPaidLevelIsNotCounted()
    {
        await SignInApp(3, 0);
        Assert.True(await Globals.IsFeatureAllowed("followUser", 1, State, Db));
        // A free account gets one followUser use a day, so the second call the same day is
        // refused.
        Assert.False(await Globals.IsFeatureAllowed("followUser", 1, State, Db));
        Assert.Equal(DateTime.UtcNow.Date, Db.FreeUseMgr.GetFreeUse("followUser").DateUsed.Date);
        var used = Db.FreeUseMgr.GetFreeUse("followUser");
        // Moving the recorded use back a day makes the next check count it as a new day.
        used.DateUsed = DateTime.Now.AddDays(-1);
        Db.FreeUseMgr.Update(used);
        Assert.True(await Globals.IsFeatureAllowed("followUser", 1, State, Db));   // a new day gives the day's uses again

        await SignInApp(2, 0);
        // At level 2, use is not counted: followUser stays allowed after the day's use, and
        // RefreshPin is allowed with 0 as its second argument.
        Assert.True(await Globals.IsFeatureAllowed("followUser", 1, State, Db));
        Assert.True(await Globals.IsFeatureAllowed("RefreshPin", 0, State, Db));
    }
}
