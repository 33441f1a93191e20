/*
 * Shows the follow-board search results for the selected account as a paged list. Each result can
 * be followed at once, moved to the queue or hidden after a confirmation dialog. LoadFollowBoards
 * is the single refresh path: it reads the records from Db, publishes the count, keeps CurrentPage
 * in range and rebuilds PagedFollowBoards, which is the only list BuildRenderTree draws. Handlers
 * for NavService and AccService events are attached in OnInitialized and removed in Dispose, and
 * they reload the list from outside the page. The delete flow is split across calls:
 * ShowDeleteFollowBoardModal stores _selectedBoard, and ConfirmDeleteFollowBoard or
 * CancelDeleteFollowBoard later consume and clear it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.FollowBoardManager;

namespace TorsaVel.Views.Pages.FollowBoard;
public class FlwBoardSearchResults : ComponentBase, IDisposable, IAsyncDisposable
{
    #region "Fields and Properties"
    // Auto injected services
    [Inject] Updater Updater { get; set; }
    [Inject] HttpClient HttpClient { get; set; }
    [Inject] VelvotiaAIApi VelvotiaAIApi { get; set; }
    [Inject] Pinterest Pinterest { get; set; }
    [Inject] LoginMgr LoginMgr { get; set; }
    [Inject] AppState AppState { get; set; }
    [Inject] LoadingService LoadService { get; set; }
    [Inject] TaskRunnerService TaskRunnerService { get; set; }
    [Inject] CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; }
    [Inject] NavigationService NavService { get; set; }
    [Inject] AccountService AccService { get; set; }
    [Inject] NavigationManager Navigator { get; set; }
    [Inject] InvokeService InvokeService { get; set; }
    [Inject] IJSRuntime JSRuntime { get; set; }
    [Inject] DBManager Db { get; set; }



    /// <summary>
    /// Every follow-board record returned for the selected account; pagination slices this list and
    /// TotalPages is derived from its count.
    /// </summary>
    public List<VelvotiaModels.FollowBoardManager.FollowBoard> FollowB { get; set; } = new List<VelvotiaModels.FollowBoardManager.FollowBoard>();

    /// <summary>
    /// The slice of FollowB for CurrentPage. It is the only collection rendered and the one
    /// MoveCurrPageToQueue walks, so it must be rebuilt through UpdatePagedData whenever FollowB,
    /// CurrentPage or PageSize changes.
    /// </summary>
    public List<VelvotiaModels.FollowBoardManager.FollowBoard> PagedFollowBoards { get; set; } = new List<VelvotiaModels.FollowBoardManager.FollowBoard>();

    /// <summary>
    /// Board chosen for deletion, held between opening the confirm dialog and the Yes/No choice; it
    /// is set to null once either choice is handled.
    /// </summary>
    private VelvotiaModels.FollowBoardManager.FollowBoard _selectedBoard = new VelvotiaModels.FollowBoardManager.FollowBoard();
    private int CurrentPage = 1;
    private int _pageSize = 50;
    /// <summary>
    /// Captured in BuildRenderTree from the modal's outer div; it stays empty until that element
    /// has rendered once.
    /// </summary>
    public System.Nullable<Microsoft.AspNetCore.Components.ElementReference> _deleteFollowBoardModalRef;

    /// <summary>
    /// Setting a new size jumps back to page 1 and reslices at once, because the old page number
    /// may not exist under the new size.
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
    /// Rounds up so a partial last page still counts, e.g. 120 boards at 50 per page gives
    /// Ceiling(2.4) = 3. With no boards it is 0.
    /// </summary>
    private int TotalPages
    {
        get => (int)Math.Ceiling((double)this.FollowB.Count / PageSize);
    }
    #endregion

    #region "Life Cycle Callbacks"
    /// <summary>
    /// Subscribes to three service events that all end in a reload. Dispose removes exactly these
    /// three, so any new subscription needs a matching removal there. The first load runs
    /// synchronously here, before the first render.
    /// </summary>
    protected override void OnInitialized()
    {
        NavService.OnClearRecords += NavService_OnUpdatePage;
        AccService.OnClickMove += AccService_OnClickMove;
        this.AccService.OnRefreshRecords += HandlePageRefresh;
        LoadFollowBoards();
    }


    /// <summary>
    /// Tooltips are set up once, after the first render, when the data-bs-toggle elements exist in
    /// the DOM.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }

    /// <summary>
    /// Called from outside the render cycle by AccService, so StateHasChanged is needed for the
    /// reload to appear.
    /// </summary>
    private void HandlePageRefresh()
    {
        this.LoadFollowBoards();
        this.StateHasChanged();
    }
    #endregion

    #region "Button Events"
    private void NavService_OnUpdatePage()
    {
        LoadFollowBoards();
        StateHasChanged();
    }


    /// <summary>
    /// Moves the visible page into the queue, but only when NavService.SelectedPage equals the
    /// FlwBrdSearchResults type. Other instances that receive the same event do nothing.
    /// </summary>
    private void AccService_OnClickMove()
    {
        if (NavService.SelectedPage == typeof(FlwBoardSearchResults))
        {
            MoveCurrPageToQueue();
            LoadFollowBoards();
            StateHasChanged();
        }

    }

    /// <summary>
    /// Only the boards on the current page are queued, not all of FollowB. Each board is written
    /// back to Db one at a time.
    /// </summary>
    private void MoveCurrPageToQueue()
    {
        foreach (VelvotiaModels.FollowBoardManager.FollowBoard board in this.PagedFollowBoards)
        {
            board.IsQueued = true;
            Db.FollowBoardMgr.UpdateFollowBoard(board);
        }

    }

    /// <summary>
    /// Reloads from Db and sets the shared Globals.TotalCounts before notifying NavService. If the
    /// list shrank so that CurrentPage is past the end, it clamps to the last page. Example: on
    /// page 3 with 50 per page, a drop to 100 boards makes TotalPages 2 and CurrentPage 2. With
    /// zero boards, CurrentPage is left as is and the slice comes back empty.
    /// </summary>
    private void LoadFollowBoards()
    {
        this.FollowB = Db.FollowBoardMgr.GetFollowBoards(AccService.SelectedAccount.Id, TaskType.FollowBoard);
        Globals.TotalCounts = this.FollowB.Count;
        this.NavService.NotifyPageChange();
        if (CurrentPage > TotalPages && TotalPages > 0)
            CurrentPage = TotalPages;
        UpdatePagedData();
    }



    /// <summary>
    /// The update and reload run before the first await, so when the button handler calls this
    /// without awaiting, the list is already refreshed before the component re-renders.
    /// </summary>
    private async Task AddToQueue(VelvotiaModels.FollowBoardManager.FollowBoard followboard)
    {
        followboard.IsQueued = true;
        Db.FollowBoardMgr.UpdateFollowBoard(followboard);
        this.LoadFollowBoards();
        await this.InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-moved"), Globals.Lang.Term("followBoard.alert-movedToQueue"), "Success");

    }
    #endregion



    #region "Normal Methods"
    /// <summary>
    /// Follows one board through Pinterest and records the outcome. isError and resultOutput
    /// collect the result from the success, failure and exception paths, and the finally block uses
    /// them for the report.
    /// </summary>
    public async Task FollowBoardNow(VelvotiaModels.FollowBoardManager.FollowBoard followBoard)
    {
        bool isError = false;
        string resultOutput = string.Empty;
        try
        {

            // Returning here still runs the finally block, so the board is saved, the list
            // reloaded and a report written with an empty result and isError false.
            if (!await Globals.IsFeatureAllowed("followBoard", 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            if (followBoard == null)
            {
                throw new ArgumentNullException(nameof(followBoard));
            }
            // A missing account becomes an exception with a localized message, which the catch
            // block then shows in the error alert.
            var account = AccService.SelectedAccount ?? throw new Exception(Globals.Lang.Term("followBoard.alert-pleaseSelectAccountFrist"));
            LoadService.ShowWait(Globals.Lang.Term("followBoard.alert-followingBoard"), Globals.Lang.Term("followBoard.alert-pleaseWait"), false);
            (bool isSuccess, string resultMessage) = await Pinterest.FollowBoardAsync(account, followBoard);
            // Set whether or not the follow succeeded; it is persisted in the finally block.
            followBoard.IsHide = true;
            resultOutput = resultMessage;
            if (isSuccess)
            {
                followBoard.PostedOn = DateTime.Now;
                followBoard.IsPosted = true;

                // A successful follow also creates an unfollow-board record for the same account,
                // copied from this board's fields. Its CollectedOn is the current time, while
                // CreatedDate keeps the board's original collection time as a string.
                VelvotiaModels.UnfollowBoardManager.UnfollowBoard unFollowBoard = new()
                {
                    AccountId = account.Id,
                    Name = followBoard.BoardName,
                    CreatorUrl = followBoard.url,
                    UnfollowBoardId = followBoard.FollowBoardId,
                    CreatorFirstName = followBoard.CreatorName,
                    ImageThumbnail = followBoard.ImageThumbnail,
                    PinCount = followBoard.PinCount,
                    Privacy = followBoard.Privacy,
                    CreatedDate = followBoard.CollectedOn.ToString(),
                    CreatorUserName = followBoard.CreatorUsername,
                    Type = TaskType.UnfollowBoard,
                    CollectedOn = DateTime.Now,
                    IsHide = false,
                    BoardId = followBoard.BoardId,
                    Url = followBoard.url,
                };
                Db.UnfollowBoardMgr.SaveUnfollowBoard(unFollowBoard);
                await InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-success"), $"Now following {followBoard.BoardName}", "success");
            }
            else
            {
                // A failure reported by FollowBoardAsync is stored on the board, but no alert is
                // shown on this path; only exceptions show one.
                followBoard.IsError = true;
                followBoard.ErrorName = resultMessage;
                isError = true;
            }
        }
        catch (Exception ex)
        {
            followBoard.IsError = true;
            followBoard.ErrorName = ex.Message;
            resultOutput = ex.Message;
            isError = true;
            await InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-error"), $"Failed to follow: {ex.Message}", "error");
        }
        finally
        {
            // Runs on every path. The wait overlay is closed and the board saved before the
            // reload, so LoadFollowBoards reads the updated flags. The report uses
            // AccService.CurrentBoard and the selected account's full name.
            LoadService.HideWait();
            Db.FollowBoardMgr.UpdateFollowBoard(followBoard);
            this.LoadFollowBoards();
            Db.ReportMgr.SaveReport(resultOutput, this.AccService.SelectedAccount.Id, this.AccService.CurrentBoard.Id, this.AccService.SelectedAccount.FirstName + " " + this.AccService.SelectedAccount.LastName, this.AccService.CurrentBoard.BoardName, TaskType.FollowBoard, isError, followBoard.Id);
        }
    }

    #endregion

    /// <summary>
    /// Hides the board instead of removing the row. The return value is passed on from
    /// UpdateFollowBoard, and ConfirmDeleteFollowBoard treats a value above 0 as success.
    /// </summary>
    private int DeleteBoard(VelvotiaModels.FollowBoardManager.FollowBoard board)
    {
        board.IsHide = true;
        return Db.FollowBoardMgr.UpdateFollowBoard(board);
    }

    /// <summary>
    /// Keyboard handling is bound to the modal div, so focus is moved there after a 50 ms pause
    /// following the show call; Enter and Escape then reach HandleDeleteModalKeyDown. Focus is
    /// skipped if the element reference has not been captured yet.
    /// </summary>
    public async Task ShowDeleteFollowBoardModal(VelvotiaModels.FollowBoardManager.FollowBoard board)
    {
        this._selectedBoard = board;
        await this.InvokeService.ShowModal("deleteFollowBoardModal");
        await Task.Delay(50);
        if (this._deleteFollowBoardModalRef.HasValue)
        {
            await this._deleteFollowBoardModalRef.Value.FocusAsync();
        }
    }

    /// <summary>
    /// The modal is closed first, so it is closed even when no board is selected. On a zero result
    /// the list is not reloaded and an error alert is shown.
    /// </summary>
    private async Task ConfirmDeleteFollowBoard()
    {
        await this.InvokeService.HideModal("deleteFollowBoardModal");

        if (this._selectedBoard == null)
        {
            return;
        }
        
        int result = DeleteBoard(this._selectedBoard);

        if (result > 0)
        {
            this.LoadFollowBoards();
            await this.InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-deleted"), Globals.Lang.Term("followBoard.alert-boardDeleted"), "success");
        }
        else
        {
            await this.InvokeService.ShowAlert(Globals.Lang.Term("followBoard.alert-error"), Globals.Lang.Term("followBoard.alert-failedTodelete"), "error");
        }

        this._selectedBoard = null;
    }

    /// <summary>
    /// Clears the selection so a later Enter key cannot delete a board chosen earlier.
    /// </summary>
    private async Task CancelDeleteFollowBoard()
    {
        await this.InvokeService.HideModal("deleteFollowBoardModal");
        this._selectedBoard = null;
    }

    /// <summary>
    /// Enter confirms and Escape cancels; every other key is ignored.
    /// </summary>
    private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await this.ConfirmDeleteFollowBoard();
        }
        else if (e.Key == "Escape")
        {
            await this.CancelDeleteFollowBoard();
        }
    }

    #region "Paginations"
    /// <summary>
    /// Example: page 2 with 50 per page skips 50 and takes the next 50. Skip past the end gives an
    /// empty list, not an error.
    /// </summary>
    private void UpdatePagedData()
    {
        PagedFollowBoards = FollowB.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();
    }

    private void PreviousPage()
    {
        if (CurrentPage > 1)
        {
            CurrentPage--;
            UpdatePagedData();
        }
    }

    private void NextPage()
    {
        if (CurrentPage < this.TotalPages)
        {
            CurrentPage++;
            this.UpdatePagedData();
        }
    }

    /// <summary>
    /// Out-of-range page numbers are ignored, so with zero pages every call does nothing.
    /// </summary>
    private void GoToPage(int page)
    {
        if (page >= 1 && page <= TotalPages)
        {
            CurrentPage = page;
            this.UpdatePagedData();
        }
    }
    #endregion

    /// <summary>
    /// Removes the three handlers added in OnInitialized so the services stop calling into this
    /// component once it is gone.
    /// </summary>
    public void Dispose()
    {
        AccService.OnClickMove -= AccService_OnClickMove;
        NavService.OnClearRecords -= NavService_OnUpdatePage;
        AccService.OnRefreshRecords -= HandlePageRefresh;
    }


    /// <summary>
    /// Also hides any tooltip still shown, which would otherwise stay on screen after the page is
    /// removed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Dispose();
        await this.JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }

    private async Task HideTooltips()
    {
        await this.JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }

    #region "Rendering"
    /// <summary>
    /// Sequence numbers are fixed per source position and repeat on each loop pass, so the
    /// renderer's diff can match elements between renders. New elements need new numbers, not
    /// reused ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This one flag chooses between the result list and the empty-state image, and also
        // whether the pager is drawn.
        bool hasBoards = PagedFollowBoards != null && PagedFollowBoards.Any();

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
            foreach (VelvotiaModels.FollowBoardManager.FollowBoard followBoard in PagedFollowBoards)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");

                builder.OpenElement(12, "img");
                builder.AddAttribute(13, "src", followBoard.ImageThumbnail);
                builder.AddAttribute(14, "class", "search-img mx-auto");
                builder.AddAttribute(15, "alt", "image");
                // Clicking the thumbnail opens the board in the browser by adding the stored
                // relative url to the Pinterest host.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Globals.OpenLinkInBrowser("https://pinterest.com" + followBoard.url)));
                builder.CloseElement();

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "search-result-sec w-100");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "search-result-con");

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "mb-1 search-con");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "search-con");
                builder.OpenElement(25, "b");
                builder.AddContent(26, followBoard.BoardName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "mb-1 search-con");
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "search-title");
                builder.AddContent(31, Globals.Lang.Term("followBoard.creatorName"));
                builder.CloseElement();
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "search-con");
                builder.AddContent(34, followBoard.CreatorName);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "mb-1 search-con");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "search-title");
                builder.AddContent(39, Globals.Lang.Term("followBoard.pins"));
                builder.CloseElement();
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "search-con");
                builder.AddContent(42, followBoard.PinCount.ToString());
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "mb-2 search-con");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "search-title");
                builder.AddContent(47, Globals.Lang.Term("followBoard.privacy"));
                builder.CloseElement();
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "search-con");
                builder.AddContent(50, followBoard.Privacy);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "mb-0 search-con");
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "search-title");
                builder.AddContent(55, Globals.Lang.Term("followBoard.collectedOn"));
                builder.AddContent(56, ":");
                builder.CloseElement();
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "search-con");
                builder.AddContent(59, followBoard.CollectedOn.ToString("MMM dd, yyyy"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "d-flex gap-1 mt-2 align-items-center flex-wrap");

                builder.OpenElement(62, "button");
                builder.AddAttribute(63, "class", "btn btn-theme-3 btn-width-200");
                // The tooltip is hidden without awaiting, so it disappears while the follow runs.
                // The follow itself is awaited, so the component re-renders after it finishes.
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { _ = HideTooltips(); await FollowBoardNow(followBoard); }));
                builder.AddAttribute(65, "data-bs-toggle", "tooltip");
                builder.AddAttribute(66, "data-bs-placement", "right");
                builder.AddAttribute(67, "data-bs-title", Globals.Lang.Term("button.followNow"));
                builder.AddMarkupContent(68, "<img src=\"images/follow.png\" width=\"22\" alt=\"image\">  ");
                builder.AddContent(69, Globals.Lang.Term("button.followNow"));
                builder.CloseElement();

                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "class", "btn btn-theme-3 btn-width-200");
                // Neither call is awaited. AddToQueue reloads the list before its first await, so
                // the re-render after this handler already shows the board gone from the page.
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _ = HideTooltips(); _ = AddToQueue(followBoard); }));
                builder.AddAttribute(73, "data-bs-toggle", "tooltip");
                builder.AddAttribute(74, "data-bs-placement", "right");
                builder.AddAttribute(75, "data-bs-title", Globals.Lang.Term("button.addToQueue"));
                builder.AddMarkupContent(76, "<img src=\"images/addicon.png\" width=\"22\" alt=\"image\"> ");
                builder.AddContent(77, Globals.Lang.Term("button.addToQueue"));
                builder.CloseElement();

                builder.OpenElement(78, "button");
                builder.AddAttribute(79, "class", "btn btn-theme-2 btn-width-200");
                builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _ = HideTooltips(); _ = ShowDeleteFollowBoardModal(followBoard); }));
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
            builder.AddContent(96, Globals.Lang.Term("followBoard.noResult"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closes the scroll-sec div. The pager below sits outside the scrolling area.
        builder.CloseElement();

        if (hasBoards)
        {
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");

            builder.OpenElement(99, "div");
            builder.OpenElement(100, "label");
            builder.AddAttribute(101, "class", "showing-tb-no fw-500");
            // Example: page 3 of 120 boards at 50 per page shows "101 to 120 of 120". Math.Min
            // keeps the upper bound at the real count on the last page.
            builder.AddContent(102, $"Showing {(CurrentPage - 1) * PageSize + 1} to {Math.Min(CurrentPage * PageSize, FollowB.Count)} of {FollowB.Count} entries");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "paging-sec");

            builder.OpenElement(105, "button");
            builder.AddAttribute(106, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
            builder.AddContent(108, Globals.Lang.Term("button.previous"));
            builder.CloseElement();

            // Three pages or fewer get one button each. Larger counts get a condensed pager: first
            // page, a window around the current page, and last page.
            if (TotalPages <= 3)
            {
                for (int i = 1; i <= TotalPages; i++)
                {
                    int page = i;
                    builder.OpenElement(109, "button");
                    builder.AddAttribute(110, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                    builder.AddContent(112, page);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(113, "button");
                builder.AddAttribute(114, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(1)));
                builder.AddContent(116, "1");
                builder.CloseElement();

                // The leading ellipsis appears once the window no longer starts right after page
                // 1, i.e. from page 3 onward.
                if (CurrentPage > 2)
                {
                    builder.AddMarkupContent(117, "<button class=\"btn btn-page-dis\">...</button>");
                }

                // The window is the current page plus one neighbour on each side, kept within
                // pages 2 to TotalPages-1. Example with 10 pages: current 5 gives 1 … 4 5 6 … 10;
                // current 1 gives 1 2 … 10; current 10 gives 1 … 9 10.
                for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                {
                    int page = i;
                    builder.OpenElement(118, "button");
                    builder.AddAttribute(119, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                    builder.AddContent(121, page);
                    builder.CloseElement();
                }

                // The trailing ellipsis is dropped once the window reaches the page before the
                // last one.
                if (CurrentPage < TotalPages - 1)
                {
                    builder.AddMarkupContent(122, "<button class=\"btn btn-page-dis\">...</button>");
                }

                builder.OpenElement(123, "button");
                builder.AddAttribute(124, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                // The lambda reads TotalPages when clicked, not when rendered, so it goes to
                // whatever the last page is at that moment.
                builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                builder.AddContent(126, TotalPages);
                builder.CloseElement();
            }

            builder.OpenElement(127, "button");
            // The disabled class only changes the look; NextPage checks the bound on its own and
            // does nothing on the last page.
            builder.AddAttribute(128, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
            builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            builder.AddContent(130, Globals.Lang.Term("button.next"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The confirmation dialog is rendered on every pass, whether or not there are results. It
        // is shown and hidden through InvokeService by its id, which must match the
        // "deleteFollowBoardModal" string used in those calls.
        builder.OpenElement(131, "div");
        builder.AddAttribute(132, "id", "deleteFollowBoardModal");
        builder.AddAttribute(133, "class", "modal fade");
        // tabindex -1 makes the div focusable by FocusAsync without adding it to the Tab order.
        builder.AddAttribute(134, "tabindex", "-1");
        builder.AddAttribute(135, "role", "dialog");
        builder.AddAttribute(136, "aria-hidden", "true");
        builder.AddAttribute(137, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
        builder.AddElementReferenceCapture(138, reference => _deleteFollowBoardModalRef = reference);

        builder.OpenElement(139, "div");
        builder.AddAttribute(140, "class", "modal-dialog modal-dialog-centered");
        builder.OpenElement(141, "div");
        builder.AddAttribute(142, "class", "modal-content");

        builder.OpenElement(143, "div");
        builder.AddAttribute(144, "class", "modal-header py-1");
        builder.AddMarkupContent(145, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">");
        builder.OpenElement(146, "button");
        builder.AddAttribute(147, "class", "btn btn-transparent py-0 px-0");
        builder.AddAttribute(148, "type", "button");
        builder.AddAttribute(149, "data-bs-dismiss", "modal");
        builder.AddAttribute(150, "aria-label", "Close");
        // data-bs-dismiss closes the dialog on the client side, while the onclick also clears
        // _selectedBoard on the component side.
        builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowBoard));
        builder.AddMarkupContent(152, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "modal-body");
        builder.OpenElement(155, "div");
        builder.AddAttribute(156, "class", "d-flex gap-2 align-items-center");
        builder.AddMarkupContent(157, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">");
        builder.OpenElement(158, "p");
        builder.AddAttribute(159, "class", "mb-0 modal-para");
        builder.AddContent(160, Globals.Lang.Term("followBoard.doYouWantToDeleteThisBoard"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(161, "div");
        builder.AddAttribute(162, "class", "modal-footer text-end");
        builder.OpenElement(163, "button");
        builder.AddAttribute(164, "type", "button");
        builder.AddAttribute(165, "class", "btn btn-no m-0 me-1");
        builder.AddAttribute(166, "data-bs-dismiss", "modal");
        builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteFollowBoard));
        builder.AddContent(168, Globals.Lang.Term("button.no"));
        builder.CloseElement();
        builder.OpenElement(169, "button");
        builder.AddAttribute(170, "type", "button");
        builder.AddAttribute(171, "class", "btn btn-yes m-0");
        // Yes is the only button without data-bs-dismiss; ConfirmDeleteFollowBoard closes the
        // dialog through InvokeService instead.
        builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteFollowBoard));
        builder.AddContent(173, Globals.Lang.Term("button.yes"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    #endregion

}
