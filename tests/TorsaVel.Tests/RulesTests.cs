using TorsaVel.Classes;
using VelvotiaModels;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.PinManager;

namespace TorsaVel.Tests;

/// <summary>The data and helper rules the jobs rest on, on a fresh database per test.</summary>
public class RulesTests
{
    private readonly DBManager _db;

    public RulesTests()
    {
        TestHost.NewHome();
        _db = new DBManager();
    }

    [Fact]
    public void AutoPostKeysFollowPerAccountOthersPerBoardAndAliasesShareTheRow()
    {
        // The first argument is the board and the second the account. SelectBoard and PinSearchBot
        // read the same board row, as do Pin and Post.
        _db.AutoPostMgr.SaveForAutoPost(1, 7, 5, 10, true, false, "t", "d", "l", 0, TaskType.SelectBoard);
        _db.AutoPostMgr.SaveForAutoPost(2, 7, 5, 10, true, false, "other", "d", "l", 0, TaskType.Pin);
        Assert.Equal("t", _db.AutoPostMgr.GetAutoPost(1, 7, TaskType.PinSearchBot).Title);
        Assert.Equal("other", _db.AutoPostMgr.GetAutoPost(2, 7, TaskType.Post).Title);

        _db.AutoPostMgr.SaveForAutoPost(1, 7, 5, 10, true, false, "", "", "", 0, TaskType.FollowBoard);
        // Follow tasks are keyed by account only. The second save updates the gaps to 6 and 12 in
        // the same row, but the row keeps BoardId 1 from its first save, and board 99 still finds
        // it.
        _db.AutoPostMgr.SaveForAutoPost(2, 7, 6, 12, true, false, "", "", "", 0, TaskType.FollowBoard);
        var follow = _db.AutoPostMgr.GetAutoPost(99, 7, TaskType.BoardFollow);
        Assert.Equal((1, 6, 12), (follow.BoardId, follow.MinimumGap, follow.MaximumGap));
        // UnFollowUser is no alias of the follow rows, so it finds nothing.
        Assert.Null(_db.AutoPostMgr.GetAutoPost(1, 7, TaskType.UnFollowUser));
    }

    [Fact]
    public void PinListsFollowQueueHideAndPostedFlags()
    {
        Pin Make(string id, bool queued = false, bool hide = false, bool posted = false, bool error = false) =>
            new() { BoardId = 1, AccountId = 2, PinId = id, Type = TaskType.Pin, IsQueued = queued, IsHide = hide, IsPosted = posted, IsError = error, QueuedOn = DateTime.Now };
        // SavePins returns the number of pins it stored. Saving "a" again stores none, since that
        // PinId is already there.
        Assert.Equal(5, _db.PinMgr.SavePins([Make("a"), Make("b", queued: true), Make("c", hide: true), Make("d", queued: true, posted: true), Make("e", queued: true, error: true)]));
        Assert.Equal(0, _db.PinMgr.SavePins([Make("a")]));

        // GetPins returns only pins that are neither queued nor hidden.
        Assert.Equal(["a"], _db.PinMgr.GetPins(1, 2, TaskType.Pin).Select(p => p.PinId));
        // Queued but unposted pins include "e" even though it failed. Order() is needed because
        // the order the list comes back in is not fixed.
        Assert.Equal(["b", "e"], _db.PinMgr.GetQueuedPins(1, 2, TaskType.Pin).Select(p => p.PinId).Order());
        // A Post lookup finds the Pin rows of board 1 and skips "e", which has its error flag set.
        Assert.Equal("b", _db.PinMgr.GetUnpostedPin(1, TaskType.Post).PinId);
        Assert.Empty(_db.PinMgr.GetPins(1, 2, TaskType.Repin));
    }

    [Fact]
    public void ValidatePinterestUrlAcceptsProfilesAndBoardsAndRejectsTheRest()
    {
        // A null result means the URL passed, and any other result is the refusal text.
        Assert.Null(Globals.ValidatePinterestUrl("https://www.pinterest.com/someone/"));
        Assert.Null(Globals.ValidatePinterestUrl("https://www.pinterest.com/someone/recipes/", isProfileUrl: false));
        Assert.NotNull(Globals.ValidatePinterestUrl(""));
        Assert.NotNull(Globals.ValidatePinterestUrl("https://pinterest.com/"));
        // The URL is refused without https, without www, on another host, or with a dot in the
        // profile name.
        Assert.NotNull(Globals.ValidatePinterestUrl("http://www.pinterest.com/someone/"));
        Assert.NotNull(Globals.ValidatePinterestUrl("https://example.com/someone/"));
        // A bare profile URL is refused when a board URL is asked for.
        Assert.NotNull(Globals.ValidatePinterestUrl("https://www.pinterest.com/someone/", isProfileUrl: false));
        Assert.NotNull(Globals.ValidatePinterestUrl("https://www.pinterest.com/some.one/"));
        // A URL that matches one already in the list except for its trailing slash counts as a
        // duplicate.
        Assert.NotNull(Globals.ValidatePinterestUrl("https://www.pinterest.com/someone", ["https://www.pinterest.com/someone/"]));
        // With two URLs already present and maxUrls set to 2, a third is refused.
        Assert.NotNull(Globals.ValidatePinterestUrl("https://www.pinterest.com/new/", ["a", "b"], maxUrls: 2));
    }

    [Fact]
    public void ProxyStringsParseWithAndWithoutCredentials()
    {
        var plain = Globals.GetProxy("10.0.0.1:8080");
        Assert.Equal(new Uri("http://10.0.0.1:8080/"), plain.Address);
        Assert.Null(plain.Credentials);

        // The format is host:port followed by user|password in parentheses. The credentials come
        // back for Basic authentication on that address.
        var withUser = Globals.GetProxy("10.0.0.2:3128(user|secret)");
        Assert.Equal(3128, withUser.Address.Port);
        var credential = withUser.Credentials.GetCredential(withUser.Address, "Basic");
        Assert.Equal(("user", "secret"), (credential.UserName, credential.Password));

        // Blank lines of a typed list are no proxies: the one proxy is always the pick.
        for (var i = 0; i < 20; i++)
            Assert.Equal(plain.Address, Globals.GetProxy("\n10.0.0.1:8080\n\n").Address);
    }

    [Fact]
    public void SpinTextPicksOneOptionOfEachGroup()
    {
        // Twenty draws make it likely that each option is picked at least once, and every result
        // must match one whole combination.
        for (var i = 0; i < 20; i++)
        {
            Assert.Matches("^(Hi|Hello) (world|there)!$", Globals.SpinText("{Hi|Hello} {world|there}!"));
        }
        // Text without braces comes back unchanged.
        Assert.Equal("plain", Globals.SpinText("plain"));
    }

    [Fact]
    public void LangReturnsNestedEnglishTextAndFallsBackToTheKey()
    {
        var lang = new Language.Lang("en");
        Assert.Equal("Enter your email", lang.Term("login.enterEmail"));
        // An unknown key comes back as the key itself.
        Assert.Equal("no.such.key", lang.Term("no.such.key"));
    }
}
