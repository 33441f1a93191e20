/*
 * Shows the selected account's collected search-user results as a paged list of cards with follow,
 * queue, fetch-info and delete actions, plus a delete confirmation modal. LoadFollowUsers is the
 * shared refresh path. It reloads FollowUsers from the database for the selected account, keeps
 * CurrentPage in range, re-slices PagedFollowUsers through UpdatePagedData, notifies navigation
 * and re-renders. Most actions set flags on a FollowUser, persist it through Db.FollowUserMgr and
 * then reload, so what is drawn comes from stored rows rather than the edited object. Service
 * events subscribed in OnInitialized are removed in Dispose, and BuildRenderTree builds the markup
 * by hand from PagedFollowUsers and the paging fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.AppFeatureManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.FollowedUserManager;
using static VelvotiaModels.FollowUserManager;
using static VelvotiaModels.UnfollowUserManager;

namespace TorsaVel.Views.Pages.FollowUser
{
    using UnfollowUser = VelvotiaModels.UnfollowUserManager.UnfollowUser;

    public class FlwUserSearchResults : ComponentBase, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Blazor assigns these after construction, so they can be used from OnInitialized onward
        /// but not in the constructor or in field initializers.
        /// </summary>
        [Inject] Updater Updater { get; set; }
        [Inject] HttpClient HttpClient { get; set; }
        [Inject] VelvotiaAIApi VelvotiaAIApi { get; set; }
        [Inject] Pinterest Pinterest { get; set; }
        [Inject] LoginMgr LoginMgr { get; set; }
        [Inject] AppState AppState { get; set; }
        [Inject] LoadingService LoadService { get; set; }
        [Inject] TaskRunnerService TaskRunnerService { get; set; }
        [Inject] IFileSaver FileSaver { get; set; }
        [Inject] NavigationService NavService { get; set; }
        [Inject] AccountService AccService { get; set; }
        [Inject] NavigationManager Navigator { get; set; }
        [Inject] InvokeService InvokeService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }
        [Inject] DBManager Db { get; set; }

        /// <summary>
        /// FollowUsers is the full list from the last LoadFollowUsers call. PagedFollowUsers is the
        /// slice of it for CurrentPage and is what the cards and the "Showing" label are drawn
        /// from.
        /// </summary>
        public List<VelvotiaModels.FollowUserManager.FollowUser> FollowUsers { get; set; } = new List<VelvotiaModels.FollowUserManager.FollowUser>();
        public List<VelvotiaModels.FollowUserManager.FollowUser> PagedFollowUsers { get; set; } = new List<VelvotiaModels.FollowUserManager.FollowUser>();

        /// <summary>
        /// Holds the user whose delete button was clicked until the modal is confirmed.
        /// ConfirmDeleteFollowUser sets it back to null, and a confirm with null does nothing.
        /// </summary>
        private VelvotiaModels.FollowUserManager.FollowUser _selectedFollowUser = new VelvotiaModels.FollowUserManager.FollowUser();

        // Pagination variables
        private int CurrentPage = 1;
        /// <summary>
        /// CurrentPage is 1-based. UpdatePagedData and the paging controls assume it lies between 1
        /// and TotalPages whenever there are rows.
        /// </summary>
        private int _pageSize = 50; // default

        private VelvotiaModels.FollowUserManager.FollowUser _FollowUserToDelete;
        /// <summary>
        /// Filled in by AddElementReferenceCapture in BuildRenderTree, so it stays null until the
        /// modal div has rendered at least once.
        /// </summary>
        public ElementReference? _deleteFollowUserModalRef;

        /// <summary>
        /// Changing the page size sends the view back to page 1, because the old page number may
        /// not exist under the new size. It then re-slices the page right away.
        /// </summary>
        private int PageSize
        {
            get => _pageSize;
            set
            {
                _pageSize = value;
                CurrentPage = 1;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Rounds up so a partial last page still counts, for example 120 users at 50 per page
        /// gives ceil(2.4) = 3. With no users it is 0.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)FollowUsers.Count / PageSize);

        /// <summary>
        /// Each of these three service events leads to a reload of the list. Dispose must remove
        /// the same handlers so the services stop calling this component after it is gone.
        /// </summary>
        protected override void OnInitialized()
        {
            AccService.OnClickMove += AccService_OnClickMove;
            NavService.OnClearRecords += NavService_OnUpdatePage;
            AccService.OnRefreshRecords += HandlePageRefresh;
            LoadFollowUsers();
        }

        /// <summary>
        /// Tooltips are set up only once, after the first render, through the JavaScript function
        /// initializeTooltips, because the DOM elements do not exist before that.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        private void HandlePageRefresh()
        {
            LoadFollowUsers();
        }

        private void NavService_OnUpdatePage()
        {
            LoadFollowUsers();
        }

        /// <summary>
        /// The move event is shared across pages, so this acts only when this component is the page
        /// selected in NavService. It queues the visible page and then reloads.
        /// </summary>
        private void AccService_OnClickMove()
        {
            if (NavService.SelectedPage == typeof(FlwUserSearchResults))
            {
                MoveCurrPageToQueue();
                LoadFollowUsers();
            }
        }

        /// <summary>
        /// Queues only the rows on the current page, at most PageSize of them, not the whole
        /// FollowUsers list. Each row is written with its own UpdateFollowUser call.
        /// </summary>
        private void MoveCurrPageToQueue()
        {
            foreach (var user in PagedFollowUsers)
            {
                user.IsQueued = true;
                Db.FollowUserMgr.UpdateFollowUser(user);
            }
        }

        /// <summary>
        /// Loads only rows for the selected account and the Search_Users task type. It also
        /// publishes the total to Globals.TotalCounts for other parts of the UI.
        /// </summary>
        private void LoadFollowUsers()
        {
            FollowUsers = Db.FollowUserMgr.GetFollowUsers(AccService.SelectedAccount.Id, TaskType.Search_Users);
            Globals.TotalCounts = FollowUsers.Count;
            // Clamps the page after the list shrinks. For example, 101 users shown on page 3
            // become 100 users after a delete, so TotalPages drops to 2 and CurrentPage moves to
            // 2. With zero users the page is left as is, since TotalPages is 0.
            if (CurrentPage > TotalPages && TotalPages > 0)
                CurrentPage = TotalPages;
            UpdatePagedData();
            // Reloads can happen from service events outside Blazor's own event handling, so
            // StateHasChanged is called here rather than relying on an automatic re-render.
            NavService.NotifyPageChange();
            StateHasChanged();
        }

        /// <summary>
        /// Blank names are ignored. Otherwise the user's Pinterest profile address is built from
        /// the username, and UseShellExecute hands it to the operating system's default handler,
        /// normally the browser.
        /// </summary>
        public void OpenPinterestUser(string username)
        {
            if (string.IsNullOrWhiteSpace(username)) return;
            string profileUrl = $"https://www.pinterest.com/{username}/";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = profileUrl, UseShellExecute = true });
        }

        /// <summary>
        /// Follows one user on Pinterest and records the outcome in several stores. It checks the
        /// feature allowance first, and when that is refused it shows the upgrade popup and returns
        /// before any flag or database change.
        /// </summary>
        private async Task FollowNow(VelvotiaModels.FollowUserManager.FollowUser user)
        {
            if (!await Globals.IsFeatureAllowed(nameof(AppFeature.followUser), 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true,Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            // These flags are set before the remote call. On success the row is persisted with
            // IsPosted true and the current PostedOn time.
            user.IsPosted = true;
            user.PostedOn = DateTime.Now;
            LoadService.ShowWait(Globals.Lang.Term("followUser.alert-followingUser"), Globals.Lang.Term("followUser.alert-pleaseWait"));
            // FollowUserAsync returns a success flag and a message. The message is stored as the
            // report text in both branches and shown to the user on failure.
            var (isSuccess, message) = await Pinterest.FollowUserAsync(AccService.SelectedAccount, user);

            if (isSuccess)
            {
                Db.FollowUserMgr.UpdateFollowUser(user);
                // On success a followed-user record is written for the selected account. All three
                // timestamps are set to the same current time.
                var followedUser = new FollowedUser
                {
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    FullName = user.FullName,
                    Username = user.UserName,
                    AccountId = AccService.SelectedAccount.Id,
                    Gender = user.Gender,
                    BoardId = user.BoardId,
                    LastUpdated = DateTime.Now,
                    NextUpdatedOn = DateTime.Now,
                    FollowedDate = DateTime.Now,
                    UserId = user.UserId,
                };

                Db.FollowedUserMgr.SaveFollowedUserDetails(followedUser);
                // These resets happen after UpdateFollowUser has already run and are not passed
                // back through FollowUserMgr in this method. What they do here is make the
                // UnfollowUser copy below carry IsPosted false and IsHide false.
                user.IsPosted = false;
                user.IsHide = false;

                // The unfollow record copies the follow row field by field and keeps the same Id.
                // BoardCount is an int here, but BoardsCount takes a string.
                var unfollowUser = new UnfollowUser
                {
                    Id = user.Id,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    BoardId = user.BoardId,
                    AccountId = AccService.SelectedAccount.Id,
                    ImageSmallUrl = user.ImageSmallUrl,
                    IsPosted = user.IsPosted,
                    PostedOn = user.PostedOn,
                    IsError = user.IsError,
                    ErrorName = user.ErrorName,
                    IsHide = user.IsHide,
                    CollectedOn = user.CollectedOn,
                    UserId = user.UserId,
                    UserName = user.UserName,
                    Url = user.Url,
                    PinsCount = user.PinsCount,
                    FollowersCount = user.FollowersCount,
                    BoardsCount = user.BoardCount.ToString(),
                    Type = user.Type
                };
                Db.UnfollowUserMgr.SaveUnFollowUsers(unfollowUser, AccService.SelectedAccount.Id);

                // Reads AccService.CurrentBoard for its id and name, so a current board must be
                // set when a follow succeeds. The boolean passed is false here and true in the
                // failure branch.
                Db.ReportMgr.SaveReport(message, AccService.SelectedAccount.Id, AccService.CurrentBoard.Id,
                    AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName, AccService.CurrentBoard.BoardName, TaskType.Search_Users, false, user.Id);
                // Reloading before the alert lets the list show the stored state while the alert
                // is displayed.
                LoadFollowUsers();

                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-success"), Globals.Lang.Term("followUser.alert-userFollowed"), "success");
            }
            else
            {
                // On failure the row keeps the error text in ErrorName and drops IsPosted again,
                // and it stays in the list for another try. No reload happens here.
                user.IsError = true;
                user.ErrorName = message;
                user.IsPosted = false;
                Db.FollowUserMgr.UpdateFollowUser(user);

                Db.ReportMgr.SaveReport(message, AccService.SelectedAccount.Id, AccService.CurrentBoard.Id,
                    AccService.SelectedAccount.FirstName + AccService.SelectedAccount.LastName, AccService.CurrentBoard.BoardName, TaskType.Search_Users, true, user.Id);
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-SomethingWentWrong"), message ?? "", "error");
            }

            // Runs after either branch's awaited alert, so the wait overlay stays up until the
            // alert call returns.
            LoadService.HideWait();
        }
        /// <summary>
        /// Only sets IsQueued and persists it. The reload that follows decides, from stored data,
        /// whether the row still appears in this list.
        /// </summary>
        private async Task AddToQueue(VelvotiaModels.FollowUserManager.FollowUser user)
        {
            user.IsQueued = true;
            Db.FollowUserMgr.UpdateFollowUser(user);
            LoadFollowUsers();
            await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-moved"), Globals.Lang.Term("followUser.alert-movedToQueue"), "Success");
        }

        /// <summary>
        /// Soft delete: the row is only flagged IsHide, and the return value is whatever count
        /// UpdateFollowUser reports. ConfirmDeleteFollowUser treats a count above 0 as success.
        /// </summary>
        private int Delete(VelvotiaModels.FollowUserManager.FollowUser user)
        {
            user.IsHide = true;
            return Db.FollowUserMgr.UpdateFollowUser(user);
        }

        /// <summary>
        /// Refreshes only the pins, followers and board counts from Pinterest by username. Other
        /// fields are left unchanged. The cards show "Not Fetched" while pins or boards are 0.
        /// </summary>
        private async Task FetchInfo(VelvotiaModels.FollowUserManager.FollowUser user)
        {
            LoadService.ShowWait(Globals.Lang.Term("followUser.alert-fatchingUserFromWeb"), Globals.Lang.Term("followUser.alert-pleaseWait"));
            var (status, fetchedUser) = await Pinterest.GetUserInfosAsync(AccService.SelectedAccount, user.UserName);

            if (status)
            {
                user.PinsCount = fetchedUser.PinsCount;
                user.FollowersCount = fetchedUser.FollowersCount;
                user.BoardCount = fetchedUser.BoardCount;
                Db.FollowUserMgr.UpdateFollowUser(user);
                LoadFollowUsers();
            }
            else
            {
                // On failure the second tuple value is shown as the alert text through string
                // interpolation, whatever type it has.
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-SomethingWentWrong"), $"{fetchedUser}", "error");
            }

            LoadService.HideWait();
        }

        /// <summary>
        /// Focus is moved onto the modal after a short delay so the modal is shown first. The
        /// focused div then receives key presses, which HandleDeleteModalKeyDown turns into confirm
        /// or cancel.
        /// </summary>
        public async Task ShowDeleteFollowUserModal(VelvotiaModels.FollowUserManager.FollowUser user)
        {
            _selectedFollowUser = user;
            await InvokeService.ShowModal("deleteFollowUserModal");
            await Task.Delay(50);
            if (_deleteFollowUserModalRef != null)
                await _deleteFollowUserModalRef.Value.FocusAsync();
        }

        /// <summary>
        /// The modal is hidden before the null check, so a confirm with no selection still closes
        /// it. The list reloads only when the update reports at least one changed row.
        /// </summary>
        private async Task ConfirmDeleteFollowUser()
        {
            await InvokeService.HideModal("deleteFollowUserModal");

            if (_selectedFollowUser == null) return;
            if (Delete(_selectedFollowUser) > 0)
            {
                LoadFollowUsers();
                await InvokeService.ShowAlert(Globals.Lang.Term("followUser.alert-deleted"),
                Globals.Lang.Term("followUser.alert-userDeleted"), "success");
            }
            else
            {
                await InvokeService.ShowAlert(
                Globals.Lang.Term("followUser.alert-error"),
                Globals.Lang.Term("followUser.alert-failedToDeleteUser"),
                "error");
            }

            _selectedFollowUser = null;
        }

        /// <summary>
        /// Hides the modal and clears _FollowUserToDelete. _selectedFollowUser is left as it is
        /// until the next delete click replaces it.
        /// </summary>
        private async Task CancelDeleteFollowUser()
        {
            await InvokeService.HideModal("deleteFollowUserModal");
            _FollowUserToDelete = null;
        }

        /// <summary>
        /// Enter confirms and Escape cancels. Any other key is ignored. This works only while the
        /// modal div has focus, which it gets through tabindex -1.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
                await ConfirmDeleteFollowUser();
            else if (e.Key == "Escape")
                await CancelDeleteFollowUser();
        }

        /// <summary>
        /// Skips the earlier pages and takes one page. For example, page 3 at size 50 skips 100
        /// rows, so with 120 users it yields the 20 rows numbered 101 to 120.
        /// </summary>
        private void UpdatePagedData()
        {
            PagedFollowUsers = FollowUsers.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();
        }

        /// <summary>
        /// Each move is guarded, so clicks on the styled-disabled Previous or Next buttons, or on
        /// out-of-range numbers, leave the page unchanged.
        /// </summary>
        private void PreviousPage() { if (CurrentPage > 1) { CurrentPage--; UpdatePagedData(); } }
        private void NextPage() { if (CurrentPage < TotalPages) { CurrentPage++; UpdatePagedData(); } }
        private void GoToPage(int page) { if (page >= 1 && page <= TotalPages) { CurrentPage = page; UpdatePagedData(); } }

        /// <summary>
        /// Removes the same three handlers added in OnInitialized, so the long-lived services no
        /// longer hold or call this component.
        /// </summary>
        public void Dispose()
        {
            AccService.OnClickMove -= AccService_OnClickMove;
            NavService.OnClearRecords -= NavService_OnUpdatePage;
            AccService.OnRefreshRecords -= HandlePageRefresh;
        }
        /// <summary>
        /// Async disposal also closes any open tooltips through JavaScript, so none stay on screen
        /// after the page is removed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Sequence numbers are fixed per source position and let Blazor's diff match frames
        /// between renders. Values inside loops repeat on each pass by design, and any new element
        /// needs its own new constant.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "middle-sec middle-sec-main scrollable");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row justify-content-between");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md-12");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "scroll-sec");

            if (PagedFollowUsers != null && PagedFollowUsers.Any())
            {
                foreach (var user in PagedFollowUsers)
                {
                    // A count of 0 is treated as not yet fetched, so a user who really has zero
                    // pins or boards also shows "Not Fetched".
                    string pins = user.PinsCount != 0 ? user.PinsCount.ToString() : "Not Fetched";
                    string boards = user.BoardCount != 0 ? user.BoardCount.ToString() : "Not Fetched";

                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");

                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "src", user.ImageMediumUrl);
                    builder.AddAttribute(14, "class", "search-img mx-auto");
                    builder.AddAttribute(15, "alt", "image");
                    // Each foreach pass captures its own user, so every card's handlers act on
                    // that card's user.
                    builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPinterestUser(user.UserName)));
                    builder.CloseElement();
                    builder.AddMarkupContent(17, "\r\n                            ");

                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "search-result-sec w-100");
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "search-result-con");

                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "mb-1 search-con");
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "search-con");
                    builder.OpenElement(26, "b");
                    builder.AddContent(27, user.UserName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(28, "\r\n                                    ");

                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "mb-2 search-con");
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "search-title");
                    builder.AddContent(33, Globals.Lang.Term("followUser.pins"));
                    builder.CloseElement();
                    builder.AddMarkupContent(34, "\r\n                                        ");
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "search-con");
                    builder.AddContent(37, pins);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(38, "\r\n                                    ");

                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "mb-2 search-con");
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "search-title");
                    builder.AddContent(43, Globals.Lang.Term("followUser.followers"));
                    builder.CloseElement();
                    builder.AddMarkupContent(44, "\r\n                                        ");
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "search-con");
                    builder.AddContent(47, user.FollowersCount);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(48, "\r\n                                    ");

                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "mb-2 search-con");
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "search-title");
                    builder.AddContent(53, Globals.Lang.Term("followUser.boards"));
                    builder.CloseElement();
                    builder.AddMarkupContent(54, "\r\n                                        ");
                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "class", "search-con");
                    builder.AddContent(57, boards);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(58, "\r\n                                    ");

                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "mb-2 search-con");
                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "search-title");
                    builder.AddContent(63, Globals.Lang.Term("followUser.collectedOn"));
                    builder.CloseElement();
                    builder.AddMarkupContent(64, "\r\n                                        ");
                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "search-con");
                    builder.AddContent(67, user.CollectedOn.ToString("MMM dd yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.AddMarkupContent(68, "\r\n                                ");

                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "d-flex gap-2 mt-3 align-items-center flex-wrap");

                    builder.OpenElement(71, "button");
                    builder.AddAttribute(72, "class", "btn btn-theme-3 btn-width-200");
                    builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Both tasks are started and discarded, so the click callback ends at
                        // once. The list refresh comes from LoadFollowUsers inside the action, not
                        // from the callback finishing.
                        _ = HideTooltips();
                        _ = FollowNow(user);
                    }));
                    builder.AddAttribute(74, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(75, "data-bs-placement", "right");
                    builder.AddAttribute(76, "data-bs-title", Globals.Lang.Term("button.followNow"));
                    builder.AddMarkupContent(77, "<img src=\"images/pinicon.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(78, Globals.Lang.Term("button.followNow"));
                    builder.CloseElement();
                    builder.AddMarkupContent(79, "\r\n                                    ");

                    builder.OpenElement(80, "button");
                    builder.AddAttribute(81, "class", "btn btn-theme-3 btn-width-200");
                    builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        _ = AddToQueue(user);
                    }));
                    builder.AddAttribute(83, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(84, "data-bs-placement", "right");
                    builder.AddAttribute(85, "data-bs-title", Globals.Lang.Term("button.addToQueue"));
                    builder.AddMarkupContent(86, "<img src=\"images/addicon.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(87, Globals.Lang.Term("button.addToQueue"));
                    builder.CloseElement();
                    builder.AddMarkupContent(88, "\r\n                                    ");

                    builder.OpenElement(89, "button");
                    builder.AddAttribute(90, "class", "btn btn-theme-3 btn-width-200");
                    builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        _ = FetchInfo(user);
                    }));
                    builder.AddAttribute(92, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(93, "data-bs-placement", "right");
                    builder.AddAttribute(94, "data-bs-title", Globals.Lang.Term("button.fetchInfo"));
                    builder.AddMarkupContent(95, "<img src=\"images/addicon.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(96, Globals.Lang.Term("button.fetchInfo"));
                    builder.CloseElement();
                    builder.AddMarkupContent(97, "\r\n                                    ");

                    builder.OpenElement(98, "button");
                    builder.AddAttribute(99, "class", "btn btn-theme-2 btn-width-200");
                    builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        // Opens the confirmation modal only. The row is marked hidden later, when
                        // ConfirmDeleteFollowUser runs.
                        _ = ShowDeleteFollowUserModal(user);
                    }));
                    builder.AddAttribute(101, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(102, "data-bs-placement", "right");
                    builder.AddAttribute(103, "data-bs-title", Globals.Lang.Term("button.delete"));
                    builder.AddMarkupContent(104, "<img src=\"images/bin.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(105, Globals.Lang.Term("button.delete"));
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "container");
                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "class", "row justify-content-between");
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "col-md-12 text-center my-5");
                builder.AddMarkupContent(112, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\">\r\n                                ");
                builder.OpenElement(113, "p");
                builder.AddAttribute(114, "class", "text-muted");
                builder.AddAttribute(115, "style", "font-size: 24px;");
                builder.AddContent(116, Globals.Lang.Term("followUser.noResult"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The summary and paging controls appear only when the current page has rows, the same
            // condition that chose cards over the empty-state image.
            if (PagedFollowUsers != null && PagedFollowUsers.Any())
            {
                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");
                builder.OpenElement(119, "div");
                builder.OpenElement(120, "label");
                builder.AddAttribute(121, "class", "showing-tb-no fw-500");
                builder.AddContent(122, "Showing ");
                // For page 3 of 120 users at size 50 this shows "Showing 101 to 120 of 120".
                // Math.Min stops the upper bound at the real count on the last page.
                builder.AddContent(123, (CurrentPage - 1) * PageSize + 1);
                builder.AddContent(124, " to ");
                builder.AddContent(125, Math.Min(CurrentPage * PageSize, FollowUsers.Count));
                builder.AddContent(126, " of ");
                builder.AddContent(127, FollowUsers.Count);
                builder.AddContent(128, " entries");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(129, "\r\n\r\n                    ");

                builder.OpenElement(130, "div");
                builder.AddAttribute(131, "class", "paging-sec");

                builder.OpenElement(132, "button");
                // The "disabled" class only changes the look. The click still calls PreviousPage,
                // whose own guard stops it at page 1.
                builder.AddAttribute(133, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
                builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                builder.AddContent(135, Globals.Lang.Term("button.previous"));
                builder.CloseElement();

                // With three pages or fewer, every page gets a button and no ellipsis is drawn.
                if (TotalPages <= 3)
                {
                    for (int i = 1; i <= TotalPages; i++)
                    {
                        // The loop variable is copied so each button's lambda keeps its own page.
                        // Without the copy, every lambda would share i and see its final value.
                        int page = i;
                        builder.OpenElement(136, "button");
                        builder.AddAttribute(137, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(139, page);
                        builder.CloseElement();
                    }
                }
                else
                {
                    // With more than three pages, the first and last pages always get buttons,
                    // plus a window of up to three pages around CurrentPage, with ellipses for any
                    // gaps.
                    builder.OpenElement(140, "button");
                    builder.AddAttribute(141, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(1)));
                    builder.AddMarkupContent(143, "\r\n                                1\r\n                            ");
                    builder.CloseElement();

                    if (CurrentPage > 2)
                    {
                        builder.AddMarkupContent(144, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    // The window stays between 2 and TotalPages - 1 so it never repeats the first
                    // or last button. With 10 pages: page 5 shows 1 … 4 5 6 … 10, page 1 shows 1 2
                    // … 10, and page 10 shows 1 … 9 10.
                    for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                    {
                        int page = i;
                        builder.OpenElement(145, "button");
                        builder.AddAttribute(146, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(148, page);
                        builder.CloseElement();
                    }

                    // A right ellipsis appears unless the window already reaches the page just
                    // before the last one.
                    if (CurrentPage < TotalPages - 1)
                    {
                        builder.AddMarkupContent(149, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    builder.OpenElement(150, "button");
                    builder.AddAttribute(151, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                    builder.AddContent(153, TotalPages);
                    builder.CloseElement();
                }

                builder.OpenElement(154, "button");
                // As with Previous, "disabled" is only a style, and NextPage's guard stops
                // movement past TotalPages.
                builder.AddAttribute(155, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
                builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                builder.AddContent(157, Globals.Lang.Term("button.next"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(158, "\r\n\r\n");

            // The id must match the name passed to InvokeService.ShowModal and HideModal. tabindex
            // -1 lets the div take focus for the keydown handler.
            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "id", "deleteFollowUserModal");
            builder.AddAttribute(161, "class", "modal fade");
            builder.AddAttribute(162, "tabindex", "-1");
            builder.AddAttribute(163, "role", "dialog");
            builder.AddAttribute(164, "aria-hidden", "true");
            builder.AddAttribute(165, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            builder.AddElementReferenceCapture(166, value => _deleteFollowUserModalRef = value);

            builder.OpenElement(167, "div");
            builder.AddAttribute(168, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "modal-content");

            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "modal-header py-1");
            builder.AddMarkupContent(173, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">\r\n                ");
            builder.OpenElement(174, "button");
            builder.AddAttribute(175, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(176, "type", "button");
            builder.AddAttribute(177, "data-bs-dismiss", "modal");
            builder.AddAttribute(178, "aria-label", "Close");
            // Besides the Bootstrap dismiss attribute, the close button also runs
            // CancelDeleteFollowUser, so the component clears its own state the same way as with
            // the No button and Escape.
            builder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowUser));
            builder.AddMarkupContent(180, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(181, "\r\n            ");

            builder.OpenElement(182, "div");
            builder.AddAttribute(183, "class", "modal-body");
            builder.OpenElement(184, "div");
            builder.AddAttribute(185, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(186, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">\r\n                    ");
            builder.OpenElement(187, "p");
            builder.AddAttribute(188, "class", "mb-0 modal-para");
            builder.AddContent(189, Globals.Lang.Term("followUser.doYouWantToDeleteThisUser"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(190, "\r\n            ");

            builder.OpenElement(191, "div");
            builder.AddAttribute(192, "class", "modal-footer text-end");
            builder.OpenElement(193, "button");
            builder.AddAttribute(194, "type", "button");
            builder.AddAttribute(195, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(196, "data-bs-dismiss", "modal");
            builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowUser));
            builder.AddContent(198, Globals.Lang.Term("button.no"));
            builder.CloseElement();
            builder.AddMarkupContent(199, "\r\n                ");
            builder.OpenElement(200, "button");
            builder.AddAttribute(201, "type", "button");
            builder.AddAttribute(202, "class", "btn btn-yes m-0");
            // Yes has no dismiss attribute. ConfirmDeleteFollowUser hides the modal itself before
            // marking the row hidden.
            builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteFollowUser));
            builder.AddContent(204, Globals.Lang.Term("button.yes"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
