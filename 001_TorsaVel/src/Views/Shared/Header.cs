/*
 * Renders the top navigation bar and a board-management modal for the selected account, building
 * the markup by hand with RenderTreeBuilder. On initialization it subscribes to account and credit
 * change events, loads the account's boards from the local database into AccService, and starts an
 * hourly timer that refreshes the credit count from a remote service. When any boards are
 * selected, the bar shows one tab per board; otherwise it shows a welcome title and a help link.
 * The modal is rendered in both cases and lets the user mark boards as selected, save that
 * selection within a membership-based limit, pull boards from the Pinterest service and create new
 * ones. Board lists and the current board are stored on AccService, so these methods change that
 * shared state rather than fields of their own, and DisposeAsync undoes the subscriptions and
 * stops the timer.
 */
namespace TorsaVel.Views.Shared
{
    using System.Net.Http;
    using System.Threading.Tasks;
    using CommunityToolkit.Maui.Storage;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using Newtonsoft.Json.Linq;
    using TorsaVel.Api;
    using TorsaVel.Classes;
    using TorsaVel.Services;
    using TorsaVel.Update;
    using VelvotiaModels;
    using static VelvotiaModels.BoardManager;
    /// <summary>
    /// Implements only IAsyncDisposable, so the renderer calls DisposeAsync when the component is
    /// removed, and that in turn runs the synchronous Dispose cleanup.
    /// </summary>
    public class Header : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Created in OnInitialized and disposed in Dispose; its callback runs on a thread-pool
        /// thread, not on the renderer's dispatcher.
        /// </summary>
        private Timer _creditsTimer;

        [Inject]
        private Updater Updater { get; set; }

        [Inject]
        private HttpClient HttpClient { get; set; }

        [Inject]
        private VelvotiaAIApi VelvotiaAIApi { get; set; }

        [Inject]
        private Pinterest Pinterest { get; set; }

        [Inject]
        private LoginMgr LoginMgr { get; set; }

        [Inject]
        private AppState AppState { get; set; }

        [Inject]
        private LoadingService LoadService { get; set; }

        [Inject]
        private TaskRunnerService TaskRunnerService { get; set; }

        [Inject]
        private IFileSaver FileSaver { get; set; }

        [Inject]
        private NavigationService NavService { get; set; }

        [Inject]
        private AccountService AccService { get; set; }

        [Inject]
        private NavigationManager Navigator { get; set; }

        [Inject]
        private InvokeService InvokeService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private DBManager Db { get; set; }

        /// <summary>
        /// Bound to the board-name text input through an onchange binder and cleared after a board
        /// is created successfully.
        /// </summary>
        public string BoardName { get; set; } = string.Empty;

        /// <summary>
        /// Bound to the description input the same way as BoardName; it is sent with the name when
        /// a board is created.
        /// </summary>
        public string BoardDescription { get; set; } = string.Empty;

        protected override void OnInitialized()
        {
            // Both handlers stay attached to the injected services until Dispose removes them, so
            // each subscription here needs a matching unsubscription there.
            AccService.OnChange += AccService_OnChange;
            AppState.CreditsChanged += AppState_CreditsChanged;

            // Runs before the first render because BuildRenderTree reads SelectedBoards and
            // CurrentBoard, and the board tabs depend on CurrentBoard being set.
            this.LoadBoards();

            // The first tick comes after 60 minutes, not at start-up, so until then the bar shows
            // whatever AppState.Credits already holds. InvokeAsync moves the refresh onto the
            // renderer's dispatcher, because the timer fires on a pool thread.
            _creditsTimer = new Timer(
                async _ => await InvokeAsync(this.UpdateCredits),
                null,
                TimeSpan.FromMinutes(60),
                TimeSpan.FromMinutes(60));
        }

        private void AccService_OnChange()
        {
            // The event can be raised from any thread, so the re-render is dispatched through
            // InvokeAsync; the returned task is deliberately not awaited.
            _ = InvokeAsync(StateHasChanged);
        }

