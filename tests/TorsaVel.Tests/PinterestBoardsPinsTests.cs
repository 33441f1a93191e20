using System.Net;
using TorsaVel.Api;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.PinManager;

namespace TorsaVel.Tests;

public class PinterestBoardsPinsTests : AppTest
{
    private DBManager Db => Get<DBManager>();
    private Pinterest Pinterest => Get<Pinterest>();

    /// <summary>Signs in to the stand-in as a seeded user and stores the account as the app does.</summary>
    private Account SignIn(string email = "maya@example.com", string password = "maya-pass-1")
    {
        var cookies = new CookieContainer();
        using var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies });
        client.PostAsync(TestHost.Url + "login/", new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = email, ["password"] = password })).Result.EnsureSuccessStatusCode();
        var c = cookies.GetCookies(new Uri(TestHost.Url));
        var account = new Account { UserName = email, Password = password, CsrfToken = c["csrftoken"].Value, Session = c["_pinterest_sess"].Value, Bparam = c["_b"].Value, IsAuthorized = true, IsAutoPost = true };
        var user = Pinterest.GetUserInfoAsync(account).Result.Single();
        (account.UserID, account.UName, account.FirstName, account.LastName) = (user.ID, user.UName, user.FirstName, user.LastName);
        Db.AccountMgr.AddAccount(account);
        account.Id = Db.AccountMgr.GetAccountIdByUserId(account.UserID);
        return account;
    }

    [Fact]
    public async Task Smoke()
    {
        var account = SignIn();
        var boards = await Pinterest.GetBoards(account);
        Console.WriteLine(string.Join(", ", boards.Select(b => $"{b.BoardId} {b.BoardName} {b.BoardUrl}")));
        Db.BoardMgr.SaveBoards(boards);
        var board = Db.BoardMgr.GetBoards(account.Id).First();
        var name = "Test " + Guid.NewGuid().ToString("N")[..6];
        Console.WriteLine(await Pinterest.CreateBoard(account, name, "d"));
        Console.WriteLine(await Pinterest.CreateBoard(account, name, "d"));
        Console.WriteLine(await Pinterest.GetBoardIdFromBoardUrlAsync(account, "maya_cooks/baking-day"));
        Db.KeywordMgr.SaveKeywords(["recipes", "travel"], board.Id, account.Id, TaskType.Pin);
        await Pinterest.GetPinFromWeb(account, board, false, TaskType.Pin, Db, default);
        Console.WriteLine($"pins {Db.PinMgr.GetPins(board.Id, account.Id, TaskType.Pin).Count} bm {Db.KeywordMgr.GetBookmark("recipes", board.Id, account.Id, TaskType.Pin).Bookmark}");
        await Pinterest.GetPinFromWeb(account, board, false, TaskType.Pin, Db, default);
        Console.WriteLine($"pins {Db.PinMgr.GetPins(board.Id, account.Id, TaskType.Pin).Count} bm {Db.KeywordMgr.GetBookmark("recipes", board.Id, account.Id, TaskType.Pin).Bookmark}");
        await Pinterest.GetPinsFromBoardUrls(account, board, true, ["https://www.pinterest.com/leo_travels/home-workouts/", "https://www.pinterest.com/nobody/none/"], TaskType.Repin, Db, default);
        Console.WriteLine($"repins queued {Db.PinMgr.GetQueuedPins(board.Id, account.Id, TaskType.Repin).Count}");
        var pin = Db.PinMgr.GetPins(board.Id, account.Id, TaskType.Pin).First();
        Console.WriteLine(await Pinterest.PostPin(pin, account, board));
        Console.WriteLine(await Pinterest.PostRepin(pin, account, board));
        var file = Path.Combine(Home, "a.png");
        File.WriteAllBytes(file, new HttpClient().GetByteArrayAsync(TestHost.Url + "images/236x/zzz.png").Result);
        Console.WriteLine(await Pinterest.PostImage("t", "d", "https://x.example/", file, account, board));
        Console.WriteLine(await Pinterest.PostImage("t", "d", "https://x.example/", pin.ImageUrl, account, board));
        Console.WriteLine(await Pinterest.PostImage("t", "d", "https://x.example/", "/nonexistent.png", account, board));
        Console.WriteLine(await Pinterest.ValidateProxy(new Uri(TestHost.Url).Authority));
        Console.WriteLine(await Pinterest.ValidateProxy("127.0.0.1:1"));
        var feed = await Pinterest.GetPinsFromBoardUrl(account, "https://www.pinterest.com/" + account.UName + "/" + board.BoardUrl.Split('/')[4] + "/");
        Console.WriteLine($"board feed {feed.Count}");
        account.Session = "bad";
        Console.WriteLine(await Pinterest.PostPin(pin, account, board));
        Console.WriteLine($"authorized {Db.AccountMgr.GetAccountById(account.Id).IsAuthorized}");
    }
}
