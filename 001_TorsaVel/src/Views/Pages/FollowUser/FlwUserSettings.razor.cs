/*
 * Backs a settings page for the follow-user task, scoped to the selected account and current
 * board. On initialization it loads the saved gap and auto flags plus the stored keyword,
 * board-URL and profile-URL lists from the database into component properties. Each add, remove
 * and clear handler checks for an account (and usually a board), then changes the in-memory list
 * and the database together. SearchUsersToFollow fetches users for the stored sources under a
 * cancellable loading overlay and saves them. Tooltip JavaScript is initialized after the first
 * render and hidden again on dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.FollowUserManager;
using System.Threading.Tasks;
using System.Text.Json;
using CommunityToolkit.Maui.Storage;
using static VelvotiaModels.DBGlobals;

namespace TorsaVel.Views.Pages.FollowUser
{
    public partial class FlwUserSettings : ComponentBase, IAsyncDisposable
    {
        [Inject] private Updater Updater { get; set; } = null!;
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; } = null!;
        [Inject] private Pinterest Pinterest { get; set; } = null!;
        [Inject] private LoginMgr LoginMgr { get; set; } = null!;
        [Inject] private AppState AppState { get; set; } = null!;
        [Inject] private LoadingService LoadService { get; set; } = null!;
        [Inject] private TaskRunnerService TaskRunnerService { get; set; }
        [Inject] private IFileSaver FileSaver { get; set; }
        [Inject] private NavigationService NavService { get; set; } = null!;
        [Inject] private AccountService AccService { get; set; } = null!;
        [Inject] private NavigationManager Navigator { get; set; } = null!;
        [Inject] private InvokeService InvokeService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private DBManager Db { get; set; } = null!;
        /// <summary>
        /// Gap values are minutes, matching the option lists below. The defaults 300 and 600 both
        /// appear in those lists, so a fresh page shows them as preset choices rather than as
        /// custom input.
        /// </summary>
        public int MinGap { get; set; } = 300;
        public int MaxGap { get; set; } = 600;
        /// <summary>
        /// Set when the minimum gap is not one of the presets, either after loading a stored value
        /// or after the user picks the "Other" entry (-1).
        /// </summary>
        private bool showCustomInput = false;
        private bool showCustomMaxInput = false;
        public string Keyword { get; set; } = string.Empty;
        public string BoardURL { get; set; } = string.Empty;
        public string ProfileURL { get; set; } = string.Empty;
        public bool IsAutoFollow { get; set; }
        public bool IsAutoQueue { get; set; }

        /// <summary>
        /// These lists mirror what is stored for the account and board, and the handlers below keep
        /// each list in step with its database rows.
        /// </summary>
        public List<string> Keywords { get; set; } = new List<string>();
        public List<string> BoardsURLs { get; set; } = new List<string>();
        public List<string> ProfileURLs { get; set; } = new List<string>();

        protected override void OnInitialized()
        {
            LoadFollowUserSettings();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        private void LoadFollowUserSettings()
        {
            // Falls back to default-constructed objects so the database reads still run when
            // nothing is selected, instead of throwing on null.
            var board = AccService.CurrentBoard ?? new();
            var account = AccService.SelectedAccount ?? new();

            var autoposts = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, TaskType.FollowUser);
            // The stored record is used only when it exists and has a non-zero Id. Otherwise the
            // gap defaults and false flags stay in place.
            if (autoposts is { Id: not 0 })
            {
                IsAutoFollow = autoposts.IsAutomatically;
                IsAutoQueue = autoposts.IsAutoQueue;
                MinGap = autoposts.MinimumGap;
                MaxGap = autoposts.MaximumGap;
            }

            // Decides whether a stored gap needs the custom input. Example: a stored MaxGap of 75
            // is not in the list, so showCustomMaxInput becomes true; 600 is listed, so it stays
            // false.
            var maxGapValues = GetMaxGapOptions().Select(g => g.Value);
            showCustomMaxInput = !maxGapValues.Contains(MaxGap);
            var minGapValues = GetMinGapOptions().Select(g => g.Value);
            showCustomInput = !minGapValues.Contains(MinGap);

            // The ?? new() fallbacks keep every list non-null, so later Count, Any, Add and Remove
            // calls need no null checks.
            Keywords = Db.FollowKeywordMgr.GetKeywords(board.Id, account.Id, TaskType.FollowUser) ?? new();
            BoardsURLs = Db.RepinUrlMgr.GetBoardUrls(board.Id, account.Id, TaskType.FollowUser) ?? new();
            // Profile URLs are read by account only, so every board of the account sees the same
            // list. This matches the save and delete calls that pass board id 0.
            ProfileURLs = Db.RepinUrlMgr.GetProfileUrls(account.Id) ?? new();
        }

        /// <summary>
        /// Checks run in this order: empty input, then a duplicate, then account and board. On the
        /// success path no await runs, so the new keyword renders after the event as usual. The
        /// duplicate path clears the box after an await, which is why it calls StateHasChanged
        /// explicitly.
        /// </summary>
        private async void AddKeyword()
        {
            if (string.IsNullOrEmpty(Keyword))
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-canNotEmpty"), Globals.Lang.Term("followUser.alert-emptyKeywordMessage"), "info");
                return;
            }

            // The comparison ignores case, so "Shoes" is rejected when "shoes" is already listed.
            if (Keywords.Any(k => string.Equals(k, Keyword, StringComparison.OrdinalIgnoreCase)))
            {
                await InvokeService.ShowAlert("Duplicate Keyword", "This keyword has already been added.", "info");
                Keyword = string.Empty;
                StateHasChanged();
                return;
            }
            var selectedAccount = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (selectedAccount is null || board is null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-info"), Globals.Lang.Term("followUser.alert-pleaseSelectAccountOrBoard"), "info");
                return;
            }
            Keywords.Add(Keyword);
            // The whole list is passed to the save call, not just the new keyword.
            Db.FollowKeywordMgr.SaveFollowKeywords(Keywords, board.Id, selectedAccount.Id, TaskType.FollowUser);
            Keyword = string.Empty;
        }

        private async Task AddBoardUrl()
        {
            if (string.IsNullOrEmpty(BoardURL))
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-info"), Globals.Lang.Term("followUser.alert-emptyPinterestUrlMessage"), "info");
                return;
            }
            // The validator receives the current list along with the candidate URL. It returns
            // null when the URL is accepted, and otherwise a message that is shown as is.
            string? urlError = Globals.ValidatePinterestUrl(BoardURL, BoardsURLs, 5, false);
            if (urlError != null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-info"), urlError, "info");
                return;
            }
            var selectedAccount = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (selectedAccount is null || board is null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-info"), Globals.Lang.Term("followUser.alert-pleaseSelectAccountOrBoard"), "info");
                return;
            }
            // The URL joins the list only after validation and the account and board check pass,
            // so a rejected URL never reaches memory or the database.
            BoardsURLs.Add(BoardURL);
            Db.RepinUrlMgr.SaveBoardUrl(BoardsURLs, board.Id, selectedAccount.Id, 100, TaskType.FollowUser);
            BoardURL = string.Empty;
        }

        private async Task AddProfileUrl()
        {
            if (string.IsNullOrWhiteSpace(ProfileURL))
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-info"), Globals.Lang.Term("followUser.alert-emptyPinterestUrlMessage"), "info");
                return;
            }
            // Profile URLs use the same validator against their own list, with different arguments
            // from the board-URL case.
            string? urlError = Globals.ValidatePinterestUrl(ProfileURL, ProfileURLs, 2, true);
            if (urlError != null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-info"), urlError, "info");
                return;
            }
            var selectedAccount = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            ProfileURLs.Add(ProfileURL);
            // Profile URLs are saved with board id 0, the same id RemoveProfileUrl passes when
            // deleting one.
            Db.RepinUrlMgr.SaveBoardUrl(ProfileURLs, 0, selectedAccount.Id, 100, TaskType.FollowUser);
            ProfileURL = string.Empty;
        }

        private async Task SaveFollowUserSettings()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account == null || board is null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-info"), Globals.Lang.Term("followUser.alert-pleaseSelectAccountOrBoard"), "info");
                return;
            }

            // Equal values are rejected too. Example: MinGap 300 with MaxGap 300 shows the warning
            // and saves nothing.
            if (MinGap >= MaxGap)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-cannotSave"), Globals.Lang.Term("followUser.alert-minTimeLessThanMax"), "warning");
                return;
            }

            Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, MinGap, MaxGap, IsAutoFollow, IsAutoQueue, "", "", "", 0, TaskType.FollowUser);
            await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-saved"), Globals.Lang.Term("followUser.alert-savedMessage"), "success");
        }

        private async Task SearchUsersToFollow()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account is null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-error"), Globals.Lang.Term("followUser.alert-pleaseSelectAccount"), "error");
                return;
            }

            if (board is null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-error"), Globals.Lang.Term("followUser.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }

            // A search needs at least one keyword, board URL or profile URL. With all three lists
            // empty there is nothing to fetch.
            if (Keywords.Count <= 0 && ProfileURLs.Count <= 0 && BoardsURLs.Count <= 0)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-cannotSave"), Globals.Lang.Term("followUser.alert-addKeywordOrBoardUrl"), "warning");
                return;
            }
            // The feature check runs before the overlay appears. A refusal opens the upgrade popup
            // and skips the fetch entirely.
            bool isAllowed1 = await Globals.IsFeatureAllowed("SaveFollowUser", 1, AppState, Db);
            if (!isAllowed1)
            {
                AppState.ToggleUpgradePopup(true, TorsaVel.Classes.Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            try
            {
                // The token comes from the loading service's CancellationTokenSource, so
                // cancelling from the overlay can end the fetch. An OperationCanceledException is
                // reported as cancelled. The finally block hides the overlay on success, on
                // cancellation and when any other exception propagates.
                LoadService.ShowWait(Globals.Lang.Term("followUser.alert-fatchingUser"), Globals.Lang.Term("main.alert-fatchingdata"), true);
                await GetFollowUsersFromWeb(account, board.Id, IsAutoQueue, LoadService.CancellationTokenSource.Token);
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-searchCoplete"), Globals.Lang.Term("followUser.alert-userLoaded"), "success");
            }
            catch (OperationCanceledException)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-cancelled"), Globals.Lang.Term("followUser.alert-cancelledMessage"), "info");
            }
            finally
            {
                LoadService.HideWait();
            }
        }

        /// <summary>
        /// Sources are handled in order: keywords, then board URLs, then profile URLs. Each batch
        /// of users is saved right after its own fetch, so batches already saved stay stored if a
        /// later fetch throws or is cancelled.
        /// </summary>
        private async Task GetFollowUsersFromWeb(VelvotiaModels.AccountManager.Account account, int boardId, bool isAutoQueue, CancellationToken token)
        {
            foreach (string keyword in Keywords)
            {
                var users = await Pinterest.GetUsersUsingKeywordAsync(account, keyword, token);

                foreach (VelvotiaModels.FollowUserManager.FollowUser user in users)
                {
                    // Each fetched user is stamped with the owning account, board, auto-queue
                    // choice and task type before saving, which ties the stored rows to this
                    // page's scope.
                    user.AccountId = account.Id;
                    user.BoardId = boardId;
                    user.IsAutoQueue = isAutoQueue;
                    user.Type = TaskType.FollowUser;
                    // The three timestamps come from separate DateTime.Now calls, so they can
                    // differ by a few ticks.
                    user.QueuedOn = DateTime.Now;
                    user.CollectedOn = DateTime.Now;
                    user.PostedOn = DateTime.Now;
                }
                Db.FollowUserMgr.SaveFollowUsers(users);
            }

            foreach (string boardUrl in BoardsURLs)
            {
                // Each board URL is reduced to its path before the lookup call.
                string boardPath = Globals.GetPathFromUrl(boardUrl);
                await Pinterest.GetBoardIdFromBoardUrlAsync(account, boardPath);
            }

            foreach (string url in ProfileURLs)
            {
                // The username is pulled out of the profile URL, and the users returned for that
                // username are stamped and saved the same way as keyword results.
                var extractedUsername = Globals.GetUserNameFromUrl(url);
                var users = await Pinterest.GetFollowingUsersForUrlAsync(account, extractedUsername);
                foreach (VelvotiaModels.FollowUserManager.FollowUser user in users)
                {
                    user.AccountId = account.Id;
                    user.BoardId = boardId;
                    user.IsAutoQueue = isAutoQueue;
                    user.Type = TaskType.FollowUser;
                    user.QueuedOn = DateTime.Now;
                    user.CollectedOn = DateTime.Now;
                    user.PostedOn = DateTime.Now;
                }

                Db.FollowUserMgr.SaveFollowUsers(users);
            }
        }

        /// <summary>
        /// The URL is removed from memory first. If the account or board is missing, it is added
        /// back and an alert is shown; because Add appends, the URL can end up in a different
        /// position. If the URL was not in the list, nothing happens and the database is not
        /// touched.
        /// </summary>
        private async void RemoveBoardUrl(string urlToDelete)
        {
            if (BoardsURLs.Remove(urlToDelete))
            {
                var account = AccService.SelectedAccount;
                var board = AccService.CurrentBoard;

                if (account is null || board is null)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-error"), Globals.Lang.Term("followUser.alert-failedToRemoveBoard"), "error");
                    BoardsURLs.Add(urlToDelete);
                    return;
                }
                Db.RepinUrlMgr.DeleteSingleBoardUrl(urlToDelete, board.Id, account.Id, TaskType.FollowUser);
            }
        }

        private async void RemoveKeyword(string keyword)
        {
            // Same pattern as board removal. A failed account or board check restores the keyword
            // at the end of the list.
            if (Keywords.Remove(keyword))
            {
                var account = AccService.SelectedAccount;
                var board = AccService.CurrentBoard;

                if (account is null || board is null)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-error"), Globals.Lang.Term("followUser.alert-failedToRemoveKeyword"), "error");
                    Keywords.Add(keyword);
                    return;
                }
                Db.FollowKeywordMgr.DeleteSingleKeyword(board.Id, account.Id, TaskType.FollowUser, keyword);
            }
        }

        /// <summary>
        /// Only the account is checked here, because profile URLs are stored and deleted with board
        /// id 0.
        /// </summary>
        private async void RemoveProfileUrl(string profileUrl)
        {
            if (ProfileURLs.Remove(profileUrl))
            {
                var account = AccService.SelectedAccount;
                var board = AccService.CurrentBoard;

                if (account is null)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-error"), Globals.Lang.Term("followUser.alert-failedRemoveProfile"), "error");
                    ProfileURLs.Add(profileUrl);
                    return;
                }
                Db.RepinUrlMgr.DeleteSingleBoardUrl(profileUrl, 0, account.Id, TaskType.FollowUser);
            }
        }

        /// <summary>
        /// The database rows are cleared first. The in-memory list is emptied, and success shown,
        /// only when at least one row was removed. If the count is zero, the list is left as it is
        /// and no alert appears.
        /// </summary>
        private async void ClearKeywordsForCurrentBoard()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-error"), Globals.Lang.Term("followUser.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }
            else
            {
                var removedCount = Db.FollowKeywordMgr.ClearAllKeywords(board.Id, account.Id, TaskType.FollowUser);
                if (removedCount > 0)
                {
                    Keywords.Clear();
                    await InvokeService.ShowAlert("Success", Globals.Lang.Term("followUser.alert-clearedKeywords"), "success");
                }
            }
        }

        /// <summary>
        /// Same flow as clearing keywords, applied to the board URLs of the current board and
        /// account.
        /// </summary>
        private async void ClearBoardUrlsForCurrentBoard()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-error"), Globals.Lang.Term("followUser.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }
            else
            {
                var removedCount = Db.RepinUrlMgr.ClearAllBoardUrls(board.Id, account.Id, TaskType.FollowUser);
                if (removedCount > 0)
                {
                    BoardsURLs.Clear();
                    await InvokeService.ShowAlert("Success", Globals.Lang.Term("followUser.alert-clearedBoardUrl"), "success");
                }
            }
        }

        /// <summary>
        /// Profile URLs are cleared by account and task type only, which matches how they are
        /// stored.
        /// </summary>
        private async void ClearProfileUrlsForCurrentBoard()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-error"), Globals.Lang.Term("followUser.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }
            else
            {
                var removedCount = Db.RepinUrlMgr.ClearAllProfileUrls(account.Id, TaskType.FollowUser);
                if (removedCount > 0)
                {
                    ProfileURLs.Clear();
                    await InvokeService.ShowAlert("Success", Globals.Lang.Term("followUser.alert-clearedProfile"), "success");
                }
            }
        }

        /// <summary>
        /// Each entry pairs display text with a value in minutes. The final entry, -1, marks
        /// "Other", which the change handler turns into a custom input. The minimum list starts at
        /// 20, while the maximum list starts at 30.
        /// </summary>
        private List<(string Text, int Value)> GetMinGapOptions() => new()
        {
            ("20 minutes", 20),
            ("30 minutes", 30),
            ("45 minutes", 45),
            ("1 Hour (60 min)", 60),
            ("1.5 Hour (90 min)", 90),
            ("2 Hours (120 min)", 120),
            ("2.5 Hours (150 min)", 150),
            ("3 Hours (180 min)", 180),
            ("3.5 Hours (210 min)", 210),
            ("4 Hours (240 min)", 240),
            ("5 Hours (300 min)", 300),
            ("10 Hours (600 min)", 600),
            ("15 Hours (900 min)", 900),
            ("1 Day (1440 min)", 1440),
            ("2 Days (2880 min)", 2880),
            ("3 Days (4320 min)", 4320),
            ("4 Days (5760 min)", 5760),
            ("5 Days (7200 min)", 7200),
            ("6 Days (8640 min)", 8640),
            ("7 Days (10080 min)", 10080),
            ("Other", -1)
        };

        /// <summary>
        /// Example: selecting "90" sets MinGap to 90 and hides the custom input. Selecting -1 shows
        /// the custom input and keeps the current MinGap. A value that does not parse as an integer
        /// is ignored.
        /// </summary>
        private void OnGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int value))
            {
                showCustomInput = value == -1;
                if (!showCustomInput) MinGap = value;
            }
        }

        /// <summary>
        /// This list matches the minimum list except that it has no 20-minute entry, so 30 is the
        /// smallest preset maximum.
        /// </summary>
        private List<(string Text, int Value)> GetMaxGapOptions() => new()
        {
            ("30 minutes", 30),
            ("45 minutes", 45),
            ("1 Hour (60 min)", 60),
            ("1.5 Hour (90 min)", 90),
            ("2 Hours (120 min)", 120),
            ("2.5 Hours (150 min)", 150),
            ("3 Hours (180 min)", 180),
            ("3.5 Hours (210 min)", 210),
            ("4 Hours (240 min)", 240),
            ("5 Hours (300 min)", 300),
            ("10 Hours (600 min)", 600),
            ("15 Hours (900 min)", 900),
            ("1 Day (1440 min)", 1440),
            ("2 Days (2880 min)", 2880),
            ("3 Days (4320 min)", 4320),
            ("4 Days (5760 min)", 5760),
            ("5 Days (7200 min)", 7200),
            ("6 Days (8640 min)", 8640),
            ("7 Days (10080 min)", 10080),
            ("Other", -1)
        };

        /// <summary>
        /// Mirrors OnGapChanged for the maximum gap: -1 shows the custom input, and any other
        /// integer is stored in MaxGap.
        /// </summary>
        private void OnMaxGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int value))
            {
                showCustomMaxInput = value == -1;
                if (!showCustomMaxInput) MaxGap = value;
            }
        }


        /// <summary>
        /// Hides any open tooltips when the component is disposed, so none stay visible after the
        /// page goes away.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Makes the same hide call available while the page stays mounted.
        /// </summary>
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }
    }
}