        private void AppState_CreditsChanged()
        {
            // Same dispatching as the account handler, so a credit change made elsewhere updates
            // the count shown in the bar.
            _ = InvokeAsync(StateHasChanged);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Runs only on the first render, after the tooltip-bearing elements exist in the
                // DOM, so the script is not started again on every re-render.
                await this.JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        private void LoadBoards()
        {
            // Needs AccService.SelectedAccount to be set; both lists are read fresh from the
            // database for that account's Id and replace any in-memory lists along with their
            // unsaved flags.
            AccService.Boards = this.Db.BoardMgr.GetBoards(AccService.SelectedAccount.Id);
            AccService.SelectedBoards = this.Db.BoardMgr.GetSelectedBoards(AccService.SelectedAccount.Id);

            // Matches boards by local Id rather than by reference, because the selected list and
            // the full list can hold different objects for the same board; the set makes each
            // lookup constant-time.
            var selectedBoardIds = new HashSet<int>(AccService.SelectedBoards.Select(b => b.Id));
            foreach (var board in AccService.Boards)
            {
                // Sets the flag on each board in the full list so the modal's checkboxes reflect
                // the saved selection.
                board.IsSelectedBoard = selectedBoardIds.Contains(board.Id);
            }

            // An existing CurrentBoard is kept. A first one is picked only when none is set (or the
            // blank one an account change leaves). The header relies on CurrentBoard being non-null
            // whenever SelectedBoards has items.
            if (AccService.SelectedBoards.Count > 0 && (AccService.CurrentBoard == null || AccService.CurrentBoard.Id == 0))
            {
                AccService.CurrentBoard = AccService.SelectedBoards.First();
            }
        }

        public void SidebarToggle()
        {
            // BuildRenderTree adds the close_icon class to the nav when this flag is false; the
            // notify call lets listeners on AccService react to the toggle.
            Globals.IsSidebarOpen = !Globals.IsSidebarOpen;
            AccService.NotifySidebarToggleChanged();
        }

        /// <summary>
        /// Looks up the board by local Id, which is also the Id the tabs pass in; an unknown Id
        /// does nothing.
        /// </summary>
        private async Task SelectBoard(int boardId)
        {
            Board board = AccService.Boards.Find(x => x.Id == boardId);
            if (board != null)
            {
                AccService.CurrentBoard = board;

                // Hides the modal in case the selection happens while it is open, then returns
                // navigation to the default page for the newly current board.
                await this.InvokeService.HideModal("manageBoardModal");

                this.NavService.ResetToDefaultPage();
            }
        }

        /// <summary>
        /// Reloads from the database first, so checkbox changes left unsaved from an earlier
        /// opening of the modal are discarded.
        /// </summary>
        private async Task OpenManageBoard()
        {
            this.LoadBoards();

            // Only when the account has no stored boards at all are they pulled from the remote
            // service, saved and used as the list; if the remote call also returns none, the modal
            // opens empty.
            if (AccService.Boards.Count == 0)
            {
                List<Board> boards = await this.Pinterest.GetBoards(AccService.SelectedAccount);
                if (boards.Any())
                {
                    this.Db.BoardMgr.SaveBoards(boards);
                    AccService.Boards = boards;
                }
            }

            await this.InvokeService.ShowModal("manageBoardModal");
        }

        private async Task CloseManageBoard()
        {
            await this.InvokeService.HideModal("manageBoardModal");
        }

        private async Task Help()
        {
            await Globals.OpenLinkInBrowser("https://www.youtube.com/playlist?list=PLAYLIST_ID");
        }

        private async Task CreateBoard()
        {
            // An empty name stops the request with a warning before any remote call is made.
            if (string.IsNullOrEmpty(this.BoardName))
            {
                await this.InvokeService.ShowAlert(Globals.Lang.Term("header.alert-boardNameRequired"), Globals.Lang.Term("header.alert-pleaseEnterBoardName"), "warning");
                return;
            }

            // The remote call reports success only as a boolean; no board object comes back, so
            // the new board reaches the list through FetchBoards.
            bool isCreated = await this.Pinterest.CreateBoard(AccService.SelectedAccount, this.BoardName, this.BoardDescription);

            if (isCreated == true)
            {
                await this.InvokeService.ShowAlert(Globals.Lang.Term("header.alert-success"), Globals.Lang.Term("header.alert-boardCreated"), "success");
                await this.FetchBoards();

                // The inputs are cleared only on success, so after an error the user can retry
                // without typing again.
                this.BoardName = string.Empty;
                this.BoardDescription = string.Empty;
            }
            else
            {
                await this.InvokeService.ShowAlert(Globals.Lang.Term("header.alert-error"), Globals.Lang.Term("header.alert-somwthingwentWrong"), "error");
            }
        }

        /// <summary>
        /// Adds only boards not yet stored, checking by remote BoardId and AccountId. For example,
        /// if the remote list has 5 boards and 3 are already stored, 2 are saved and appended.
        /// Existing entries are not updated, and the list is not reloaded, so checkbox flags
        /// already in memory are kept.
        /// </summary>
        private async Task FetchBoards()
        {
            List<Board> boards = await this.Pinterest.GetBoards(AccService.SelectedAccount);
            foreach (Board board in boards)
            {
                if (!this.Db.BoardMgr.IsBoardExisting(board.BoardId, board.AccountId))
                {
                    this.Db.BoardMgr.SaveBoard(board);
                    AccService.Boards.Add(board);
                }
            }
        }

        /// <summary>
        /// A checkbox onchange event carries a bool in e.Value, which the cast relies on.
        /// </summary>
        private void HandleCheckboxChange(ChangeEventArgs e, Board board)
        {
            bool isChecked = (bool)e.Value;

            // Allow selection if it's not already selected
            if (isChecked && !board.IsSelectedBoard)
            {
                // When a box is checked it marks the board as selected, but nothing is written to
                // the database until SaveSelectedBoards runs.
                board.IsSelectedBoard = true;
            }

            // Prevent unselecting if it's already selected
            else if (!isChecked)
            {
                // Both branches leave IsSelectedBoard true, so the in-memory selection can only
                // grow while the modal is open.
                board.IsSelectedBoard = true; // Force it to stay checked
            }
        }

        private async Task SaveSelectedBoards()
        {
            // The limit is checked before anything is hidden or saved; when it blocks, the modal
            // stays open and an upgrade popup explains why.
            bool canProceed = this.CheckBoardsLimit();

            if (!canProceed)
            {
                // Only ELITE and FREE can reach here, because any other level always passes the
                // check; ELITE gets the board-limit message and FREE gets the free-version
                // message.
                if (AppState.UserLevel == AppState.MembershipLevel.ELITE)
                {
                    AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.boardAddLimit"));
                }
                else
                {
                    AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                }

                return;
            }

            // The modal is hidden before the difference is computed, so the "no change" and
            // success alerts show without it.
            await this.InvokeService.HideModal("manageBoardModal");

            // Keeps boards that are flagged but not yet in SelectedBoards, compared by remote
            // BoardId; these are the only boards written to the database.
            List<Board> newlySelected = AccService.Boards.Where(b => b.IsSelectedBoard && !AccService.SelectedBoards.Any(sb => sb.BoardId == b.BoardId)).ToList();

            if (newlySelected.Count == 0)
            {
                await this.InvokeService.ShowAlert(Globals.Lang.Term("header.alert-noChange"), Globals.Lang.Term("header.alert-selectedBoardAlredySaved"), "info");
                return;
            }

            foreach (Board item in newlySelected)
            {
                item.IsSelectedBoard = true;
                // Persists the selection flag for each new board one at a time; boards already
                // saved are not written again.
                this.Db.BoardMgr.UpdateBoardSelection(item);
            }

            // Rebuilt from the full list, so afterward SelectedBoards holds the same objects as
            // Boards.
            AccService.SelectedBoards = AccService.Boards.Where(b => b.IsSelectedBoard).ToList();

            // Same rule as in LoadBoards: a current board is picked only when none is set or its
            // Id is 0, so an existing choice survives the save.
            if ((AccService.CurrentBoard == null || AccService.CurrentBoard.Id == 0) && AccService.SelectedBoards.Count > 0)
            {
                AccService.CurrentBoard = AccService.SelectedBoards.First();
            }

            // Re-renders before the alert is awaited, so the new board tabs appear while the
            // success message is on screen.
            this.StateHasChanged();

            await this.InvokeService.ShowAlert(Globals.Lang.Term("header.alert-success"), Globals.Lang.Term("header.alert-BoardSaved"), "success");
        }

        /// <summary>
        /// The count includes every flagged board, both the ones already saved and the ones just
        /// checked. For ELITE, 9 flagged boards give 9 &lt; 10 and the save goes ahead, while 10
        /// give false. For FREE, the check passes only while no board is flagged.
        /// </summary>
        private bool CheckBoardsLimit()
        {
            bool result = false;

            int selectedCount = AccService.Boards.Where(b => b.IsSelectedBoard).Count();

            switch (AppState.UserLevel)
            {
                case AppState.MembershipLevel.ELITE:
                    if (selectedCount < 10)
                    {
                        result = true;
                    }

                    break;
                case AppState.MembershipLevel.FREE:
                    if (selectedCount < 1)
                    {
                        result = true;
                    }

                    break;
                // Any other membership level has no limit on selected boards.
                default:
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Posts the stored email and pass as a form to the service's getuserinfo endpoint and
        /// copies userInfo.credits into AppState.Credits. This happens only when the HTTP status is
        /// a success and the JSON success field is true; otherwise the credit count is left as it
        /// was.
        /// </summary>
        public async Task UpdateCredits()
        {
                try
                {
                    string requestUrl = Globals.SERVICE_URL + "getuserinfo";
                    FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("email", AppState.Email),
                        new KeyValuePair<string, string>("pass", AppState.Pass)
                    });

                    // A non-success status code is ignored without logging, and the credit count
                    // keeps its previous value.
                    var response = await this.HttpClient.PostAsync(requestUrl, content);
                    if (response.IsSuccessStatusCode)
                    {
                        // Get the response string
                        string responseString = await response.Content.ReadAsStringAsync();

                        // Parse the response string to get the credit value
                        JObject jsonResponse = JObject.Parse(responseString);

                        // The explicit cast requires the success field to convert to bool; if it
                        // can't, the exception goes to the catch below, just like a failed parse
                        // or a missing userInfo.credits value.
                        if (jsonResponse != null && (bool)jsonResponse["success"])
                        {
                            // Extract the credit value
                            AppState.Credits = Convert.ToInt32(jsonResponse["userInfo"]["credits"]);
                        }
                }
                }
                catch (Exception ex)
                {
                    // Every failure, whether from the network, the parse or a conversion, is only
                    // written to the console; no alert is shown and the timer keeps running.
                    Console.WriteLine("Error fetching credit count: " + ex.Message);
                }
        }

        /// <summary>
        /// Called from DisposeAsync. The null-conditional operator covers the case where the timer
        /// was never created.
        /// </summary>
        public void Dispose()
        {
            AccService.OnChange -= AccService_OnChange;
            AppState.CreditsChanged -= AppState_CreditsChanged;
            _creditsTimer?.Dispose();
        }

        public async ValueTask DisposeAsync()
        {
            // Hides any open tooltips before the elements go away, so none stay on screen after
            // the header is removed; Dispose runs after the script call completes.
            await this.JSRuntime.InvokeVoidAsync("hideAllTooltips");
            this.Dispose();
        }

        /// <summary>
        /// The sequence numbers are literal constants tied to each source position, and the
        /// renderer uses them to diff render trees. Loop bodies reuse the same numbers on every
        /// pass, and the two nav branches use separate ranges, 0–56 and 57–83, before the shared
        /// modal starts at 84. Any new element needs its own number that keeps this order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The board-tab layout is used only when at least one board is selected; otherwise the
            // welcome layout is drawn.
            if (AccService.SelectedBoards.Any())
            {
                builder.OpenElement(0, "nav");
                // The close_icon class is added when the sidebar is closed, so toggling the flag
                // and re-rendering changes the bar's styling.
                builder.AddAttribute(1, "class", "navbar top-navbar navbar-light d-flex justify-content-between header-sec p-0 " + (Globals.IsSidebarOpen ? "" : "close_icon"));
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "d-flex align-items-center topbar-title-con top-board-con");

                builder.OpenElement(4, "a");
                builder.AddAttribute(5, "class", "btn border-0");
                builder.AddAttribute(6, "id", "menu-btn");
                builder.AddAttribute(7, "data-bs-toggle", "tooltip");
                builder.AddAttribute(8, "data-bs-placement", "right");
                builder.AddAttribute(9, "data-bs-title", Globals.Lang.Term("header.toggleSidebar"));
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SidebarToggle));
                builder.AddMarkupContent(11, "<i class=\"fas fa-bars\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(12, "\r\n            ");

                builder.OpenElement(13, "ul");
                builder.AddAttribute(14, "class", "board-ul");
                foreach (Board board in AccService.SelectedBoards)
                {
                    builder.OpenElement(15, "li");
                    // Reads CurrentBoard.Id without a null check, relying on LoadBoards and
                    // SaveSelectedBoards having set a current board whenever SelectedBoards has
                    // items; the tab whose Id matches gets the active class.
                    builder.AddAttribute(16, "class", AccService.CurrentBoard.Id == board.Id ? "active" : "");
                    // Each lambda captures that pass's own board variable, since foreach gives a
                    // fresh variable per pass, so each tab selects its own board.
                    builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.SelectBoard(board.Id)));
                    builder.OpenElement(18, "button");
                    builder.AddAttribute(19, "class", "btn btn-trasparent p-0 m-0 board-btn");
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "board-title ");
                    builder.AddContent(22, board.BoardName);
                    builder.CloseElement();
                    builder.AddMarkupContent(23, "\r\n                            ");
                    builder.OpenElement(24, "img");
                    builder.AddAttribute(25, "src", "images/link1.png");
                    builder.AddAttribute(26, "class", "board-link cursor-pointer");
                    builder.AddAttribute(27, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(28, "data-bs-placement", "right");
                    builder.AddAttribute(29, "data-bs-title", Globals.Lang.Term("header.visitBoard"));
                    builder.AddAttribute(30, "alt", "external link");
                    // Stopping propagation keeps a click on the link icon from also reaching the
                    // li handler, so opening the board's URL doesn't switch the current board.
                    builder.AddEventStopPropagationAttribute(31, "onclick", true);
                    builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Globals.OpenLinkInBrowser(board.BoardUrl)));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(33, "\r\n        ");

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "top-right-btn-con");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "pe-md-3 pe-2 d-flex gap-2 align-items-center");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "credit-sec text-white");

                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", "btn btn-theme-dark manage-board-btn");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OpenManageBoard));
                builder.AddAttribute(43, "data-bs-toggle", "tooltip");
                builder.AddAttribute(44, "data-bs-placement", "right");
                builder.AddAttribute(45, "data-bs-title", Globals.Lang.Term("header.manageBoard"));
                builder.AddMarkupContent(46, "<img src=\"images/board-icon1.png\" class=\"manage-icon\" alt=\"manage icon\">\r\n                        ");
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "manage-text");
                builder.AddContent(49, Globals.Lang.Term("header.manageBoard"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(50, "\r\n                    ");

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "credit-sec-count");
                builder.AddMarkupContent(53, "<img src=\"images/credit.png\" class=\"manage-icon\" alt=\"manage icon\">\r\n                        ");
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "manage-text");
                // N0 formats the count with group separators and no decimals in the current
                // culture; for example, 12345 becomes "12,345" in en-US.
                builder.AddContent(56, AppState.Credits.ToString("N0"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Empty state shown when no board is selected: only the sidebar toggle, a welcome
                // title and a help link, with no credit count or manage button.
                builder.OpenElement(57, "nav");
                builder.AddAttribute(58, "class", "navbar top-navbar navbar-light d-flex justify-content-between header-sec  " + (Globals.IsSidebarOpen ? "" : "close_icon"));
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "d-flex align-items-center topbar-title-con");

                builder.OpenElement(61, "a");
                builder.AddAttribute(62, "class", "btn border-0");
                builder.AddAttribute(63, "id", "menu-btn");
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SidebarToggle));
                builder.AddMarkupContent(65, "<i class=\"fas fa-bars\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(66, "\r\n            <img src=\"images/home-page.png\" class=\"me-0\" width=\"30\" alt=\"image\">\r\n            ");

                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "d-flex align-items-start flex-column");
                builder.OpenElement(69, "h4");
                builder.AddAttribute(70, "class", "m-0 ms-2 page-title");
                builder.AddContent(71, Globals.Lang.Term("header.welcomeToVelvotia"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(72, "\r\n        ");

                builder.OpenElement(73, "div");
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "pe-md-3 pe-2 d-flex gap-2 align-items-center");
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "credit-sec text-white");
                builder.OpenElement(78, "a");
                builder.AddAttribute(79, "href", "#");
                builder.AddAttribute(80, "class", "text-decoration-none text-white");
                // The href is "#" and the real action is the Help handler, which opens the link in
                // the system browser through Globals.
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Help));
                builder.AddMarkupContent(82, "<img src=\"images/question.png\" alt=\"image\">  ");
                builder.AddContent(83, Globals.Lang.Term("header.help"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // Rendered whatever the branch above, so OpenManageBoard can open it even when no
            // board is selected yet; its id must match the "manageBoardModal" string passed to
            // ShowModal and HideModal.
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "modal fade show modal-theme");
            builder.AddAttribute(86, "data-bs-backdrop", "static");
            builder.AddAttribute(87, "data-bs-keyboard", "false");
            builder.AddAttribute(88, "id", "manageBoardModal");
            builder.AddAttribute(89, "tabindex", "-1");
            builder.AddAttribute(90, "aria-labelledby", "manageBoardLabel");
            builder.AddAttribute(91, "aria-hidden", "true");
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "modal-dialog modal-dialog-centered modal-lg");
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "modal-content");

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "modal-header py-1");
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "d-flex gap-2 align-items-center gap-1");
            builder.AddMarkupContent(100, "<img src=\"images/app-icon.png\" width=\"50\" alt=\"image\">\r\n                    ");
            builder.OpenElement(101, "h5");
            builder.AddAttribute(102, "class", "mb-0");
            builder.AddContent(103, Globals.Lang.Term("header.manageBoard"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(104, "\r\n                ");
            builder.OpenElement(105, "button");
            builder.AddAttribute(106, "type", "button");
            builder.AddAttribute(107, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(108, "data-bs-dismiss", "modal");
            builder.AddAttribute(109, "aria-label", "Close");
            builder.OpenElement(110, "img");
            builder.AddAttribute(111, "src", "images/close-dark.png");
            builder.AddAttribute(112, "width", "18");
            builder.AddAttribute(113, "alt", "image");
            // The image calls CloseManageBoard, while the surrounding button also carries
            // data-bs-dismiss, so the modal is closed both through InvokeService and by the page's
            // own dismiss attribute.
            builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.CloseManageBoard));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(115, "\r\n            \r\n            ");

            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "modal-body");
            builder.OpenElement(118, "p");
            builder.AddAttribute(119, "class", "mb-0 modal-para-top fw-600");
            builder.AddContent(120, Globals.Lang.Term("header.selectCreateAndDisplay"));
            builder.CloseElement();
            builder.AddMarkupContent(121, "\r\n                ");
            builder.OpenElement(122, "p");
            builder.AddAttribute(123, "class", "para-con-top text-gray mb-2");
            builder.AddContent(124, Globals.Lang.Term("header.manageAllBoards"));
            builder.CloseElement();
            builder.AddMarkupContent(125, "\r\n                ");

            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "mdoal-form-con");
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "row");

            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "col-lg-6");
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "modal-check-con-sec");
            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "modal-check-con");
            if (AccService.Boards.Any())
            {
                foreach (Board board in AccService.Boards)
                {
                    // Built from the local Id so that each label's for attribute points at its own
                    // checkbox.
                    string checkboxId = "board_" + board.Id.ToString();

                    builder.OpenElement(136, "div");
                    builder.AddAttribute(137, "class", "modal-form-int-con flex-row mb-2");
                    builder.OpenElement(138, "input");
                    builder.AddAttribute(139, "class", "form-check-input cust-check-input " + (board.IsSelectedBoard ? "selected-board" : ""));
                    builder.AddAttribute(140, "type", "checkbox");
                    builder.AddAttribute(141, "id", checkboxId);
                    // Checked, disabled and the highlight classes all follow IsSelectedBoard, so
                    // once a box is checked and the modal re-renders, that box can't be changed
                    // again.
                    builder.AddAttribute(142, "checked", board.IsSelectedBoard);
                    builder.AddAttribute(143, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => this.HandleCheckboxChange(e, board)));
                    builder.AddAttribute(144, "disabled", board.IsSelectedBoard);
                    builder.CloseElement();
                    builder.AddMarkupContent(145, "\r\n                                                ");
                    builder.OpenElement(146, "label");
                    builder.AddAttribute(147, "class", board.IsSelectedBoard ? "selected-board-label" : "");
                    builder.AddAttribute(148, "for", checkboxId);
                    builder.AddContent(149, board.BoardName);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(150, "\r\n                            ");

            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "modal-form-int-con mt-2");
            builder.OpenElement(153, "button");
            builder.AddAttribute(154, "class", "btn btn-theme-2 btn-width-200 clear-btn");
            // Saves the flagged boards through SaveSelectedBoards, which applies the membership
            // limit first.
            builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.SaveSelectedBoards));
            builder.AddMarkupContent(156, "<img src=\"images/save-icon.png\" width=\"22\" alt=\"image\">\r\n                                    ");
            builder.OpenElement(157, "span");
            builder.AddAttribute(158, "class", "clear-txt");
            builder.AddContent(159, Globals.Lang.Term("button.submit"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(160, "\r\n                                ");
            builder.OpenElement(161, "button");
            builder.AddAttribute(162, "class", "btn btn-theme-2 btn-width-200 clear-btn");
            // Pulls remote boards and appends only those not yet stored, leaving the current
            // checkbox state alone.
            builder.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.FetchBoards));
            builder.AddMarkupContent(164, "<img src=\"images/refresh.png\" width=\"22\" alt=\"image\">\r\n                                    ");
            builder.OpenElement(165, "span");
            builder.AddAttribute(166, "class", "clear-txt");
            builder.AddContent(167, Globals.Lang.Term("header.fetchBoard"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(168, "\r\n                        ");

            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "col-lg-6 mt-lg-0 mt-2");
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "h-200");

            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "modal-form-int-con flex-column gap-0 align-items-start justify-content-start mb-lg-3 mb-2");
            builder.OpenElement(175, "label");
            builder.AddContent(176, Globals.Lang.Term("header.boardName"));
            builder.CloseElement();
            builder.AddMarkupContent(177, "\r\n                                    ");
            builder.OpenElement(178, "input");
            builder.AddAttribute(179, "type", "text");
            builder.AddAttribute(180, "class", "form-control modal-cust-form");
            builder.AddAttribute(181, "value", BindConverter.FormatValue(this.BoardName));
            // CreateBinder on onchange updates BoardName when the browser fires change, usually on
            // blur, not on each keystroke.
            builder.AddAttribute(182, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => this.BoardName = value, this.BoardName));
            // Marks value as an attribute the browser itself changes, so the renderer's diff keeps
            // the typed text and the bound field in line.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(183, "\r\n                                ");

            builder.OpenElement(184, "div");
            builder.AddAttribute(185, "class", "modal-form-int-con flex-column gap-0 align-items-start justify-content-start");
            builder.OpenElement(186, "label");
            builder.AddContent(187, Globals.Lang.Term("header.description"));
            builder.CloseElement();
            builder.AddMarkupContent(188, "\r\n                                    ");
            builder.OpenElement(189, "input");
            builder.AddAttribute(190, "type", "text");
            builder.AddAttribute(191, "class", "form-control modal-cust-form");
            builder.AddAttribute(192, "value", BindConverter.FormatValue(this.BoardDescription));
            // Same binding as the name field, here for BoardDescription.
            builder.AddAttribute(193, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => this.BoardDescription = value, this.BoardDescription));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(194, "\r\n                            ");

            builder.OpenElement(195, "div");
            builder.AddAttribute(196, "class", "modal-form-int-con justify-content-end mt-3");
            builder.OpenElement(197, "button");
            builder.AddAttribute(198, "class", "btn btn-theme-2 btn-width-200 clear-btn");
            // Creates the board from the two bound fields; success triggers FetchBoards so the new
            // board shows up in the checkbox list.
            builder.AddAttribute(199, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.CreateBoard));
            builder.AddMarkupContent(200, "<img src=\"images/board-icon1.png\" width=\"22\" alt=\"image\">\r\n                                    ");
            builder.OpenElement(201, "span");
            builder.AddAttribute(202, "class", "clear-txt");
            builder.AddContent(203, Globals.Lang.Term("header.createBoard"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
