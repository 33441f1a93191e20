/*
 * Blazor component that draws the tab bar for the pin pages (search results, pending, schedule,
 * manual pin, settings), the action icons for the three list pages, and a confirmation modal for
 * clearing pins. It keeps NavService's selected page and Globals.TotalCounts in step with the pins
 * stored for the current board and account. OnInitialized subscribes to board and page changes and
 * loads the pins, and Dispose removes both handlers. Clearing takes two steps:
 * ShowClearAllPinModal checks that the current list has rows and opens the modal, then ClearPins
 * deletes according to the selected page. Refresh pulls pins from the web, then from saved board
 * URLs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Views.Pages.Pin;
using VelvotiaModels;

namespace TorsaVel.Views.Components.SubMenus
{
    /// <summary>
    /// Renders its markup by hand in BuildRenderTree, so each attribute and element has a fixed
    /// sequence number that must stay unique and stable between renders.
    /// </summary>
    public class PinSubMenu : ComponentBase, IDisposable, IAsyncDisposable
    {
        [Inject] private Update.Updater Updater { get; set; } = null!;
        [Inject] private HttpClient HttpClient { get; set; } = null!;
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; } = null!;
        [Inject] private Pinterest Pinterest { get; set; } = null!;
        [Inject] private LoginMgr LoginMgr { get; set; } = null!;
        [Inject] private TorsaVel.Classes.AppState AppState { get; set; } = null!;
        [Inject] private LoadingService LoadService { get; set; } = null!;
        [Inject] private TaskRunnerService TaskRunnerService { get; set; } = null!;
        [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; } = null!;
        [Inject] private NavigationService NavService { get; set; } = null!;
        [Inject] private AccountService AccService { get; set; } = null!;
        [Inject] private NavigationManager Navigator { get; set; } = null!;
        [Inject] private InvokeService InvokeService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private DBManager Db { get; set; } = null!;

        /// <summary>
        /// Set by LoadPins from GetPins for the current board and account; its Count becomes
        /// Globals.TotalCounts, which the total label reads.
        /// </summary>
        public List<VelvotiaModels.PinManager.Pin> Pins { get; set; } = new List<VelvotiaModels.PinManager.Pin>();

        // Store reference to modal element
        public ElementReference? _deletePinModalRef;
        /// <summary>
        /// The order matters: LoadPins runs before this component subscribes to OnChangePage, so
        /// the NotifyPageChange inside it does not re-render this component. The page is forced to
        /// PinSearchResults unless it is already that page, so any other pin tab selected earlier
        /// is replaced on each mount.
        /// </summary>
        protected override void OnInitialized()
        {
            AccService.OnBoardChanged += HandleBoardChanged;
            LoadPins();
            if (NavService.SelectedPage == null || NavService.SelectedPage != typeof(PinSearchResults))
            {
                NavService.SetPage(typeof(PinSearchResults));
            }
            NavService.OnChangePage += StateHasChanged;
        }

        /// <summary>
        /// Tooltips are set up through JS only on the first render; icons that appear later in
        /// re-renders are not passed to this call again from here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }
        /// <summary>
        /// The board id argument is not read; LoadPins takes the board from
        /// AccService.CurrentBoard. The page is reset to search results before reloading so the
        /// visible tab matches the freshly loaded list.
        /// </summary>
        private void HandleBoardChanged(int newBoardId)
        {
            NavService.SetPage(typeof(PinSearchResults));
            LoadPins();
            StateHasChanged();
        }
        /// <summary>
        /// Reads the search-result pins with TaskType.Pin, whatever tab is shown. It dereferences
        /// CurrentBoard and SelectedAccount directly, so both must be set before any call.
        /// NotifyPageChange then lets pages listening to NavService redraw with the new data.
        /// </summary>
        private void LoadPins()
        {
            Pins = Db.PinMgr.GetPins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, DBGlobals.TaskType.Pin);
            Globals.TotalCounts = Pins.Count;
            NavService.NotifyPageChange();
        }
        /// <summary>
        /// Changes the page in the shared NavService, then re-renders this tab bar so the active
        /// class moves to the new tab.
        /// </summary>
        private void NavigateTo(Type pageType)
        {
            NavService.SetPage(pageType);
            StateHasChanged();
        }
        /// <summary>
        /// Only raises a notification on AccService; the move to the queue is done by whoever
        /// handles that notification.
        /// </summary>
        private void MovePageToQueue()
        {
            AccService.NotifyClickMove();
        }
        /// <summary>
        /// Runs a gated, cancellable refresh: feature check, then account and board check, then
        /// settings check, each returning early. Both fetches share LoadService's token, so
        /// cancelling during the web fetch raises OperationCanceledException and skips the board
        /// URL fetch. Exceptions other than cancellation are not caught and leave after the finally
        /// block.
        /// </summary>
        private async Task RefreshPin()
        {
            var isSearchAllowed = await Globals.IsFeatureAllowed("RefreshPin", 0, AppState, Db);
            if (!isSearchAllowed)
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.refreshNotAvailable"));
                return;
            }

            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            // A missing account or board, or an id of 0, ends the refresh without any alert.
            if (account == null || board == null || account.Id == 0 || board.Id == 0)
            {
                return;
            }

            // IsAutoQueue from these settings is passed to both fetches; without a settings row
            // there is nothing to refresh, so an error alert is shown instead.
            var pinSettings = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, DBGlobals.TaskType.Pin);
            if (pinSettings == null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.requiredKeywordOrBoardurl"), Globals.Lang.Term("pin.firstAddMinOneKeywordOrUrl"), "error");
                return;
            }

            // Switches to search results before fetching, so the user sees the list the refresh
            // updates.
            if (NavService.SelectedPage != typeof(PinSearchResults))
            {
                NavigateTo(typeof(PinSearchResults));
            }
            try
            {
                LoadService.ShowWait(Globals.Lang.Term("pin.refreshingPinFromWeb"), Globals.Lang.Term("main.alert-fatchingdata"), true);

                // Web fetch first, then pins from the board URLs saved for this board and account;
                // the success alert is reached only if both complete.
                await Pinterest.GetPinFromWeb(account, board, pinSettings.IsAutoQueue, DBGlobals.TaskType.Pin, Db, cancellationToken: LoadService.CancellationTokenSource.Token);
                var boardUrls = Db.RepinUrlMgr.GetBoardUrls(board.Id, account.Id, DBGlobals.TaskType.Pin);
                await Pinterest.GetPinsFromBoardUrls(account, board, pinSettings.IsAutoQueue, boardUrls, DBGlobals.TaskType.Pin, Db, cancellationToken: LoadService.CancellationTokenSource.Token);
                await InvokeService.ShowAlert(Globals.Lang.Term("main.refresh"), Globals.Lang.Term("main.pageRefreshNewDataUpdated"), "success");
            }
            catch (OperationCanceledException)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.cancelled"), Globals.Lang.Term("pin.operationCancelled"), "info");
            }
            finally
            {
                // Runs on success, cancel and uncaught errors, so the wait overlay never stays
                // open after the method ends.
                LoadService.HideWait();
                AccService.RefreshPage();
            }
        }
        /// <summary>
        /// Must remove the same two handlers added in OnInitialized; otherwise the services keep
        /// calling into a removed component. Removing a delegate that is not attached does nothing,
        /// so repeated calls are harmless.
        /// </summary>
        public void Dispose()
        {
            NavService.OnChangePage -= StateHasChanged;
            AccService.OnBoardChanged -= HandleBoardChanged;
        }
        /// <summary>
        /// The modal is hidden before deleting, so Enter, Yes and the keyboard path all close it.
        /// Only the search, pending and schedule pages delete anything, and the clear button is
        /// rendered only on those pages. LoadPins afterwards recomputes TotalCounts from GetPins.
        /// </summary>
        private async Task ClearPins()
        {
            await InvokeService.HideModal("clearAllPinModal");
            if (NavService.SelectedPage == typeof(PinSearchResults))
            {
                Db.PinMgr.DeletePins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, DBGlobals.TaskType.Pin);
            }
            else if (NavService.SelectedPage == typeof(PinPending))
            {
                Db.PinMgr.DeletePendingPins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, DBGlobals.TaskType.Pin);
            }
            else if (NavService.SelectedPage == typeof(PinSchedule))
            {
                Db.PinMgr.DeleteScheduledPins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, DBGlobals.TaskType.Pin);
            }
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.cleared"), Globals.Lang.Term("pin.allPinsClear"), "success");
            LoadPins();
            // NavService.RefreshPage lets the open page reload its own list, while StateHasChanged
            // redraws the total in this bar.
            NavService.RefreshPage();
            StateHasChanged();
        }
        /// <summary>
        /// Opens the confirmation only when the current tab's list is non-empty; each tab queries
        /// its own list, for example GetQueuedPins for pending. If another page is selected, no
        /// check runs and the modal opens directly.
        /// </summary>
        public async Task ShowClearAllPinModal()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (NavService.SelectedPage == typeof(PinSearchResults))
            {
                var pins = Db.PinMgr.GetPins(board.Id, account.Id, DBGlobals.TaskType.Pin);
                if (pins == null || pins.Count == 0)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("pin.noRecord"), Globals.Lang.Term("pin.noPinFound"), "info");
                    return;
                }
            }
            else if (NavService.SelectedPage == typeof(PinPending))
            {
                var queuedPins = Db.PinMgr.GetQueuedPins(board.Id, account.Id, DBGlobals.TaskType.Pin);
                if (queuedPins == null || queuedPins.Count == 0)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("pin.noRecord"), Globals.Lang.Term("pin.noPendingPinFound"), "info");
                    return;
                }
            }
            else if (NavService.SelectedPage == typeof(PinSchedule))
            {
                var pins = Db.PinMgr.GetScheduledPins(board.Id, account.Id, DBGlobals.TaskType.Pin);
                if (pins == null || pins.Count == 0)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("pin.noRecord"), Globals.Lang.Term("pin.noSchedulePinFound"), "info");
                    return;
                }
            }
            await InvokeService.ShowModal("clearAllPinModal");
            // The short pause lets the modal open before focusing it; focus on the modal element
            // is what routes key presses to HandleDeleteModalKeyDown. Its tabindex of -1 allows
            // this programmatic focus.
            await Task.Delay(50);
            // The reference is empty until BuildRenderTree has captured the modal element at least
            // once.
            if (_deletePinModalRef.HasValue)
            {
                await _deletePinModalRef.Value.FocusAsync();
            }
        }
        private async Task CancelDeletePin()
        {
            await InvokeService.HideModal("clearAllPinModal");
        }
        /// <summary>
        /// Enter confirms and clears, Escape closes without deleting; any other key is ignored.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await ClearPins();
            }
            else if (e.Key == "Escape")
            {
                await CancelDeletePin();
            }
        }

        /// <summary>
        /// Calls Dispose so the event handlers are removed on the async disposal path too, then
        /// hides every tooltip so none stay on screen after this component is removed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// The selected page is read once, so the whole tree renders against one value even if
        /// NavService changes during the build.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var page = NavService.SelectedPage;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-sec");

            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "tab-ul");

            builder.OpenElement(4, "li");
            builder.OpenElement(5, "button");
            // The active class marks the tab whose type equals the selected page; the other four
            // tabs follow the same pattern with their own type.
            builder.AddAttribute(6, "class", "btn btn-trasparent " + (page == typeof(PinSearchResults) ? "active" : ""));
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(typeof(PinSearchResults))));
            builder.AddContent(8, Globals.Lang.Term("pin.searchResult"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n        ");

            builder.OpenElement(10, "li");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "btn btn-trasparent " + (page == typeof(PinPending) ? "active" : ""));
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(typeof(PinPending))));
            builder.AddContent(14, Globals.Lang.Term("pin.pendingPins"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n        ");

            builder.OpenElement(16, "li");
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "btn btn-trasparent " + (page == typeof(PinSchedule) ? "active" : ""));
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(typeof(PinSchedule))));
            builder.AddContent(20, Globals.Lang.Term("pin.schedule"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n        ");

            builder.OpenElement(22, "li");
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "btn btn-trasparent " + (page == typeof(PinManually) ? "active" : ""));
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(typeof(PinManually))));
            builder.AddContent(26, Globals.Lang.Term("pin.pinManually"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n        ");

            builder.OpenElement(28, "li");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "class", "btn btn-trasparent " + (page == typeof(PinSettings) ? "active" : ""));
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(typeof(PinSettings))));
            builder.AddContent(32, Globals.Lang.Term("pin.settings"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The action bar appears only on the three list pages, and the move-to-queue icon only
            // on search results; sequence numbers 33 to 68 are used only inside this branch.
            if (page == typeof(PinSearchResults) || page == typeof(PinPending) || page == typeof(PinSchedule))
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "d-flex gap-3 px-3 align-items-center");
                if (page == typeof(PinSearchResults))
                {
                    builder.OpenElement(35, "img");
                    builder.AddAttribute(36, "src", "images/move-black.png");
                    builder.AddAttribute(37, "class", "img-set sidebar-icon cursor-pointer");
                    builder.AddAttribute(38, "alt", "Account Image");
                    builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MovePageToQueue));
                    builder.AddAttribute(40, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(41, "data-bs-placement", "right");
                    builder.AddAttribute(42, "data-bs-title", Globals.Lang.Term("pin.moveCurrentPagePinsToQueue"));
                    builder.CloseElement();
                }
                builder.OpenElement(43, "img");
                builder.AddAttribute(44, "src", "images/refresh-black.png");
                builder.AddAttribute(45, "class", "img-set sidebar-icon cursor-pointer");
                builder.AddAttribute(46, "alt", "Account Image");
                builder.AddAttribute(47, "data-bs-toggle", "tooltip");
                builder.AddAttribute(48, "data-bs-placement", "right");
                builder.AddAttribute(49, "data-bs-title", Globals.Lang.Term("button.refresh"));
                builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshPin));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(51, "\r\n        ");

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "tab-right-sec");
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "total-sec");
                builder.AddContent(56, "Total : ");
                // Shows the count from the last LoadPins, which counts search-result pins, even
                // while the pending or schedule tab is open.
                builder.AddContent(57, Globals.TotalCounts);
                builder.CloseElement();
                builder.AddMarkupContent(58, "\r\n                    ");
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "class", "btn btn-theme-2 btn-width-200 clear-btn");
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowClearAllPinModal));
                builder.AddAttribute(62, "data-bs-toggle", "tooltip");
                builder.AddAttribute(63, "data-bs-placement", "right");
                builder.AddAttribute(64, "data-bs-title", Globals.Lang.Term("pin.clearAll"));
                builder.AddMarkupContent(65, "<img src=\"images/bin.png\" width=\"22\" alt=\"Clear\">\r\n                ");
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "class", "clear-txt");
                builder.AddContent(68, Globals.Lang.Term("pin.clearAll"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the tab-sec div opened at the top of the tree.
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n\r\n\r\n");

            // The modal is always in the markup and stays hidden by its Bootstrap classes until
            // ShowModal; its id must match the string passed to ShowModal and HideModal.
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "id", "clearAllPinModal");
            builder.AddAttribute(72, "class", "modal fade");
            builder.AddAttribute(73, "tabindex", "-1");
            builder.AddAttribute(74, "role", "dialog");
            builder.AddAttribute(75, "aria-hidden", "true");
            builder.AddAttribute(76, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            // Stores the rendered element so ShowClearAllPinModal can focus it after opening.
            builder.AddElementReferenceCapture(77, value => _deletePinModalRef = value);

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "modal-content");

            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "modal-header py-1");
            builder.AddMarkupContent(84, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">\r\n                ");
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(87, "type", "button");
            builder.AddAttribute(88, "data-bs-dismiss", "modal");
            builder.AddAttribute(89, "aria-label", "Close");
            // Bootstrap's data-bs-dismiss closes the dialog on the client, and CancelDeletePin
            // also hides it through InvokeService.
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeletePin));
            builder.AddMarkupContent(91, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(92, "\r\n            ");

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "modal-body");
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(97, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">\r\n                    ");
            builder.OpenElement(98, "p");
            builder.AddAttribute(99, "class", "mb-0 modal-para");
            builder.AddContent(100, Globals.Lang.Term("pin.doYouWantToClear"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(101, "\r\n            ");

            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "modal-footer text-end");
            builder.OpenElement(104, "button");
            builder.AddAttribute(105, "type", "button");
            builder.AddAttribute(106, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(107, "data-bs-dismiss", "modal");
            builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeletePin));
            builder.AddContent(109, Globals.Lang.Term("button.no"));
            builder.CloseElement();
            builder.AddMarkupContent(110, "\r\n                ");
            builder.OpenElement(111, "button");
            builder.AddAttribute(112, "type", "button");
            builder.AddAttribute(113, "class", "btn btn-yes m-0");
            // Yes has no data-bs-dismiss; ClearPins hides the modal itself before deleting.
            builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPins));
            builder.AddContent(115, Globals.Lang.Term("button.yes"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
