/*
 * Shows the selected account's queued follow-board tasks one page at a time, with a button to
 * follow each board and a button to hide it. LoadFollowBoards reloads the full queue from the
 * database, clamps the current page and slices the visible page. It runs on start, after every
 * follow attempt, after a confirmed delete and whenever the navigation service raises
 * OnClearRecords. A successful follow marks the queued row as posted and hidden and saves a
 * matching unfollow record. Deleting goes through a modal that answers Enter and Escape, and only
 * sets IsHide on the row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using VelvotiaModels;
using TorsaVel.Classes;
using Microsoft.JSInterop;
namespace TorsaVel.Views.Pages.FollowBoard
{
    using static VelvotiaModels.FollowBoardManager;

    /// <summary>
    /// Implements IAsyncDisposable so the OnClearRecords subscription made in OnInitialized can be
    /// removed and open tooltips hidden when the page goes away.
    /// </summary>
    public class FlwBoardsPending : ComponentBase, IAsyncDisposable
    {
        [Inject] private TorsaVel.Update.Updater Updater { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private TorsaVel.Api.VelvotiaAIApi VelvotiaAIApi { get; set; }
        [Inject] private TorsaVel.Api.Pinterest Pinterest { get; set; }
        [Inject] private TorsaVel.Classes.LoginMgr LoginMgr { get; set; }
        [Inject] TorsaVel.Classes.AppState AppState { get; set; }
        [Inject] private TorsaVel.Services.LoadingService LoadService { get; set; }
        [Inject] private TaskRunnerService TaskRunnerService { get; set; }
        [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; }
        [Inject] private TorsaVel.Services.NavigationService NavService { get; set; }
        [Inject] private TorsaVel.Services.AccountService AccService { get; set; }
        [Inject] private NavigationManager Navigator { get; set; }
        [Inject] private TorsaVel.Services.InvokeService InvokeService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private VelvotiaModels.DBManager Db { get; set; }

        /// <summary>
        /// Full queue for the selected account as last read from the database. Counts and page
        /// totals are computed from this list, not from the page slice.
        /// </summary>
        public List<FollowBoard> QueuedFollowboard { get; set; } = new List<FollowBoard>();
        /// <summary>
        /// Slice of QueuedFollowboard for CurrentPage, rebuilt by UpdatePagedData. BuildRenderTree
        /// only iterates this list.
        /// </summary>
        public List<FollowBoard> PagedFollowBoards { get; set; } = new List<FollowBoard>();
        /// <summary>
        /// Board waiting for delete confirmation. It starts as an empty instance and is set to null
        /// after the modal is confirmed or cancelled.
        /// </summary>
        private FollowBoard _selectedBoard = new FollowBoard();
        private FollowBoard _BoardToDelete = null;
        /// <summary>
        /// Filled by the element reference capture on the modal div during rendering, so it has no
        /// value until the first render completes.
        /// </summary>
        private ElementReference? _deleteFollowBoardModalRef;


        // Pagination fields
        private int CurrentPage = 1;
        /// <summary>
        /// Number of rows per page. Changing it goes through PageSize, which returns to page 1 so
        /// the current page can't point past the new page count.
        /// </summary>
        private int _pageSize = 50;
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
        /// Ceiling of count over page size. For example 120 boards with 50 per page gives 2.4,
        /// rounded up to 3 pages, and an empty queue gives 0 pages.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)QueuedFollowboard.Count / PageSize);
        protected override void OnInitialized()
        {
            // Lets other parts of the app force this page to reload. The handler is detached again
            // in DisposeAsync.
            NavService.OnClearRecords += NavService_OnUpdatePage;
            LoadFollowBoards();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only on the first render, so the tooltip setup script is not called again on every
            // re-render.
            if (firstRender)
            {
                // Call the Bootstrap tooltip initialization only once.
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        /// <summary>
        /// The event does not arrive through a component callback, so no render is scheduled
        /// automatically. StateHasChanged is called after reloading so the new list shows.
        /// </summary>
        private void NavService_OnUpdatePage()
        {
            LoadFollowBoards();
            StateHasChanged();
        }

        #region Function to load follow boards
        /// <summary>
        /// Reads the queue again, publishes its size in Globals.TotalCounts and keeps the current
        /// page in range before slicing.
        /// </summary>
        private void LoadFollowBoards()
        {
            QueuedFollowboard = Db.FollowBoardMgr.GetQueuedFollowBoards(AccService.SelectedAccount.Id, DBGlobals.TaskType.Follow);
            Globals.TotalCounts = QueuedFollowboard.Count;
            // When the queue shrinks, CurrentPage is pulled back to the last page. For example,
            // 101 boards leave page 3 valid, but after one is hidden 100 boards give 2 pages and
            // CurrentPage becomes 2. On an empty queue TotalPages is 0 and the page is left as it
            // is, so the slice is simply empty.
            if (CurrentPage > TotalPages && TotalPages > 0)
                CurrentPage = TotalPages;
            UpdatePagedData();
            // Raised after every reload so other listeners on the navigation service can react to
            // the new counts.
            NavService.NotifyPageChange();
        }
        #endregion

        #region Function to follow a board
        /// <summary>
        /// Runs one follow attempt for a board from the list. It checks the feature allowance
        /// first, then the board and account, then waits a short random time before calling the
        /// follow API. The finally block runs on every path, including the early return for a
        /// disallowed feature. It hides the wait overlay, reloads the queue and re-renders, which
        /// this method must do itself because the button handler starts it without awaiting.
        /// </summary>
        public async Task FollowBoardNow(FollowBoard board)
        {
            try
            {
                var featureAllowed = await Globals.IsFeatureAllowed("followBoard", 1, AppState, Db);
                // A refused feature shows the upgrade popup and returns. The finally block below
                // still hides the wait overlay and reloads the list.
                if (!featureAllowed)
                {
                    AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                    return;
                }
                if (board == null) throw new ArgumentNullException(nameof(board));
                // A missing selected account becomes an exception whose message is the localized
                // prompt, so the catch block shows it in the error alert.
                var account = AccService.SelectedAccount ?? throw new Exception(Globals.Lang.Term("followBoard.alert-pleaseSelectAccountFrist"));
                LoadService.ShowWait(Globals.Lang.Term("followBoard.alert-followingBoard"), Globals.Lang.Term("followBoard.alert-pleaseWait"), false);
                // Random.Next excludes its upper bound, so the pause before the request is 1000 to
                // 2999 milliseconds.
                await Task.Delay(new Random().Next(1000, 3000));
                var (success, message) = await Pinterest.FollowBoardAsync(account, board);

                // A false result with a message is shown as an error without touching the stored
                // row, so the board stays queued.
                if (success)
                {
                    board.PostedOn = DateTime.Now;
                    board.IsPosted = true;
                    // IsHide together with IsPosted takes the row off this page.
                    // GetQueuedFollowBoards is expected to return only rows that are not hidden,
                    // and the reload in finally then drops it.
                    board.IsHide = true;
                    board.IsError = false;
                    board.ErrorName = string.Empty;
                    Db.FollowBoardMgr.UpdateFollowBoard(board);
                    // Saved only after the follow row is updated, so the unfollow record exists
                    // only for boards that were followed successfully.
                    UpdateUnfollowBoard(board, account.Id);
                    await InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-success"), $"Now following {board.BoardName}", "success");
                }
                else
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-error"), $"Failed to follow: {message}", "error");
                }
            }
            catch (Exception ex)
            {
                // These error fields are set on the in-memory object only, with no call to
                // UpdateFollowBoard. The reload in finally replaces the list with what is in the
                // database.
                board.IsError = true;
                board.ErrorName = ex.Message;
                await InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-error"), $"Failed to follow: {ex.Message}", "error");
            }
            finally
            {
                LoadService.HideWait();
                LoadFollowBoards();
                StateHasChanged();
            }
        }
        /// <summary>
        /// Copies the followed board into a new unfollow record for the same account, typed as an
        /// Unfollow task and not hidden. The board's url fills both CreatorUrl and Url, and
        /// FollowBoardId becomes UnfollowBoardId. CreatedDate takes the collection time as text,
        /// and CollectedOn is stamped with the current time.
        /// </summary>
        private void UpdateUnfollowBoard(FollowBoard followBoard, int accountId)
        {
            var unfollowBoard = new VelvotiaModels.UnfollowBoardManager.UnfollowBoard
            {
                AccountId = accountId,
                Name = followBoard.BoardName,
                CreatorUrl = followBoard.url,
                UnfollowBoardId = followBoard.FollowBoardId,
                CreatorFirstName = followBoard.CreatorName,
                ImageThumbnail = followBoard.ImageThumbnail,
                PinCount = followBoard.PinCount,
                Privacy = followBoard.Privacy,
                CreatedDate = followBoard.CollectedOn.ToString(),
                CreatorUserName = followBoard.CreatorUsername,
                Type = DBGlobals.TaskType.Unfollow,
                CollectedOn = DateTime.Now,
                IsHide = false,
                BoardId = followBoard.BoardId,
                Url = followBoard.url,
            };
            Db.UnfollowBoardMgr.SaveUnfollowBoard(unfollowBoard);
        }
        #endregion

        #region Function to delete a board
        /// <summary>
        /// Soft delete: the row is kept and only flagged hidden. The return value is the update
        /// method's result, and callers treat any value above zero as success.
        /// </summary>
        private int DeleteBoard(FollowBoard board)
        {
            board.IsHide = true;
            return Db.FollowBoardMgr.UpdateFollowBoard(board);
        }

        #endregion

        #region Delete FollowBoard Logic
        /// <summary>
        /// Remembers the board before opening the modal, so the Yes button and the Enter key act on
        /// it. The 50 ms pause gives the modal time to show before focus is moved to its div, so
        /// the div's onkeydown handler receives Enter and Escape.
        /// </summary>
        public async Task ShowDeleteFollowBoardModal(FollowBoard board)
        {
            _selectedBoard = board;
            await InvokeService.ShowModal("deleteFollowBoardModal");
            await Task.Delay(50);
            // Focus the modal element so it can capture key events.
            if (_deleteFollowBoardModalRef.HasValue)
            {
                await _deleteFollowBoardModalRef.Value.FocusAsync();
            }
        }
        /// <summary>
        /// The modal is hidden before anything else, so it closes even when no board is selected or
        /// the update fails. A result of zero or less shows the failure alert and leaves the list
        /// unchanged.
        /// </summary>
        private async Task ConfirmDeleteFollowBoard()
        {
            await InvokeService.HideModal("deleteFollowBoardModal");
            if (_selectedBoard == null)
                return;
            var delete = DeleteBoard(_selectedBoard);
            if (delete > 0)
            {
                // Reloaded only on success. This also clamps the page if hiding the board emptied
                // the last page.
                LoadFollowBoards();
                await InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-deleted"), Globals.Lang.Term("followBoard.alert-boardDeleted"), "success");
            }
            else
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-error"), Globals.Lang.Term("followBoard.alert-failedTodelete"), "error");
            }
            // Cleared after either outcome, so a later Enter press can't hide the same board again
            // without reopening the modal.
            _selectedBoard = null;
        }
        private async Task CancelDeleteFollowBoard()
        {
            await InvokeService.HideModal("deleteFollowBoardModal");
            _selectedBoard = null;
        }
        /// <summary>
        /// Attached to the modal div itself, so it only sees keys while focus is inside the modal,
        /// which ShowDeleteFollowBoardModal arranges. Other keys are ignored.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await ConfirmDeleteFollowBoard();
            }
            else if (e.Key == "Escape")
            {
                await CancelDeleteFollowBoard();
            }
        }
        #endregion

        #region Pagination Methods
        /// <summary>
        /// Skips whole pages before CurrentPage and takes up to one page. For example, page 3 with
        /// 50 per page skips 100 and takes rows 101 to 150, or fewer if the queue is shorter.
        /// </summary>
        private void UpdatePagedData()
        {
            PagedFollowBoards = QueuedFollowboard.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();
        }

        /// <summary>
        /// The guard keeps CurrentPage at 1 or above. The disabled class on the Previous button is
        /// only styling, so this check is what stops the move.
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
        /// The guard stops at the last page. When TotalPages is 0, nothing moves.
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
        /// Out-of-range requests are ignored, so the numbered buttons can't leave CurrentPage
        /// outside 1 to TotalPages.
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
        /// <summary>
        /// Detaching the handler keeps the navigation service from calling back into the page after
        /// disposal.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            NavService.OnClearRecords -= NavService_OnUpdatePage;
            // Hide tooltips before disposing.
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Called from the row buttons before a follow or delete starts, so a tooltip left on a
        /// clicked button doesn't stay on screen.
        /// </summary>
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        #region Markup
        /// <summary>
        /// Builds the markup by hand. It renders one card per board in PagedFollowBoards, or an
        /// empty-state message, then the pager when there are rows, then the delete modal. The
        /// modal is rendered outside the scroll container and always exists, so ShowModal and the
        /// element reference can find it. The same sequence numbers repeat for every board in the
        /// loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Computed once per render, so the card list and the pager below always agree on
            // whether there are rows to show.
            var hasBoards = PagedFollowBoards != null && PagedFollowBoards.Any();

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
            if (hasBoards)
            {
                foreach (var board in PagedFollowBoards)
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");

                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "src", board.ImageThumbnail);
                    builder.AddAttribute(14, "class", "search-img mx-auto");
                    builder.AddAttribute(15, "alt", "image");
                    // The board's url is appended to the site root and opened in the external
                    // browser when the thumbnail is clicked.
                    builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await Globals.OpenLinkInBrowser("https://pinterest.com" + board.url)));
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
                    builder.AddContent(27, board.BoardName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "mb-1 search-con");
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "search-title");
                    builder.AddContent(33, Globals.Lang.Term("followBoard.creatorName"));
                    builder.CloseElement();
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "search-con");
                    builder.AddContent(37, board.CreatorName);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "mb-1 search-con");
                    // This label is fixed markup, so it is not translated like the other field
                    // titles.
                    builder.AddMarkupContent(41, "<div class=\"search-title\">Pins</div>");
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "search-con");
                    builder.AddContent(44, board.PinCount.ToString());
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "mb-0 search-con");
                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "search-title");
                    builder.AddContent(50, Globals.Lang.Term("followBoard.collectedOn"));
                    builder.AddContent(51, ": ");
                    builder.CloseElement();
                    builder.OpenElement(53, "div");
                    builder.AddAttribute(54, "class", "search-con");
                    // Formatted as a short month, a two-digit day and a four-digit year.
                    builder.AddContent(55, board.CollectedOn.ToString("MMM dd, yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(57, "div");
                    builder.AddAttribute(58, "class", "mb-2 search-con");
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "search-title");
                    builder.AddContent(61, Globals.Lang.Term("followBoard.privacy"));
                    builder.CloseElement();
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "search-con");
                    builder.AddContent(65, board.Privacy);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "d-flex gap-1 mt-2 align-items-center flex-wrap");

                    builder.OpenElement(69, "button");
                    builder.AddAttribute(70, "class", "btn btn-theme-3 btn-width-200");
                    // The lambda discards both tasks, so HideTooltips and FollowBoardNow run
                    // together and the callback returns before the follow finishes. FollowBoardNow
                    // re-renders the page itself when it ends. The board variable is the foreach
                    // variable, so each button keeps its own board.
                    builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        _ = FollowBoardNow(board);
                    }));
                    builder.AddAttribute(72, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(73, "data-bs-placement", "right");
                    builder.AddAttribute(74, "data-bs-title", Globals.Lang.Term("button.followNow"));
                    builder.AddMarkupContent(75, "<img src=\"images/follow.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(76, Globals.Lang.Term("button.followNow"));
                    builder.CloseElement();

                    builder.OpenElement(78, "button");
                    builder.AddAttribute(79, "class", "btn btn-theme-2 btn-width-200");
                    builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        // Also started without awaiting. The modal opens and takes focus while the
                        // click callback has already returned.
                        _ = ShowDeleteFollowBoardModal(board);
                    }));
                    builder.AddAttribute(81, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(82, "data-bs-placement", "right");
                    builder.AddAttribute(83, "data-bs-title", Globals.Lang.Term("button.delete"));
                    builder.AddMarkupContent(84, "<img src=\"images/bin.png\" width=\"22\" alt=\"image\">");
                    builder.AddContent(85, Globals.Lang.Term("button.delete"));
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "container");
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "row justify-content-between");
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "col-md-12 text-center my-5");
                builder.AddMarkupContent(92, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\">");
                builder.OpenElement(93, "p");
                builder.AddAttribute(94, "class", "text-muted");
                builder.AddAttribute(95, "style", "font-size: 24px;");
                builder.AddContent(96, Globals.Lang.Term("followBoard.noResultPending"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The pager is skipped for an empty queue, which also avoids showing "Showing 1 to 0
            // of 0".
            if (hasBoards)
            {
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");

                builder.OpenElement(99, "div");
                builder.OpenElement(100, "label");
                builder.AddAttribute(101, "class", "showing-tb-no fw-500");
                builder.AddContent(102, "Showing ");
                // First and last row numbers on the current page. For example, 120 boards on page
                // 3 with 50 per page show 101 to 120, because the upper value is capped at the
                // queue size.
                builder.AddContent(103, (CurrentPage - 1) * PageSize + 1);
                builder.AddContent(104, " to ");
                builder.AddContent(105, Math.Min(CurrentPage * PageSize, QueuedFollowboard.Count));
                builder.AddContent(106, " of ");
                builder.AddContent(107, QueuedFollowboard.Count);
                builder.AddContent(108, " entries");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "paging-sec");

                builder.OpenElement(112, "button");
                // The disabled class only changes the look. PreviousPage still receives clicks and
                // ignores them on page 1.
                builder.AddAttribute(113, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
                builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                builder.AddContent(115, Globals.Lang.Term("button.previous"));
                builder.CloseElement();

                // With three pages or fewer, every page number is listed.
                if (TotalPages <= 3)
                {
                    for (int i = 1; i <= TotalPages; i++)
                    {
                        var page = i;
                        builder.OpenElement(116, "button");
                        builder.AddAttribute(117, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(119, page);
                        builder.CloseElement();
                    }
                }
                else
                {
                    // With more than three pages, the first and last pages are always shown, plus
                    // a window around the current page and ellipsis buttons for the gaps. For
                    // example, 10 pages on page 5 show 1 … 4 5 6 … 10, on page 1 they show 1 2 …
                    // 10, and on page 10 they show 1 … 9 10.
                    builder.OpenElement(120, "button");
                    builder.AddAttribute(121, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(1)));
                    builder.AddMarkupContent(123, "1");
                    builder.CloseElement();

                    if (CurrentPage > 2)
                    {
                        builder.AddMarkupContent(124, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    // The window runs from one below to one above the current page, clipped to
                    // between page 2 and the page before last, so it never repeats the first or
                    // last button.
                    for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                    {
                        var page = i;
                        builder.OpenElement(125, "button");
                        builder.AddAttribute(126, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(128, page);
                        builder.CloseElement();
                    }

                    // The trailing ellipsis appears only when the current page is at least two
                    // pages before the last.
                    if (CurrentPage < TotalPages - 1)
                    {
                        builder.AddMarkupContent(129, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    builder.OpenElement(130, "button");
                    builder.AddAttribute(131, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                    builder.AddContent(133, TotalPages);
                    builder.CloseElement();
                }

                builder.OpenElement(134, "button");
                // As with Previous, the disabled class is cosmetic and NextPage does the real
                // bounds check. With a single page, both Previous and Next look disabled.
                builder.AddAttribute(135, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
                builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                builder.AddContent(137, Globals.Lang.Term("button.next"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // tabindex -1 lets the div take focus from code without entering the tab order. That
            // focus is what routes key presses to HandleDeleteModalKeyDown.
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "id", "deleteFollowBoardModal");
            builder.AddAttribute(141, "class", "modal fade");
            builder.AddAttribute(142, "tabindex", "-1");
            builder.AddAttribute(143, "role", "dialog");
            builder.AddAttribute(144, "aria-hidden", "true");
            builder.AddAttribute(145, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            // Captures the modal div so ShowDeleteFollowBoardModal can focus it. The value is set
            // on every render.
            builder.AddElementReferenceCapture(146, value => _deleteFollowBoardModalRef = value);

            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "modal-content");

            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "modal-header py-1");
            builder.AddMarkupContent(153, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">");
            builder.OpenElement(154, "button");
            builder.AddAttribute(155, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(156, "type", "button");
            builder.AddAttribute(157, "data-bs-dismiss", "modal");
            builder.AddAttribute(158, "aria-label", "Close");
            // Both close buttons also carry the Bootstrap data-bs-dismiss attribute. The onclick
            // handler additionally clears the selected board, so a later Enter press can't delete
            // it.
            builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowBoard));
            builder.AddMarkupContent(160, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "modal-body");
            builder.OpenElement(164, "div");
            builder.AddAttribute(165, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(166, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">");
            builder.OpenElement(167, "p");
            builder.AddAttribute(168, "class", "mb-0 modal-para");
            builder.AddContent(169, Globals.Lang.Term("followBoard.doYouWantToDeleteThisBoard"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "modal-footer text-end");
            builder.OpenElement(173, "button");
            builder.AddAttribute(174, "type", "button");
            builder.AddAttribute(175, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(176, "data-bs-dismiss", "modal");
            builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowBoard));
            builder.AddContent(178, Globals.Lang.Term("button.no"));
            builder.CloseElement();
            builder.OpenElement(180, "button");
            builder.AddAttribute(181, "type", "button");
            builder.AddAttribute(182, "class", "btn btn-yes m-0");
            // The Yes button has no data-bs-dismiss attribute. The modal is closed by
            // ConfirmDeleteFollowBoard through InvokeService.HideModal.
            builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteFollowBoard));
            builder.AddContent(184, Globals.Lang.Term("button.yes"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion
    }
}
