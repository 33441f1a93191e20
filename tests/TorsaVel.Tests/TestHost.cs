// Shared set-up of the tests: the stand-in servers of stubs/Servers started in-process once on a
// free loopback port, the app's settings pointed at them, the Essentials stand-ins of stubs/Host,
// and for every test a fresh data folder (HOME) and the app's own MauiProgram.CreateMauiApp().
using System.Diagnostics;
using System.Net;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Servers;
using Servers.Maker;
using TorsaVel.Api;
using TorsaVel.Classes;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorsaVel.Tests;

public static class TestHost
{
    private static readonly Lazy<string> Server = new(() =>
    {
        var app = StandIns.Build(0);
        app.StartAsync().GetAwaiter().GetResult();
        var url = StandIns.BaseUrl(app);
        Environment.SetEnvironmentVariable("PINTEREST_URL", url);
        Environment.SetEnvironmentVariable("VELVOTIA_API_URL", url + "app/");
        Environment.SetEnvironmentVariable("VELVOTIA_SERVICE_URL", url + "app/");
        Environment.SetEnvironmentVariable("VELVOTIA_AI_URL", url + "app/");
        Environment.SetEnvironmentVariable("VELVOTIA_APPCAST_URL", url + "appcasts/velvotia.json");
        Environment.SetEnvironmentVariable("TIME_API_URL", url + "api/Time/current/zone?timeZone=utc");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Host.EssentialsStandIns.Install();
        Host.EssentialsStandIns.Launcher.UseXdgOpen = false;
        TorsaVel.Classes.Globals.Lang ??= new Language.Lang("en");
        return url;
    });

    /// <summary>The stand-in servers' base URL, e.g. http://127.0.0.1:PORT/.</summary>
    public static string Url => Server.Value;

    /// <summary>
    /// Points HOME at a new empty folder. Its .config must exist: ApplicationData is "" when it
    /// doesn't, and the database would land in the working directory.
    /// </summary>
    public static string NewHome()
    {
        _ = Url;
        var home = Directory.CreateTempSubdirectory("torsavel-").FullName;
        Directory.CreateDirectory(Path.Combine(home, ".config"));
        Environment.SetEnvironmentVariable("HOME", home);
        return home;
    }
}

/// <summary>
/// A test over the app as MauiProgram joins it: components rendered by bunit take their services
/// from the MauiApp's container.
/// </summary>
public abstract class AppTest : BunitContext
{
    protected readonly MauiApp App;
    protected readonly string Home;

    protected AppTest()
    {
        Home = TestHost.NewHome();
        Environment.SetEnvironmentVariable("FILE_SAVER_FOLDER", Path.Combine(Home, "Downloads"));
        App = MauiProgram.CreateMauiApp();
        // bunit's own HttpClient placeholder and JS runtime come first: the app's HttpClient is
        // taken from its container, and InvokeService is built over bunit's JS runtime.
        Services.AddTransient(_ => Get<HttpClient>());
        Services.AddScoped<TorsaVel.Services.InvokeService>();
        Services.AddFallbackServiceProvider(App.Services);
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    /// <summary>Retries the check (or an action racing a re-render) until it passes or the time is up.</summary>
    protected static void Eventually(Action check, int seconds = 15)
    {
        var watch = Stopwatch.StartNew();
        while (true)
        {
            try
            {
                check();
                return;
            }
            catch (Exception) when (watch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>Gives the maker account a level and credits (the test's own purchase) and signs the app in.</summary>
    protected async Task SignInApp(int level, int credits, string email = "demo@example.com", string password = "demo1234")
    {
        MakerStore.SetPurchase(email, level, credits);
        Assert.Equal((true, "Logged in"), await Get<LoginMgr>().Login(email, password));
    }

    /// <summary>
    /// Signs in to the Pinterest stand-in as LogIn_Click's browser does and stores the account as it
    /// does (UserSettingsResource for the profile).
    /// </summary>
    protected Account AddPinterestAccount(string email, string password)
    {
        var cookies = new CookieContainer();
        using var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies });
        client.PostAsync(TestHost.Url + "login/", new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = email, ["password"] = password })).Result.EnsureSuccessStatusCode();
        var c = cookies.GetCookies(new Uri(TestHost.Url));
        var account = new Account { UserName = email, Password = password, CsrfToken = c["csrftoken"].Value, Session = c["_pinterest_sess"].Value, Bparam = c["_b"].Value, IsAuthorized = true, IsAutoPost = true };
        var user = Get<Pinterest>().GetUserInfoAsync(account).Result.Single();
        (account.UserID, account.UName, account.FirstName, account.LastName, account.AccountUrl) = (user.ID, user.UName, user.FirstName, user.LastName, user.Url);
        var db = Get<DBManager>();
        db.AccountMgr.AddAccount(account);
        account.Id = db.AccountMgr.GetAccountIdByUserId(account.UserID);
        return account;
    }
}
