/*
 * Shows the selected account's stored unfollow candidates as a client-side paged list and lets the
 * user unfollow them one at a time. The full list comes from the database into UnfollowUsers, and
 * UpdatePagedData copies the slice for CurrentPage and PageSize into PagedUnfollowUsers, which the
 * hand-built render tree draws. Reload handlers are subscribed to two service events in
 * OnInitialized and removed in DisposeAsync. An unfollow calls the Pinterest API, stores the
 * outcome on the record, writes a report entry and then reloads the list, so paging is recomputed
 * from fresh data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using CommunityToolkit.Maui.Storage;

using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;

using VelvotiaModels;
using static VelvotiaModels.UnfollowUserManager;

namespace TorsaVel.Views.Pages.UnfollowUser
{
    using UnfollowUser = VelvotiaModels.UnfollowUserManager.UnfollowUser;

    public class UnfUsers : ComponentBase, IAsyncDisposable
    {
        #region Injections
        #region Updater
        [Inject] private Updater Updater { get; set; }
        #endregion

        #region HttpClient
        [Inject] private HttpClient HttpClient { get; set; }
        #endregion

        #region VelvotiaAIApi
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; }
        #endregion

        #region Pinterest
        [Inject] private Pinterest Pinterest { get; set; }
        #endregion

        #region LoginMgr
        [Inject] private LoginMgr LoginMgr { get; set; }
        #endregion

        #region AppState
        [Inject] private AppState AppState { get; set; }
        #endregion

        #region LoadingService
        [Inject] private LoadingService LoadService { get; set; }
        #endregion

        #region TaskRunnerService
        [Inject] private TaskRunnerService TaskRunnerService { get; set; }
        #endregion

        #region IFileSaver
        [Inject] private IFileSaver FileSaver { get; set; }
        #endregion

        #region NavigationService
        [Inject] private NavigationService NavService { get; set; }
        #endregion

        #region AccountService
        [Inject] private AccountService AccService { get; set; }
        #endregion

        #region NavigationManager
        [Inject] private NavigationManager Navigator { get; set; }
        #endregion

        #region InvokeService
        [Inject] private InvokeService InvokeService { get; set; }
        #endregion

        #region JSRuntime
        [Inject] private IJSRuntime JSRuntime { get; set; }
        #endregion

        #region DbManager
        [Inject] private DBManager Db { get; set; }
        #endregion
        #endregion

        #region Props
        /// <summary>
        /// Full list for AccService.SelectedAccount. LoadUnfollowUsers replaces it as a whole
        /// rather than editing it, and it is the source for TotalPages and the "of N entries"
        /// count.
        /// </summary>
        public List<UnfollowUser> UnfollowUsers { get; set; } = new();
        /// <summary>
        /// Slice of UnfollowUsers for the current page; this is the only list the render tree
        /// iterates.
        /// </summary>
        public List<UnfollowUser> PagedUnfollowUsers { get; set; } = new();
        #endregion
        
        #region PaginationVars
        /// <summary>
        /// One-based page index; the paging methods keep it between 1 and TotalPages when they move
        /// it.
        /// </summary>
        private int CurrentPage = 1;
        private int _pageSize = 50; // default

        /// <summary>
        /// Assigning a value recomputes PagedUnfollowUsers at once, so the next render already
        /// shows the new slice.
        /// </summary>
        private int PageSize
        {
            get => _pageSize;
            set
            {
                _pageSize = value;
                CurrentPage = 1;     // reset to first page whenever page size changes
                UpdatePagedData();
            }
        }

        /// <summary>
        /// The double cast keeps the division from truncating: 101 users at 50 per page gives
        /// Ceiling(2.02) = 3 pages, where integer division would give 2. An empty list gives 0
        /// pages.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)UnfollowUsers.Count / PageSize);
        #endregion

        #region OnInitialized
        /// <summary>
        /// Each subscription here has a matching unsubscription in DisposeAsync; without it the
        /// services would go on calling handlers of a component that has been removed.
        /// </summary>
        protected override void OnInitialized()
        {
            NavService.OnClearRecords += NavService_OnUpdatePage;
            AccService.OnRefreshRecords += HandlePageRefresh;

            // The first load runs synchronously before the first render, so that render already
            // has data.
            LoadUnfollowUsers();
        }
        #endregion

        #region OnAfterRenderAsync

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Runs only after the first render because the tooltip script needs the buttons
                // carrying data-bs-toggle to exist in the DOM.
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        #endregion

        #region Refreshed Params
        /// <summary>
        /// Both handlers do the same reload. StateHasChanged is needed because these calls come
        /// from service events rather than a Blazor event callback, so no re-render would follow on
        /// its own.
        /// </summary>
        private void HandlePageRefresh()
        {
            LoadUnfollowUsers();
            StateHasChanged();
        }

        private void NavService_OnUpdatePage()
        {
            LoadUnfollowUsers();
            StateHasChanged();
        }
        #endregion

        #region Load Unfollow Users
        /// <summary>
        /// Loads the unfollow users of the selected account and updates the current page
        /// <br/>
        /// populated using DB Mgr
        /// </summary>
        private void LoadUnfollowUsers()
        {
            // Replaces the whole list, but CurrentPage is kept as it was unless it is now past the
            // last page.
            UnfollowUsers = Db.UnfollowUserMgr.GetUnfollowUsers(AccService.SelectedAccount.Id);
            // Globals.TotalCounts receives the full count, not the size of the current page.
            Globals.TotalCounts = UnfollowUsers.Count;
            // The page is clamped when the list shrinks. For example, being on page 2 at 50 per
            // page when only 40 records remain gives TotalPages 1, so CurrentPage becomes 1. With
            // an empty list TotalPages is 0, the page is left unchanged and the slice is simply
            // empty.
            if (CurrentPage > TotalPages && TotalPages > 0)
                CurrentPage = TotalPages;
            UpdatePagedData();
            // Called only after both lists reflect the new data.
            NavService.NotifyPageChange();
        }
        #endregion
        
        #region Open Pinterest User

        /// <summary>
        /// Opens the user's profile URL in the default browser; a null, empty or whitespace
        /// username does nothing.
        /// </summary>
        public void OpenPinterestUser(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                return;
            }

            // UseShellExecute = true makes the operating system open the URL with its registered
            // handler instead of trying to run it as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName = $"https://www.pinterest.com/{username}/",
                UseShellExecute = true
            });
        }

        #endregion


        #region UnfollowUser

        /// <summary>
        /// The feature check comes first. The record's flags are then set and the API is called,
        /// and either branch persists the record and writes a report. The finally block reloads and
        /// redraws even if the API call throws, and it also removes the wait overlay.
        /// </summary>
        private async Task UnfollowUser(UnfollowUser unfollowUser)
        {
            var allowed = await Globals.IsFeatureAllowed("UnfollowUser", 1, AppState, Db);

            // When the feature is not allowed, only the upgrade popup appears: no wait overlay is
            // shown and the record is not touched.
            if (!allowed)
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            LoadService.ShowWait(" unfollowing user", Globals.Lang.Term("pin.pleaseWait"), false);

            try
            {
                // The flags are set before the call so both branches save the same object. The
                // failure branch turns only IsPosted back to false, so PostedOn and IsHide stay
                // set there too.
                unfollowUser.PostedOn = DateTime.Now;
                unfollowUser.IsPosted = true;
                unfollowUser.IsHide = true;

                (bool Success, string Message) result = await Pinterest.UnFollowUserAsync(AccService.SelectedAccount, unfollowUser.UserId);

                if (result.Success)
                {
                    // The record is saved before the report so the report's final argument refers
                    // to an already updated row.
                    Db.UnfollowUserMgr.UpdateUnfollowUser(unfollowUser);

                    // Both branches pass the same arguments except the boolean, which is false
                    // here and true in the failure branch. CurrentBoard is dereferenced, so a
                    // board must be selected for this call to succeed.
                    Db.ReportMgr.SaveReport(result.Message, 
                        AccService.SelectedAccount.Id, 
                        AccService.CurrentBoard.Id, 
                        AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName, 
                        AccService.CurrentBoard.BoardName, 
                        DBGlobals.TaskType.UnFollowUser,
                        false, 
                        unfollowUser.Id);

                    await InvokeService.ShowAlert(Globals.Lang.Term("unfUser.alert-success"), Globals.Lang.Term("unfUser.alert-userUnfollowed"), "success");
                }
                else
                {
                    // The API message is stored on the record as its error name, alongside the
                    // error flag.
                    unfollowUser.IsError = true;
                    unfollowUser.ErrorName = result.Message;
                    unfollowUser.IsPosted = false;

                    Db.UnfollowUserMgr.UpdateUnfollowUser(unfollowUser);

                    Db.ReportMgr.SaveReport(result.Message, 
                        AccService.SelectedAccount.Id, 
                        AccService.CurrentBoard.Id,
                        AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName,
                        AccService.CurrentBoard.BoardName,
                        DBGlobals.TaskType.UnFollowUser, 
                        true, 
                        unfollowUser.Id);

                    // The alert text combines a fixed English prefix with the raw API message.
                    await InvokeService.ShowAlert(Globals.Lang.Term("unfUser.alert-error"), "User has not been unfollowed due to " + result.Message, "error");
                }
            }
            finally
            {
                // Reloading from the database picks up the flags just saved and clamps the page.
                // StateHasChanged is required because the click handler discards this task, so
                // Blazor's automatic re-render has already happened before this point.
                LoadUnfollowUsers();
                StateHasChanged();
                LoadService.HideWait();
            }
        }

        #endregion

        #region Paging Methods

        /// <summary>
        /// Skip and Take give the window for the page. For example, page 3 at 50 per page skips 100
        /// and takes records 101 to 150; a last page that is not full yields fewer, and a page past
        /// the end yields an empty list.
        /// </summary>
        private void UpdatePagedData()
        {
            PagedUnfollowUsers = UnfollowUsers
                .Skip((CurrentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();
        }

        /// <summary>
        /// Does nothing on page 1, so the index never drops below 1.
        /// </summary>
        private void PreviousPage()
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Does nothing on the last page. When TotalPages is 0 the condition is false, so the index
        /// stays put.
        /// </summary>
        private void NextPage()
        {
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Page numbers outside 1..TotalPages are ignored; with an empty list every request is
        /// ignored.
        /// </summary>
        private void GoToPage(int page)
        {
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                UpdatePagedData();
            }
        }

        #endregion

        #region DisposeAsync
        /// <summary>
        /// Unsubscribes first so no reload can run during teardown, then hides any open tooltip so
        /// it does not stay on screen after the page is gone.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            NavService.OnClearRecords -= NavService_OnUpdatePage;
            AccService.OnRefreshRecords -= HandlePageRefresh;
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
            return;
        }
        #endregion

        #region TooltipMethods
        /// <summary>
        /// Called without awaiting from the unfollow button, so the tooltip of the clicked button
        /// closes while the unfollow proceeds.
        /// </summary>
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }
        #endregion

        #region Render
        /// <summary>
        /// Sequence numbers are fixed per source position, as Blazor's diffing expects. Loop bodies
        /// reuse the same numbers on every iteration. hasUsers chooses between the card list and
        /// the empty-state block, and it also decides whether the pager is drawn.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var hasUsers = PagedUnfollowUsers != null && PagedUnfollowUsers.Any();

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

            if (hasUsers)
            {
                foreach (var user in PagedUnfollowUsers)
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");

                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "src", user.ImageSmallUrl);
                    builder.AddAttribute(14, "class", "search-img mx-auto");
                    builder.AddAttribute(15, "alt", "image");
                    // The lambda captures the foreach variable, which is fresh on each iteration,
                    // so each image opens its own user's profile.
                    builder.AddAttribute(16, "onclick", EventCallback.Factory.Create(this, () => OpenPinterestUser(user.UserName)));
                    builder.CloseElement();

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

                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "mb-2 search-con");
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "search-title");
                    builder.AddContent(33, Globals.Lang.Term("unfUser.pins"));
                    builder.CloseElement();
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "search-con");
                    builder.AddContent(37, user.PinsCount);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "mb-2 search-con");
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "search-title");
                    builder.AddContent(43, Globals.Lang.Term("unfUser.followers"));
                    builder.CloseElement();
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "search-con");
                    builder.AddContent(47, user.FollowersCount);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "mb-2 search-con");
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "search-title");
                    builder.AddContent(53, Globals.Lang.Term("unfUser.boards"));
                    builder.CloseElement();
                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "class", "search-con");
                    builder.AddContent(57, user.BoardsCount);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "mb-2 search-con");
                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "search-title");
                    builder.AddContent(63, Globals.Lang.Term("unfUser.collectedOn"));
                    builder.CloseElement();
                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "search-con");
                    // The format gives an abbreviated month name, a two-digit day and a four-digit
                    // year, using the current culture for the month name.
                    builder.AddContent(67, user.CollectedOn.ToString("MMM dd yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "d-flex gap-2 mt-3 align-items-center flex-wrap");
                    builder.OpenElement(71, "button");
                    builder.AddAttribute(72, "class", "btn btn-theme-3 btn-width-200");
                    // The handler is a synchronous Action that starts both tasks without awaiting
                    // them. The re-render Blazor performs after the callback therefore happens
                    // before the unfollow finishes.
                    builder.AddAttribute(73, "onclick", EventCallback.Factory.Create(this, () =>
                    {
                        _ = HideTooltips();
                        _ = UnfollowUser(user);
                    }));
                    builder.AddAttribute(74, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(75, "data-bs-placement", "right");
                    builder.AddAttribute(76, "data-bs-title", Globals.Lang.Term("button.unfollow"));
                    builder.AddMarkupContent(77, "<img src=\"images/pinicon.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(78, Globals.Lang.Term("button.unfollow"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "container");
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "row justify-content-between");
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "col-md-12 text-center my-5");
                builder.AddMarkupContent(85, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\">\r\n");
                builder.OpenElement(86, "p");
                builder.AddAttribute(87, "class", "text-muted");
                builder.AddAttribute(88, "style", "font-size: 24px;");
                builder.AddContent(89, Globals.Lang.Term("unfUser.noResult"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the scroll-sec container, so the pager below sits outside the scrolling area.
            builder.CloseElement();

            if (hasUsers)
            {
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");

                builder.OpenElement(92, "div");
                builder.OpenElement(93, "label");
                builder.AddAttribute(94, "class", "showing-tb-no fw-500");
                builder.AddContent(95, "Showing ");
                // The first entry number is derived from the page. For example, with 120 users at
                // 50 per page, page 3 shows "Showing 101 to 120 of 120 entries", because Math.Min
                // caps the upper bound at the list size.
                builder.AddContent(96, (CurrentPage - 1) * PageSize + 1);
                builder.AddContent(97, " to ");
                builder.AddContent(98, Math.Min(CurrentPage * PageSize, UnfollowUsers.Count));
                builder.AddContent(99, " of ");
                builder.AddContent(100, UnfollowUsers.Count);
                builder.AddContent(101, " entries");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "paging-sec");

                builder.OpenElement(105, "button");
                // The disabled class only affects styling; PreviousPage has its own guard that
                // keeps the page from moving below 1.
                builder.AddAttribute(106, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
                builder.AddAttribute(107, "onclick", EventCallback.Factory.Create(this, PreviousPage));
                builder.AddContent(108, Globals.Lang.Term("button.previous"));
                builder.CloseElement();

                // With three pages or fewer, every page gets its own button.
                if (TotalPages <= 3)
                {
                    for (var i = 1; i <= TotalPages; i++)
                    {
                        var pageNumber = i;
                        builder.OpenElement(109, "button");
                        builder.AddAttribute(110, "class", "btn " + (CurrentPage == pageNumber ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(111, "onclick", EventCallback.Factory.Create(this, () => GoToPage(pageNumber)));
                        builder.AddContent(112, pageNumber);
                        builder.CloseElement();
                    }
                }
                else
                {
                    // With more pages the pager shows the first page, an optional gap, the pages
                    // next to the current one, another optional gap and the last page. For 10
                    // pages on page 5 that gives 1 … 4 5 6 … 10; on page 1 it gives 1 2 … 10; on
                    // page 10 it gives 1 … 9 10.
                    builder.OpenElement(113, "button");
                    builder.AddAttribute(114, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(115, "onclick", EventCallback.Factory.Create(this, () => GoToPage(1)));
                    builder.AddContent(116, 1);
                    builder.CloseElement();

                    if (CurrentPage > 2)
                    {
                        // The gap markers are plain markup with no click handler.
                        builder.AddMarkupContent(117, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    // The neighbours never include page 1 or the last page, because those have
                    // their own buttons.
                    for (var i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                    {
                        var pageNumber = i;
                        builder.OpenElement(118, "button");
                        builder.AddAttribute(119, "class", "btn " + (CurrentPage == pageNumber ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(120, "onclick", EventCallback.Factory.Create(this, () => GoToPage(pageNumber)));
                        builder.AddContent(121, pageNumber);
                        builder.CloseElement();
                    }

                    if (CurrentPage < TotalPages - 1)
                    {
                        builder.AddMarkupContent(122, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    builder.OpenElement(123, "button");
                    builder.AddAttribute(124, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                    // TotalPages is read when the button is clicked, not when it was rendered.
                    builder.AddAttribute(125, "onclick", EventCallback.Factory.Create(this, () => GoToPage(TotalPages)));
                    builder.AddContent(126, TotalPages);
                    builder.CloseElement();
                }

                builder.OpenElement(127, "button");
                // Marks Next as disabled on the last page; NextPage also refuses to move beyond
                // it.
                builder.AddAttribute(128, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
                builder.AddAttribute(129, "onclick", EventCallback.Factory.Create(this, NextPage));
                builder.AddContent(130, Globals.Lang.Term("button.next"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the col-md-12, row, container-fluid and outer middle-sec divs opened at the
            // top, in reverse order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion
    }
}
