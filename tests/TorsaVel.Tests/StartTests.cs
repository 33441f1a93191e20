// The start and the shell jobs: 4 navigation, 9 connectivity alerts, 10 exit
// confirmation, 11 help links, through the app's own MauiProgram, App and rendered components.
using Bunit;
using Host;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Networking;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Views;
using TorsaVel.Views.Components;
using TorsaVel.Views.Components.SubMenus;
using TorsaVel.Views.Layout;
using TorsaVel.Views.Shared;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.BoardManager;

namespace TorsaVel.Tests;

/// <summary>
/// Get resolves from the MauiApp that MauiProgram built for this test, so AccountService and
/// DBManager here are the same instances that the rendered components use.
/// </summary>
public class StartTests : AppTest
{
    private AccountService Acc => Get<AccountService>();

    private void SelectAccount()
    {
        var db = Get<DBManager>();
        db.AccountMgr.AddAccount(new Account { UserID = "1001", FirstName = "Maya", IsAuthorized = true });
        db.BoardMgr.SaveBoard(new Board { BoardId = "2002", BoardName = "Baking Day", AccountId = 1, IsSelectedBoard = true });
        // The account is read back after saving so that it carries the Id the database gave it.
        Acc.SelectedAccount = db.AccountMgr.GetAccountById(1);
        Acc.CurrentBoard = db.BoardMgr.GetSelectedBoards(1).Single();
    }

    [Fact]
    public void StartJoinsMauiProgramAppWindowAndTheBlazorWebView()
    {
        // CreateWindow runs the app's own App with no activation state and returns the window
        // holding MainPage.
        var window = Get<IApplication>().CreateWindow(null);
        var webView = Assert.IsType<BlazorWebView>(Assert.IsType<MainPage>(((Window)window).Page).Content);
        Assert.Equal("wwwroot/index.html", webView.HostPage);
        var root = Assert.Single(webView.RootComponents);
        // The web view mounts the Routes component at the #app element of wwwroot/index.html.
        Assert.Equal(("#app", typeof(Routes)), (root.Selector, root.ComponentType));
        Assert.Equal(Globals.APP_NAME_WITH_VERSION, window.Title);
    }

    [Fact]
    public void Job4_SidebarMenusOpenTheirSubmenusAndPages()
    {
        SelectAccount();
        var sidebar = Render<Sidebar>();
        var subMenu = Render<SubMenu>();
        sidebar.FindAll("li").First(li => li.TextContent.Contains(Globals.Lang.Term("menuBar.followUser"))).Click();
        // The submenu is a separate component that changes with the sidebar's choice, so the check
        // waits for it.
        subMenu.WaitForAssertion(() => Assert.NotEmpty(subMenu.FindComponents<FollowUserSubMenu>()));

        sidebar.FindAll("li").First(li => li.TextContent.Contains(Globals.Lang.Term("menuBar.repin"))).Click();
        subMenu.WaitForAssertion(() => Assert.NotEmpty(subMenu.FindComponents<RepinSubMenu>()));
    }

    [Fact]
    public void Job9_LosingAndRegainingTheInternetShowsThePopupAndTheToast()
    {
        _ = Get<IApplication>();
        Render<MainLayout>();
        DisposeComponentsAsync().Wait();   // Sign Out drops the layout, and the next sign-in makes a new one
        var layout = Render<MainLayout>();
        EssentialsStandIns.Connectivity.Set(NetworkAccess.None);
        // Losing the connection sets the popup flag on AccountService and shows the sorry text in
        // the layout.
        layout.WaitForAssertion(() => Assert.True(Acc.IsShowInternetConnectionIssuePopup));
        layout.WaitForAssertion(() => Assert.Contains(Globals.Lang.Term("main.weReSorryButSeemsLikeIssueWithInternetConnection"), layout.Markup));

        EssentialsStandIns.Connectivity.Set(NetworkAccess.Internet);
        layout.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "addToast" && i.Arguments.Contains(Globals.Lang.Term("main.alert-online"))));
        MauiThread.Invoke(() => 0);   // the connectivity event has run all its handlers
        // The first layout was disposed, so the return online must add exactly one toast, from the
        // second layout.
        Assert.Single(JSInterop.Invocations, i => i.Identifier == "addToast" && i.Arguments.Contains(Globals.Lang.Term("main.alert-online")));
    }

    [Fact]
    public void Job10And11_ExitAsksFirstAndHelpOpensTheVideos()
    {
        var header = Render<Header>();
        header.FindAll("a").First(a => a.TextContent.Contains(Globals.Lang.Term("header.help"))).Click();
        // The help link opens a YouTube playlist through the launcher.
        header.WaitForAssertion(() => Assert.Contains(EssentialsStandIns.Launcher.Opened, url => url.Contains("youtube.com/playlist")));

        var sidebar = Render<Sidebar>();
        sidebar.FindAll("button").First(b => b.TextContent.Contains(Globals.Lang.Term("sidebar.exit"))).Click();
        // Exit does not quit at once. It asks the JS side to show the exit modal with its
        // confirmation question.
        sidebar.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "showModal" && (string)i.Arguments[0] == "exitModal"));
        Assert.Contains(Globals.Lang.Term("sidebar.doYouReallyWantToExit"), sidebar.Find("#exitModal").TextContent);
    }
}
