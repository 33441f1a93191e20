/*
 * Renders the follow-user submenu: a row of tabs that switch the page held by NavService, plus, on
 * the search-results and pending tabs, action icons, a total and a clear-all button with a
 * confirmation modal. The component subscribes to NavService.OnChangePage so that tab highlighting
 * and tab-specific controls re-render when the page changes anywhere, and it unsubscribes on
 * dispose. Refresh checks the feature allowance, the selected account and board, and a saved
 * FollowUser auto-post before it fetches users per keyword from Pinterest and saves them through
 * Db. Clearing goes through a record check, then the modal, then a delete chosen by the current
 * tab.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using TorsaVel.Views.Pages.FollowUser;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.FollowBoardManager;
using static VelvotiaModels.FollowUserManager;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using static TorsaVel.Classes.Globals;

namespace TorsaVel.Views.Components.SubMenus
{
    public class FollowUserSubMenu : ComponentBase, IDisposable, IAsyncDisposable
    {
        [Inject] private Updater Updater { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; }
        [Inject] private Pinterest Pinterest { get; set; }
        [Inject] private LoginMgr? LoginMgr { get; set; }
        [Inject] private AppState AppState { get; set; }
        [Inject] private LoadingService LoadService { get; set; }
        [Inject] private TaskRunnerService TaskRunnerService { get; set; }
        [Inject] private IFileSaver FileSaver { get; set; }
        [Inject] NavigationService NavService { get; set; }
        [Inject] AccountService AccService { get; set; }
        [Inject] NavigationManager Navigator { get; set; }
        [Inject] InvokeService InvokeService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }
        [Inject] private DBManager Db { get; set; }

        /// <summary>
        /// Holds the board's saved keywords from the most recent refresh. GetFollowUsersFromWeb
        /// overwrites it on every call.
        /// </summary>
        public List<string> Keywords { get; set; } = new List<string>();

        /// <summary>
        /// Forces the search-results tab as the starting page unless it is already selected. It
        /// then hooks StateHasChanged to page changes so the active tab class and the icons shown
        /// follow NavService.
        /// </summary>
        protected override void OnInitialized()
        {
            if (NavService.SelectedPage == null || NavService.SelectedPage != typeof(FlwUserSearchResults))
            {
                NavService.SetPage(typeof(FlwUserSearchResults));
            }

            NavService.OnChangePage += StateHasChanged;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Tooltip markup exists only after the first render, so Bootstrap tooltips are
            // initialised once here rather than before rendering.
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        private void NavigateTo(Type pageType)
        {
            NavService.SetPage(pageType);
        }

        /// <summary>
        /// Removes the OnChangePage handler so that NavService does not go on calling
        /// StateHasChanged on a component that has left the page.
        /// </summary>
        public void Dispose()
        {
            NavService.OnChangePage -= StateHasChanged;
        }

        private void MovePageToQueue()
        {
            AccService.NotifyClickMove();
        }

        /// <summary>
        /// The steps run in a set order: the feature gate, then account and board validity, then
        /// the saved auto-post, and only after those the web fetch. Each failed check returns
        /// before the wait overlay appears.
        /// </summary>
        private async Task RefreshFollowUser()
        {
            if (!await Globals.IsFeatureAllowed("RefreshFollowUser", 0, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Lang.Term("main.refreshNotAvailable"));
                return;
            }

            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            // An Id of 0 is treated the same as a missing account or board, and the method returns
            // with no message.
            if (account == null || board == null || account.Id == 0 || board.Id == 0)
            {
                return;
            }

            // A missing FollowUser auto-post for this board and account means nothing is
            // configured to search for, so the user is asked to add a keyword or URL first.
            AutoPost autoPost = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, TaskType.FollowUser);
            if (autoPost == null)
            {
                await InvokeService.ShowAlert(Lang.Term("followUser.requiredKeywordOrBoardurl"), Lang.Term("followUser.firstAddMinOneKeywordOrUrl"), "error");
                return;
            }


            // Switches to the search-results tab so that the fetched users are shown once the page
            // refreshes.
            if (NavService.SelectedPage != typeof(FlwUserSearchResults))
            {
                NavigateTo(typeof(FlwUserSearchResults));
            }

            try
            {
                // The wait overlay is shown with cancellation enabled, and its
                // CancellationTokenSource token is passed into the fetch so the overlay's cancel
                // can stop the Pinterest calls.
                LoadService.ShowWait(Lang.Term("followUser.refreshingUserFromWeb"), Lang.Term("main.alert-fatchingdata"), true);
                await GetFollowUsersFromWeb(account, board.Id, autoPost.IsAutoQueue, LoadService.CancellationTokenSource.Token);
                await InvokeService.ShowAlert(Lang.Term("main.refresh"), Lang.Term("main.pageRefreshNewDataUpdated"), "success");
            }
            catch (OperationCanceledException)
            {
                await InvokeService.ShowAlert(Lang.Term("followUser.cancelled"), Lang.Term("followUser.operationCancelled"), "info");
            }
            finally
            {
                LoadService.HideWait();
                AccService.RefreshPage();
            }
        }

        /// <summary>
        /// Replaces Keywords with the saved keywords for the board. A null result becomes an
        /// empty list, so nothing is fetched. Users are saved after each keyword, so results from
        /// earlier keywords stay stored if a later keyword throws or is cancelled.
        /// </summary>
        private async Task GetFollowUsersFromWeb(Account account, int boardId, bool isAutoQueue, CancellationToken token)
        {
            Keywords = Db.FollowKeywordMgr.GetKeywords(boardId, account.Id, TaskType.FollowUser);
            if (Keywords == null)
            {
                Keywords = new List<string>();
            }

            foreach (string keyword in Keywords)
            {
                List<FollowUser> followUsers = await Pinterest.GetUsersUsingKeywordAsync(account, keyword, token);

                // Every fetched user is stamped with this account, board, the auto-queue flag
                // taken from the AutoPost, and the FollowUser task type. Queued, collected and
                // posted times are all set to the same current local time. For example, two
                // keywords that return 10 users each produce two saves of 10 users.
                foreach (FollowUser followUser in followUsers)
                {
                    followUser.AccountId = account.Id;
                    followUser.BoardId = boardId;
                    followUser.IsAutoQueue = isAutoQueue;
                    followUser.Type = TaskType.FollowUser;
                    followUser.QueuedOn = DateTime.Now;
                    followUser.CollectedOn =DateTime.Now;
                    followUser.PostedOn = DateTime.Now;
                }

                Db.FollowUserMgr.SaveFollowUsers(followUsers);
            }
        }

        /// <summary>
        /// Hides the modal before deleting, so both the Yes button and the Enter key path close it.
        /// </summary>
        private async Task ClearFollowUsers()
        {
            await InvokeService.HideModal("clearAllFollowUserModal");

            // The tab decides the delete. Search results deletes all users for the board and
            // account, and the pending tab deletes only pending ones. The action row with the
            // clear button is rendered only on these two tabs.
            if (NavService.SelectedPage == typeof(FlwUserSearchResults))
            {
                // search result page
                Db.FollowUserMgr.DeleteAllFollowUsers(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, TaskType.FollowUser);

            }
            else if (NavService.SelectedPage == typeof(FlwUsersPending))
            {
                // Pending page
                Db.FollowUserMgr.DeletePendingFollowUsers(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, TaskType.FollowUser);

            }

            await InvokeService.ShowAlert(Lang.Term("followUser.cleared"), Lang.Term("followUser.allPinsClear"), "success");

            // NavService.RefreshPage reloads the page content, and StateHasChanged redraws this
            // submenu so the total shown is updated.
            NavService.RefreshPage();
            StateHasChanged();
        }

        /// <summary>
        /// show modal before clear
        /// </summary>
        /// <returns></returns>
        public async Task ShowClearAllFollowUserModal()
        {
            // The record checks below pass only the account Id and task type, while the delete in
            // ClearFollowUsers also passes the board Id.
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (NavService.SelectedPage == typeof(FlwUserSearchResults))
            {
                var followUsers = Db.FollowUserMgr.GetFollowUsers(account.Id, TaskType.FollowUser);
                if (followUsers == null || followUsers.Count == 0)
                {
                    await InvokeService.ShowAlert(Lang.Term("followUser.noRecord"), Lang.Term("followUser.noFollowUserFound"), "info");
                    return;
                }
            }
            else if (NavService.SelectedPage == typeof(FlwUsersPending))
            {
                var queuedFollowUsers = Db.FollowUserMgr.GetQueuedFollowUsers(account.Id, TaskType.FollowUser);
                if (queuedFollowUsers == null || queuedFollowUsers.Count == 0)
                {
                    await InvokeService.ShowAlert(Lang.Term("followBoard.noRecord"), Lang.Term("followBoard.noFollowPendingUserFound"), "info");
                    return;
                }
            }

            // The modal is opened only when the current tab has at least one record. On any other
            // tab it opens without a check.
            await InvokeService.ShowModal("clearAllFollowUserModal");

            // Focus after modal is visible
            await Task.Delay(50); // small delay for rendering
            // The reference is captured when the modal div renders. Focusing that div, which has
            // tabindex -1, lets its onkeydown handler receive Enter and Escape.
            if (_deleteFollowUserModalRef is not null)
                await _deleteFollowUserModalRef.Value.FocusAsync();
        }

        /// <summary>
        /// Set by the element reference capture on the modal div in BuildRenderTree. It stays null
        /// until that element has rendered.
        /// </summary>
        public ElementReference? _deleteFollowUserModalRef;


        private async Task CancelDeleteFollowUser()
        {
            await InvokeService.HideModal("clearAllFollowUserModal");
        }

        /// <summary>
        /// Enter runs the same path as the Yes button and Escape the same path as No. Other keys
        /// are ignored.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await ClearFollowUsers(); // Confirm delete
            }
            else if (e.Key == "Escape")
            {
                await CancelDeleteFollowUser(); // Cancel delete
            }
        }

        /// <summary>
        /// Removes the page-change handler through Dispose, then asks JavaScript to hide any open
        /// tooltips so none are left on screen after this submenu is removed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both flags are computed once per render and decide whether the action row, total and
            // clear button are emitted.
            bool isSearchPage = NavService.SelectedPage == typeof(FlwUserSearchResults);
            bool isPendingPage = NavService.SelectedPage == typeof(FlwUsersPending);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-sec");

            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "tab-ul");
            // Each tab is emitted inside its own region, so the outer sequence numbers 4 to 7 stay
            // unique while every tab reuses 0 to 4 inside its region.
            RenderTab(builder, 4, typeof(FlwUserSearchResults), "followUser.searchResult");
            RenderTab(builder, 5, typeof(FlwUsersPending), "followUser.pendingUser");
            RenderTab(builder, 6, typeof(FlwUserGrowth), "followUser.followGrowth");
            RenderTab(builder, 7, typeof(FlwUserSettings), "followUser.settings");
            builder.CloseElement();

            if (isSearchPage || isPendingPage)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "d-flex gap-3 px-3 align-items-center");
                // Moving the current page of users to the queue is offered only on the
                // search-results tab, while refresh appears on both search and pending tabs.
                if (isSearchPage)
                {
                    RenderActionIcon(builder, 12, "images/move-black.png", Lang.Term("followUser.moveCurrentPageUserToQueue"),
                        EventCallback.Factory.Create<MouseEventArgs>(this, MovePageToQueue));
                }
                RenderActionIcon(builder, 13, "images/refresh-black.png", Lang.Term("button.refresh"),
                    EventCallback.Factory.Create<MouseEventArgs>(this, RefreshFollowUser));
                builder.CloseElement();

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tab-right-sec");

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "total-sec");
                builder.AddContent(18, "Total : ");
                // Shows the shared Globals.TotalCounts value, which this component only reads.
                builder.AddContent(19, Globals.TotalCounts);
                builder.CloseElement();

                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "btn btn-theme-2 btn-width-200 clear-btn");
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowClearAllFollowUserModal));
                builder.AddAttribute(23, "data-bs-toggle", "tooltip");
                builder.AddAttribute(24, "data-bs-placement", "right");
                builder.AddAttribute(25, "data-bs-title", Lang.Term("followBoard.clearAll"));
                builder.AddMarkupContent(26, "<img src=\"images/bin.png\" width=\"22\" alt=\"Clear\"> ");
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "clear-txt");
                builder.AddContent(29, Lang.Term("followUser.clearAll"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();

            // The modal is rendered on every tab, outside the tab-sec div, and stays hidden until
            // ShowModal opens it by its id.
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "id", "clearAllFollowUserModal");
            builder.AddAttribute(32, "class", "modal fade");
            builder.AddAttribute(33, "tabindex", "-1");
            builder.AddAttribute(34, "role", "dialog");
            builder.AddAttribute(35, "aria-hidden", "true");
            builder.AddAttribute(36, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            builder.AddElementReferenceCapture(37, reference => _deleteFollowUserModalRef = reference);

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "modal-content");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "modal-header py-1");
            builder.AddMarkupContent(44, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">");
            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "data-bs-dismiss", "modal");
            builder.AddAttribute(49, "aria-label", "Close");
            // The close icon and the No button both dismiss through Bootstrap and also call
            // CancelDeleteFollowUser, which hides the modal through InvokeService.
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowUser));
            builder.AddMarkupContent(51, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "modal-body");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(56, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">");
            builder.OpenElement(57, "p");
            builder.AddAttribute(58, "class", "mb-0 modal-para");
            builder.AddContent(59, Lang.Term("followUser.doYouWantToClear"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "modal-footer text-end");
            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "type", "button");
            builder.AddAttribute(64, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(65, "data-bs-dismiss", "modal");
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowUser));
            builder.AddContent(67, Lang.Term("button.no"));
            builder.CloseElement();
            builder.AddContent(68, " ");
            builder.OpenElement(69, "button");
            builder.AddAttribute(70, "type", "button");
            builder.AddAttribute(71, "class", "btn btn-yes m-0");
            // Yes goes straight to ClearFollowUsers, with no second check of the record count.
            builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFollowUsers));
            builder.AddContent(73, Lang.Term("button.yes"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Marks the tab as active when NavService's selected page equals pageType. Clicking it
        /// sets that page, which raises OnChangePage and re-renders this component.
        /// </summary>
        private void RenderTab(RenderTreeBuilder builder, int sequence, Type pageType, string termKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.OpenElement(1, "button");
            builder.AddAttribute(2, "class", "btn btn-trasparent " + (NavService.SelectedPage == pageType ? "active" : ""));
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(pageType)));
            builder.AddContent(4, Lang.Term(termKey));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Static because it uses only its arguments. The caller builds the click callback with
        /// this component as the receiver, so the handler runs against the component and re-renders
        /// it afterwards.
        /// </summary>
        private static void RenderActionIcon(RenderTreeBuilder builder, int sequence, string imageSource, string title, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "src", imageSource);
            builder.AddAttribute(2, "class", "img-set sidebar-icon cursor-pointer");
            builder.AddAttribute(3, "alt", "Account Image");
            builder.AddAttribute(4, "data-bs-toggle", "tooltip");
            builder.AddAttribute(5, "data-bs-placement", "right");
            builder.AddAttribute(6, "data-bs-title", title);
            builder.AddAttribute(7, "onclick", onClick);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
