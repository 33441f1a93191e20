/*
 * Renders the repin sub-menu as a Blazor component with three tabs (search results, pending,
 * settings), refresh/move/clear-all actions and a clear-all confirmation modal.
 * NavService.SelectedPage is the shared state: it decides which tab is highlighted, which action
 * icons appear, which list a refresh shows and which pins a clear deletes. On init the component
 * forces the results page, subscribes its rerender to page changes, loads the current board's
 * repins and publishes their count through Globals.TotalCounts. Clearing is a two-step flow:
 * ShowClearAllRepinModal checks that the current list is not empty and opens a focused modal, then
 * Yes or Enter runs ClearRepins. DisposeAsync removes the page-change subscription and hides any
 * open tooltips.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using TorsaVel.Views.Components.SubMenus;
using VelvotiaModels;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.PinManager;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Pages = TorsaVel.Views.Pages;


namespace TorsaVel.Views.Components.SubMenus
{
    public class RepinSubMenu : ComponentBase, IAsyncDisposable
    {
        // Dependency Injections
        [Inject] private Updater Updater { get; set; } = default!;
        [Inject] private HttpClient HttpClient { get; set; } = default!;
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; } = default!;
        [Inject] private Pinterest Pinterest { get; set; } = default!;
        [Inject] private LoginMgr LoginMgr { get; set; } = default!;
        [Inject] private AppState AppState { get; set; } = default!;
        [Inject] private LoadingService LoadService { get; set; } = default!;
        [Inject] TaskRunnerService TaskRunnerService { get; set; } = default!;
        [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; } = default!;
        [Inject] private NavigationService NavService { get; set; } = default!;
        [Inject] private AccountService AccService { get; set; } = default!;
        [Inject] private NavigationManager Navigator { get; set; } = default!;
        [Inject] private InvokeService InvokeService { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private DBManager Db { get; set; } = default!;
        /// <summary>
        /// Stays null until the render tree's element-reference capture fills it with the modal's
        /// root div; ShowClearAllRepinModal focuses it only once it has a value.
        /// </summary>
        public Nullable<ElementReference> _deleteRepinModalRef;

        [Parameter] public string Class { get; set; } = default!;

        public List<Pin> Pins { get; set; } = new List<Pin>();


        protected override void OnInitialized()
        {
            // Any page other than RepinSearchResults, including none, is replaced, so the
            // component always opens on the results tab.
            if (NavService.SelectedPage == null || NavService.SelectedPage != typeof(Pages.Repin.RepinSearchResults))
            {
                NavService.SetPage(typeof(Pages.Repin.RepinSearchResults));
            }
            // Subscribing before LoadRepins means the NotifyPageChange raised inside it already
            // reaches this component's StateHasChanged; Dispose removes the same method-group
            // handler.
            NavService.OnChangePage += StateHasChanged;
            LoadRepins();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Tooltip setup runs only after the first render, because the data-bs-toggle
                // elements exist in the DOM only from then on.
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        private void LoadRepins()
        {
            // Pins is replaced wholesale with the repins of the current board and selected
            // account; neither is null-checked here.
            Pins = Db.PinMgr.GetPins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, TaskType.Repin);
            // The count goes into a static global rather than a field, and the Total label in the
            // render tree reads it from there.
            Globals.TotalCounts = Pins.Count;
            NavService.NotifyPageChange();
        }

        private async Task RefreshRepins()
        {
            // When the feature check fails, the upgrade popup is shown and nothing is fetched.
            if (!await Globals.IsFeatureAllowed("RefreshRepin", 0, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.refreshNotAvailable"));
                return;
            }

            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            // Nothing happens without both an account and a board with non-zero Ids, and no
            // message is shown.
            if (account == null || board == null || account.Id == 0 || board.Id == 0)
                return;

            var repinSettings = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, TaskType.Repin);
            // Without stored repin auto-post settings, an error alert is shown and the fetch
            // stops, since IsAutoQueue is read from those settings.
            if (repinSettings == null)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.requiredKeywordOrBoardurl"), Globals.Lang.Term("pin.firstAddMinOneKeywordOrUrl"), "error");
                return;
            }
            if (NavService.SelectedPage != typeof(Pages.Repin.RepinSearchResults))
            {
                // Switches to the results tab so that the freshly fetched pins land on the visible
                // list.
                NavigateTo(typeof(Pages.Repin.RepinSearchResults));
            }
            try
            {
                // The wait overlay's CancellationTokenSource supplies the token handed to both
                // fetches, so cancelling the wait makes them throw the OperationCanceledException
                // caught below.
                LoadService.ShowWait(Globals.Lang.Term("pin.refreshingRepinFromWeb"), Globals.Lang.Term("main.alert-fatchingdata"), true);
                // 1. Fetch pins from keywords
                // Keywords are fetched first, then board URLs. IsAutoQueue is passed to both
                // fetches.
                await Pinterest.GetPinFromWeb(
                    account,
                    board,
                    repinSettings.IsAutoQueue,
                    TaskType.Repin,
                    Db,
                    LoadService.CancellationTokenSource.Token
                );

                // 2. Fetch pins from board URLs
                var boardUrls = Db.RepinUrlMgr.GetBoardUrls(board.Id, account.Id, TaskType.Pin);
                // Runs only after the keyword fetch has completed; the success alert follows only
                // if both fetches return normally.
                await Pinterest.GetPinsFromBoardUrls(account, board, repinSettings.IsAutoQueue, boardUrls, TaskType.Repin, Db, LoadService.CancellationTokenSource.Token);
                await InvokeService.ShowAlert(Globals.Lang.Term("main.refresh"),Globals.Lang.Term("main.pageRefreshNewDataUpdated"), "success");
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is turned into an info alert; any other exception still passes
                // through the finally block and then propagates to the caller.
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.cancelled"), Globals.Lang.Term("pin.operationCancelled"), "info");
            }
            finally
            {
                // Hiding the overlay and refreshing the page happen on success, cancellation and
                // failure alike.
                LoadService.HideWait();
                AccService.RefreshPage();
            }
        }

        private void MovePageToQueue()
        {
            // Only raises the account service's move notification; the actual moving of pins is
            // handled by whatever listens for it.
            AccService.NotifyClickMove();
        }

        private void NavigateTo(Type pageType)
        {
            NavService.SetPage(pageType);
        }

        /// <summary>
        /// Called from DisposeAsync, since the component implements only IAsyncDisposable and
        /// Blazor calls that.
        /// </summary>
        public void Dispose()
        {
            NavService.OnChangePage -= StateHasChanged;
        }

        private async Task ClearRepins()
        {
            await InvokeService.HideModal("clearAllRepinModal");
            // The selected tab decides which set is deleted: all repins on the results page, only
            // pending ones on the pending page. On any other page no rows are deleted.
            if (NavService.SelectedPage == typeof(Pages.Repin.RepinSearchResults))
            {
                Db.PinMgr.DeletePins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, TaskType.Repin);
            }
            else if (NavService.SelectedPage == typeof(Pages.Repin.RepinPending))
            {
                Db.PinMgr.DeletePendingPins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, TaskType.Repin);
            }
            // Reloading recomputes Globals.TotalCounts so the Total label matches the cleared
            // list.
            LoadRepins();
            NavService.RefreshPage();
            StateHasChanged();
            await InvokeService.HideModal("clearAllRepinModal");
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.cleared"), Globals.Lang.Term("pin.allRepinsClear"), "success");
        }

        /// <summary>
        /// Opens the confirmation modal only when the list behind the current tab holds at least
        /// one record; a null or empty list gets an info alert instead.
        /// </summary>
        public async Task ShowClearAllRepinModal()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (NavService.SelectedPage == typeof(Pages.Repin.RepinSearchResults))
            {
                var repins = Db.PinMgr.GetPins(board.Id, account.Id, TaskType.Repin);
                if (repins == null || repins.Count == 0)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("pin.noRecord"), Globals.Lang.Term("pin.noRepinFound"), "info");
                    return;
                }
            }
            else if (NavService.SelectedPage == typeof(Pages.Repin.RepinPending))
            {
                // The pending tab checks queued pins, matching what DeletePendingPins removes in
                // ClearRepins.
                var pendingRepins = Db.PinMgr.GetQueuedPins(board.Id, account.Id, TaskType.Repin);
                if (pendingRepins == null || pendingRepins.Count == 0)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("pin.noRecord"), Globals.Lang.Term("pin.noPendingRepinsFound"), "info");
                    return;
                }
            }

            await InvokeService.ShowModal("clearAllRepinModal");
            // Pauses 50 ms after asking for the modal before moving focus to it.
            await Task.Delay(50);
            // Focus on the modal root makes its onkeydown handler receive Enter and Escape without
            // a click first.
            if (_deleteRepinModalRef.HasValue)
                await _deleteRepinModalRef.Value.FocusAsync();
        }

        private async Task CancelDeleteRepin()
        {
            await InvokeService.HideModal("clearAllRepinModal");
        }

        /// <summary>
        /// Enter confirms the clear and Escape cancels; all other keys are ignored.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await ClearRepins();
            }
            else if (e.Key == "Escape")
            {
                await CancelDeleteRepin();
            }
        }
        public async ValueTask DisposeAsync()
        {
            // Drops the page-change subscription before the JS call, so the handler is removed
            // even if that call fails.
            Dispose();
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Builds the markup by hand; each sequence number is a fixed literal per source position,
        /// which Blazor's diffing relies on, so numbers must stay unique and unchanged when
        /// elements are edited.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var selectedPage = NavService.SelectedPage;
            var isSearchResults = selectedPage == typeof(Pages.Repin.RepinSearchResults);
            var isPending = selectedPage == typeof(Pages.Repin.RepinPending);
            var isSettings = selectedPage == typeof(Pages.Repin.RepinSettings);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-sec");

            // Tabs
            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "tab-ul");

            builder.OpenElement(4, "li");
            builder.OpenElement(5, "button");
            // The active class is appended only to the tab matching the selected page; the other
            // tabs keep a trailing space instead.
            builder.AddAttribute(6, "class", "btn btn-trasparent " + (isSearchResults ? "active" : ""));
            // Each tab button only sets the page through NavService; the resulting page-change
            // event triggers the rerender that moves the highlight.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(typeof(Pages.Repin.RepinSearchResults))));
            builder.AddContent(8, Globals.Lang.Term("pin.searchResult"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n        ");

            builder.OpenElement(10, "li");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "btn btn-trasparent " + (isPending ? "active" : ""));
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(typeof(Pages.Repin.RepinPending))));
            builder.AddContent(14, Globals.Lang.Term("pin.pendingRepin"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n        ");

            builder.OpenElement(16, "li");
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "btn btn-trasparent " + (isSettings ? "active" : ""));
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(typeof(Pages.Repin.RepinSettings))));
            builder.AddContent(20, Globals.Lang.Term("pin.settings"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Actions for result and pending lists
            if (isSearchResults || isPending)
            {
                // The action bar renders only on the results and pending tabs; the settings tab
                // gets no actions.
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "d-flex gap-3 px-3 align-items-center");
                if (isSearchResults)
                {
                    // The move-to-queue icon is shown only on the results tab, since it acts on
                    // the current page of search results.
                    builder.OpenElement(23, "img");
                    builder.AddAttribute(24, "src", "images/move-black.png");
                    builder.AddAttribute(25, "class", "img-set sidebar-icon cursor-pointer");
                    builder.AddAttribute(26, "alt", "Account Image");
                    builder.AddAttribute(27, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(28, "data-bs-placement", "right");
                    builder.AddAttribute(29, "data-bs-title", Globals.Lang.Term("pin.moveCurrentPagePinsToQueue"));
                    builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MovePageToQueue));
                    builder.CloseElement();
                }
                builder.OpenElement(31, "img");
                builder.AddAttribute(32, "src", "images/refresh-black.png");
                builder.AddAttribute(33, "class", "img-set sidebar-icon cursor-pointer");
                builder.AddAttribute(34, "alt", "Account Image");
                builder.AddAttribute(35, "data-bs-toggle", "tooltip");
                builder.AddAttribute(36, "data-bs-placement", "right");
                builder.AddAttribute(37, "data-bs-title", Globals.Lang.Term("button.refresh"));
                // The refresh handler is async, so the event callback awaits RefreshRepins and
                // rerenders when it finishes.
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshRepins));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(39, "\r\n        ");

                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "tab-right-sec");
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "total-sec");
                builder.AddContent(44, "Total : ");
                // Shows the static count last set by LoadRepins, not Pins.Count directly.
                builder.AddContent(45, Globals.TotalCounts);
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n            ");
                builder.OpenElement(47, "button");
                builder.AddAttribute(48, "class", "btn btn-theme-2 btn-width-200 clear-btn");
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowClearAllRepinModal));
                builder.AddAttribute(50, "data-bs-toggle", "tooltip");
                builder.AddAttribute(51, "data-bs-placement", "right");
                builder.AddAttribute(52, "data-bs-title", Globals.Lang.Term("pin.clearAll"));
                builder.AddMarkupContent(53, "<img src=\"images/bin.png\" width=\"22\" alt=\"Clear\">\r\n                ");
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "clear-txt");
                builder.AddContent(56, Globals.Lang.Term("pin.clearAll"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the outer tab-sec div opened at the start of the tree, after the optional
            // action block.
            builder.CloseElement();
            builder.AddMarkupContent(57, "\r\n\r\n\r\n");

            // Clear all confirmation modal
            builder.OpenElement(58, "div");
            // This id must match the string passed to InvokeService.ShowModal and HideModal.
            builder.AddAttribute(59, "id", "clearAllRepinModal");
            builder.AddAttribute(60, "class", "modal fade");
            // A tabindex of -1 lets the div take programmatic focus through FocusAsync while
            // keeping it out of the keyboard tab order.
            builder.AddAttribute(61, "tabindex", "-1");
            builder.AddAttribute(62, "role", "dialog");
            builder.AddAttribute(63, "aria-hidden", "true");
            builder.AddAttribute(64, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            // Stores the rendered element into _deleteRepinModalRef on each render so that
            // ShowClearAllRepinModal can focus it.
            builder.AddElementReferenceCapture(65, value => _deleteRepinModalRef = value);

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "modal-content");

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "modal-header py-1");
            builder.AddMarkupContent(72, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">\r\n                ");
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(75, "type", "button");
            builder.AddAttribute(76, "data-bs-dismiss", "modal");
            builder.AddAttribute(77, "aria-label", "Close");
            // The header close button and the No button both route to CancelDeleteRepin, alongside
            // Bootstrap's own data-bs-dismiss.
            builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteRepin));
            builder.AddMarkupContent(79, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(80, "\r\n            ");

            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "modal-body");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(85, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">\r\n                    ");
            builder.OpenElement(86, "p");
            builder.AddAttribute(87, "class", "mb-0 modal-para");
            builder.AddContent(88, Globals.Lang.Term("pin.doYouWantToClear"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(89, "\r\n            ");

            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "modal-footer text-end");
            builder.OpenElement(92, "button");
            builder.AddAttribute(93, "type", "button");
            builder.AddAttribute(94, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(95, "data-bs-dismiss", "modal");
            builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteRepin));
            builder.AddContent(97, Globals.Lang.Term("button.no"));
            builder.CloseElement();
            builder.AddMarkupContent(98, "\r\n                ");
            builder.OpenElement(99, "button");
            builder.AddAttribute(100, "type", "button");
            builder.AddAttribute(101, "class", "btn btn-yes m-0");
            // Yes has no data-bs-dismiss, so the modal is closed only by the HideModal calls
            // inside ClearRepins.
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearRepins));
            builder.AddContent(103, Globals.Lang.Term("button.yes"));
            builder.CloseElement();
            builder.CloseElement();

            // These three closes end modal-content, modal-dialog and the modal root, in that
            // order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
