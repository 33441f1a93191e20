/*
 * Shows failed task reports in a searchable, sortable, paged table and lets the user retry or
 * clear them. LoadErrorList fills ErrorList from the database. The filter, sort and page steps
 * then build FilteredErrorList and PagedErrorList from it, in that order, since each step reads
 * the previous one's output. RetryTask sends a report to a handler by task type. Each handler
 * loads the task record by the report's TaskId, calls the Pinterest client, saves the task and the
 * report, then reloads the list. A confirmation modal, driven through InvokeService and the Enter
 * and Escape keys, clears all error reports at once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Services;
using VelvotiaModels;

namespace TorsaVel.Views.Pages;

public partial class Error : ComponentBase, IAsyncDisposable
{
    #region Properties
    #region Injected Objects
    [Inject]
    private Update.Updater Updater { get; set; }
    [Inject]
    private HttpClient HttpClient { get; set; }
    [Inject]
    private VelvotiaAIApi VelvotiaAIApi { get; set; }
    [Inject]
    private Pinterest Pinterest { get; set; }
    [Inject]
    private Classes.LoginMgr LoginMgr { get; set; }
    [Inject]
    private Classes.AppState AppState { get; set; }
    [Inject]
    private LoadingService LoadService { get; set; }
    [Inject]
    private TaskRunnerService TaskRunnerService { get; set; }
    [Inject]
    private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; }
    [Inject]
    private NavigationService NavService { get; set; }
    [Inject]
    private AccountService AccService {  get; set; }
    [Inject]
    private NavigationManager Navigator { get; set; }
    [Inject]
    private Services.InvokeService InvokeService { get; set; }
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    [Inject]
    private DBManager Db { get; set; }
    #endregion

    /// <summary>
    /// Full set of error reports from the last database load; filtering always starts again from
    /// this list, so search and sort never lose rows.
    /// </summary>
    public List<ReportManager.Report> ErrorList { get; set; } = new();
    /// <summary>
    /// Element that gets focus when the clear-all modal opens, so its key presses reach
    /// HandleDeleteModalKeyDown.
    /// </summary>
    public ElementReference? _deleteAllErrorModalRef;

    /// <summary>
    /// The rows on the current page only, a slice of FilteredErrorList made by UpdatePagedData.
    /// </summary>
    public List<ReportManager.Report> PagedErrorList { get; set; } = new();
    /// <summary>
    /// ErrorList after the search filter and the current sort, before paging.
    /// </summary>
    private List<ReportManager.Report> FilteredErrorList = new();
    private string SearchTerm = "";
    /// <summary>
    /// Empty until a header is clicked; while empty, ApplySort leaves the filtered order unchanged.
    /// </summary>
    private string SortColumn = "";
    private bool SortAscending = true;
    private int CurrentPage = 1;
    private int _pageSize = 10;
    /// <summary>
    /// Changing the page size sends the view back to page one and reslices at once, so the current
    /// page number can't fall beyond the new page count.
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
    /// Rounds up so a partial last page still counts: 23 filtered reports at 10 per page gives
    /// ceil(2.3) = 3 pages. An empty filtered list gives 0.
    /// </summary>
    private int TotalPages => (int)Math.Ceiling((double)FilteredErrorList.Count / PageSize);

    #endregion
    protected override void OnInitialized()
    {
        LoadErrorList();
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Runs only after the first render, so tooltips are set up once per page instance
            // rather than on every re-render.
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }
    #region Methods

    private void LoadErrorList()
    {
        ErrorList.Clear();
        ErrorList = Db.ReportMgr.GetErrorReports();
        FilteredErrorList = new List<ReportManager.Report>(ErrorList);
        // Pulls the page number back when the reloaded list has fewer pages: on page 3 with 15
        // reports left at 10 per page, TotalPages is 2, so CurrentPage becomes 2. With no reports,
        // TotalPages is 0 and the page is left alone, and slicing then gives an empty page.
        if (CurrentPage > TotalPages && TotalPages > 0)
            CurrentPage = TotalPages;
        UpdatePagedData();
        // Publishes the error count through a shared global, so other parts of the app can show
        // it.
        Classes.Globals.TotalCounts = ErrorList?.Count() ?? 0;
    }
    private async Task RetryTask(ReportManager.Report report)
    {
        // Both PostPin and RepinPin reports are retried through PostPin. Task types not listed
        // here fall through, and the retry does nothing.
        switch (report.Type)
        {
            case DBGlobals.TaskType.PostPin:
                await PostPin(report);
                break;
            case DBGlobals.TaskType.RepinPin:
                await PostPin(report);
                break;
            case DBGlobals.TaskType.PostImage:
                await PostImage(report);
                break;
            case DBGlobals.TaskType.FollowBoard:
                await FollowBoard(report);
                break;
            case DBGlobals.TaskType.UnfollowBoard:
                await UnfollowBoard(report);
                break;
            case DBGlobals.TaskType.FollowUser:
                await FollowUser(report);
                break;
            case DBGlobals.TaskType.UnfollowUser:
                await UnfollowUser(report);
                break;
        }
    }
    #region Post Pin
    private async Task PostPin(ReportManager.Report report)
    {
        // The report's TaskId is the pin's id. The pin's own AccountId and BoardId then pick the
        // account and board to post with.
        PinManager.Pin pin = Db.PinMgr.GetPinById(report.TaskId);
        if (pin == null)
        {
            await InvokeService.ShowAlert("Error!", "Pin not found.", "error");
            return;
        }
        AccountManager.Account account = Db.AccountMgr.GetAccountById(pin.AccountId) ?? new AccountManager.Account();
        BoardManager.Board board = Db.BoardMgr.GetBoardById(pin.BoardId) ?? new BoardManager.Board();
        if (board == null || account == null)
        {
            await InvokeService.ShowAlert("Error!", "Board or Account not found.", "error");
            return;
        }
        // These flags are set before the API call but saved only by UpdatePin in one of the
        // branches below. The failure branch sets IsPosted back to false before saving.
        pin.PostedOn = DateTime.Now;
        pin.IsPosted = true;
        pin.IsHide = true;
        pin.IsError = false;
        
        var res = await Pinterest.PostPin(pin, account, board);
        if (res.Success)
        {
            report.IsError = false;
            // On success RedirectLink holds the posted pin's link; on failure the same field holds
            // the reason, which is why it is stored as ErrorName and shown in the alert.
            pin.RedirectLink = res.RedirectLink;
            Db.PinMgr.UpdatePin(pin);
            await InvokeService.ShowAlert("Success!", "Pin has been posted.", "success");
        }
        else
        {
            report.IsError = true;
            pin.IsError = false;
            pin.ErrorName = res.RedirectLink;
            pin.IsPosted = false;
            Db.PinMgr.UpdatePin(pin);
            await InvokeService.ShowAlert("Error!", "Pin has not been posted due to " + res.RedirectLink, "error");
        }
        // Runs after either branch, so the report's time and link are saved on every retry that
        // reached the API. The reload then shows the saved state of the list.
        report.PostedOn = DateTime.Now;
        report.Link = res.RedirectLink;
        Db.ReportMgr.UpdateReport(report);
        LoadErrorList();
    }
    #endregion

    #region Post Image
    private async Task PostImage(ReportManager.Report report)
    {
        // Follows the same steps as PostPin, but the task record is a hard-drive image, and its
        // title, description, link and image URL are passed to the client as separate values.
        HarddriveImageManager.HarddriveImage image = Db.HarddriveImageMgr.GetImageById(report.TaskId) ?? new HarddriveImageManager.HarddriveImage();
        if (image == null)
        {
            await InvokeService.ShowAlert("Error!", "Image not found.", "error");
            return;
        }
        AccountManager.Account account = Db.AccountMgr.GetAccountById(image.AccountId) ?? new AccountManager.Account();
        BoardManager.Board board = Db.BoardMgr.GetBoardById(image.BoardId) ?? new BoardManager.Board();
        if (board == null || account == null)
        {
            await InvokeService.ShowAlert("Error!", "Board or Account not found.", "error");
            return;
        }
        image.PostedOn = DateTime.Now;
        image.IsPosted = true;
        image.IsHide = true;
        image.IsError = false;
        
        var res = await Pinterest.PostImage(image.Title, image.Description, image.RedirectLink, image.ImageUrl, account, board);
        if (res.Success)
        {
            report.IsError = false;
            // Replaces the image's stored redirect link with the one the post returned.
            image.RedirectLink = res.RedirectLink;
            Db.HarddriveImageMgr.UpdateImage(image);
            await InvokeService.ShowAlert("Success!", "Pin has been posted.", "success");
        }
        else
        {
            report.IsError = true;
            image.IsError = false;
            image.ErrorName = res.RedirectLink;
            image.IsPosted = false;
            Db.HarddriveImageMgr.UpdateImage(image);
            await InvokeService.ShowAlert("Error!", "Pin has not been posted due to " + res.RedirectLink, "error");
        }
        report.PostedOn = DateTime.Now;
        report.Link = res.RedirectLink;
        Db.ReportMgr.UpdateReport(report);
        LoadErrorList();
    }
    #endregion

    #region Follow Board
    /// <summary>
    /// Retries a board follow. The record's BoardId is looked up as one of the account's boards,
    /// and the record itself is passed to FollowBoardAsync.
    /// </summary>
    private async Task FollowBoard(ReportManager.Report report)
    {
        FollowBoardManager.FollowBoard board = Db.FollowBoardMgr.GetFollowBoardByID(report.TaskId) ?? new FollowBoardManager.FollowBoard();
        if (board == null)
        {
            await InvokeService.ShowAlert("Error!", "Board not found.", "error");
            return;
        }
        AccountManager.Account account = Db.AccountMgr.GetAccountById(board.AccountId) ?? new AccountManager.Account();
        BoardManager.Board accountBoard = Db.BoardMgr.GetBoardById(board.BoardId) ?? new BoardManager.Board();
        if (accountBoard == null || account == null)
        {
            await InvokeService.ShowAlert("Error!", "Board or Account not found.", "error");
            return;
        }
        var res = await Pinterest.FollowBoardAsync(account, board);
        if (res.Success)
        {
            // A successful follow also saves an unfollow record for the same board, typed
            // UnfollowBoard. This is how a followed board becomes available for the unfollow task
            // that UnfollowBoard handles. CreatedDate takes the text form of the follow record's
            // CollectedOn, and CollectedOn is set to now.
            var unfollowBoard = new UnfollowBoardManager.UnfollowBoard
            {
                AccountId = account.Id,
                Name = board.BoardName,
                CreatorUrl = board.url,
                UnfollowBoardId = board.FollowBoardId,
                CreatorFirstName = board.CreatorName,
                ImageThumbnail = board.ImageThumbnail,
                PinCount = board.PinCount,
                Privacy = board.Privacy,
                CreatedDate = board.CollectedOn.ToString(),
                CreatorUserName = board.CreatorUsername,
                Type = DBGlobals.TaskType.UnfollowBoard,
                CollectedOn = DateTime.Now,
                IsHide = false,
                BoardId = board.BoardId,
                Url = board.url
            };
            Db.UnfollowBoardMgr.SaveUnfollowBoard(unfollowBoard);
            report.IsError = false;
            // Unlike the post handlers, the follow and unfollow handlers change the record's flags
            // only after the API answers. The failure branch sets IsError to true and leaves
            // IsPosted as it was.
            board.PostedOn = DateTime.Now;
            board.IsPosted = true;
            Db.FollowBoardMgr.UpdateFollowBoard(board);
            await InvokeService.ShowAlert("Success!", "Started following " + board.Name + ".", "success");
        }
        else
        {
            report.IsError = true;
            board.IsError = true;
            board.ErrorName = res.RedirectLink;
            Db.FollowBoardMgr.UpdateFollowBoard(board);
            await InvokeService.ShowAlert("Error!", "Following failed due to " + res.RedirectLink, "error");
        }
        report.PostedOn = DateTime.Now;
        report.Link = res.RedirectLink;
        Db.ReportMgr.UpdateReport(report);
        LoadErrorList();
    }
    #endregion

    #region UnFollow Board
    private async Task UnfollowBoard(ReportManager.Report report)
    {
        UnfollowBoardManager.UnfollowBoard board = Db.UnfollowBoardMgr.GetFollowBoardByID(report.TaskId) ?? new UnfollowBoardManager.UnfollowBoard();
        if (board == null)
        {
            await InvokeService.ShowAlert("Error!", "Following Board not found.", "error");
            return;
        }
        AccountManager.Account account = Db.AccountMgr.GetAccountById(board.AccountId) ?? new AccountManager.Account();
        BoardManager.Board accountBoard = Db.BoardMgr.GetBoardById(board.BoardId) ?? new BoardManager.Board();
        if (accountBoard == null || account == null)
        {
            await InvokeService.ShowAlert("Error!", "Board or Account not found.", "error");
            return;
        }
        // The unfollow call needs only the account and the stored board id (UnfollowBoardId),
        // which FollowBoard copied from the follow record's FollowBoardId.
        var res = await Pinterest.UnFollowBoard(account, board.UnfollowBoardId);
        if (res.Success)
        {
            report.IsError = false;
            board.PostedOn = DateTime.Now;
            board.IsPosted = true;
            Db.UnfollowBoardMgr.UpdateUnfollowBoard(board);
            await InvokeService.ShowAlert("Success!", "Unfollowed " + board.Name + ".", "success");
        }
        else
        {
            report.IsError = true;
            board.IsError = true;
            board.ErrorName = res.RedirectLink;
            Db.UnfollowBoardMgr.UpdateUnfollowBoard(board);
            await InvokeService.ShowAlert("Error!", "Unfollowing failed due to " + res.RedirectLink, "error");
        }
        report.PostedOn = DateTime.Now;
        report.Link = res.RedirectLink;
        Db.ReportMgr.UpdateReport(report);
        LoadErrorList();
    }
    #endregion
    #region Follow User
    /// <summary>
    /// Retries a user follow with the same flag handling as PostPin. The success and failure alerts
    /// reuse the pin-posting wording.
    /// </summary>
    private async Task FollowUser(ReportManager.Report report)
    {
        FollowUserManager.FollowUser followUser = Db.FollowUserMgr.GetFollowUserById(report.TaskId) ?? new FollowUserManager.FollowUser();
        if (followUser == null)
        {
            await InvokeService.ShowAlert("Error!", "User not found.", "error");
            return;
        }
        AccountManager.Account account = Db.AccountMgr.GetAccountById(followUser.AccountId) ?? new AccountManager.Account();
        BoardManager.Board board = Db.BoardMgr.GetBoardById(followUser.BoardId) ?? new BoardManager.Board();
        if (board == null || account == null)
        {
            await InvokeService.ShowAlert("Error!", "Board or Account not found.", "error");
            return;
        }
        followUser.PostedOn = DateTime.Now;
        followUser.IsPosted = true;
        followUser.IsHide = true;
        followUser.IsError = false;

        var res = await Pinterest.FollowUserAsync(account, followUser);
        if (res.Success)
        {
            report.IsError = false;
            Db.FollowUserMgr.UpdateFollowUser(followUser);
            await InvokeService.ShowAlert("Success!", "Pin has been posted.", "success");
        }
        else
        {
            report.IsError = true;
            followUser.IsError = false;
            followUser.ErrorName = res.RedirectLink;
            followUser.IsPosted = false;
            Db.FollowUserMgr.UpdateFollowUser(followUser);
            await InvokeService.ShowAlert("Error!", "Pin has not been posted due to " + res.RedirectLink, "error");
        }
        report.PostedOn = DateTime.Now;
        report.Link = res.RedirectLink;
        Db.ReportMgr.UpdateReport(report);
        LoadErrorList();

    }

    /// <summary>
    /// Retries an unfollow by the record's UserId. The record is looked up by the report's TaskId
    /// before the account and board, and the checks below run in the order written.
    /// </summary>
    private async Task UnfollowUser(ReportManager.Report report)
    {
        UnfollowUserManager.UnfollowUser unfollowUser = Db.UnfollowUserMgr.GetUnfollowUserById(report.TaskId) ?? new UnfollowUserManager.UnfollowUser();
        AccountManager.Account account = Db.AccountMgr.GetAccountById(unfollowUser.AccountId) ?? new AccountManager.Account();
        BoardManager.Board board = Db.BoardMgr.GetBoardById(unfollowUser.BoardId) ?? new BoardManager.Board();
        if (board == null || account == null)
        {
            await InvokeService.ShowAlert("Error!", "Board or Account not found.", "error");
            return;
        }
        if (unfollowUser == null)
        {
            await InvokeService.ShowAlert("Error!", "Image not found.", "error");
            return;
        }
        unfollowUser.PostedOn = DateTime.Now;
        unfollowUser.IsPosted = true;
        unfollowUser.IsHide = true;
        unfollowUser.IsError = false;

        var res = await Pinterest.UnFollowUserAsync(account, unfollowUser.UserId);
        if (res.Success)
        {
            report.IsError = false;
            Db.UnfollowUserMgr.UpdateUnfollowUser(unfollowUser);
            await InvokeService.ShowAlert("Success!", "Pin has been posted.", "success");
        }
        else
        {
            report.IsError = true;
            unfollowUser.IsError = false;
            unfollowUser.ErrorName = res.RedirectLink;
            unfollowUser.IsPosted = false;
            Db.UnfollowUserMgr.UpdateUnfollowUser(unfollowUser);
            await InvokeService.ShowAlert("Error!", "Pin has not been posted due to " + res.RedirectLink, "error");
        }
        report.PostedOn = DateTime.Now;
        report.Link = res.RedirectLink;
        Db.ReportMgr.UpdateReport(report);
        LoadErrorList();
    }
    #endregion
    private async Task ClearErrorReport()
    {
        // The modal closes before the delete, whether the user confirmed with the button or with
        // Enter.
        await InvokeService.HideModal("cancelClearErrorReportModal");
        var res = Db.ReportMgr.ClearErrorReport();
        // A result of zero, which includes the case where there were no error reports to clear,
        // takes the failure branch and leaves ErrorList as it was.
        if (res > 0)
        {
            ErrorList.Clear();
            await InvokeService.ShowAlert("Cleared", "Error report has been cleared", "success");
        }
        else
        {
            await InvokeService.ShowAlert("Failed", "Something went wrong", "error");
        }
    }
    public async Task ShowClearAllErrorModal()
    {
        await InvokeService.ShowModal("cancelClearErrorReportModal");
        // Waits 50 ms after asking for the modal to open before moving focus into it. The focus
        // step is skipped if the element reference was never bound.
        await Task.Delay(50);
        if (_deleteAllErrorModalRef.HasValue)
        {
            await _deleteAllErrorModalRef.Value.FocusAsync();
        }
    }
    private async Task CancelClearErrorReport()
    {
        await InvokeService.HideModal("cancelClearErrorReportModal");
    }
    private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
    {
        // Enter confirms and Escape cancels. Any other key is ignored, so the modal stays open.
        if (e.Key == "Enter")
            await ClearErrorReport();
        else if (e.Key == "Escape")
            await CancelClearErrorReport();
    }
    private void FilterData()
    {
        // A blank or whitespace-only search shows a fresh copy of every report.
        if (string.IsNullOrWhiteSpace(SearchTerm))
        {
            FilteredErrorList = new List<ReportManager.Report>(ErrorList);
        }
        else
        {
            // Account name, board name and link match without regard to case. The date text and
            // type name are matched case-sensitively against their default ToString forms, so
            // "post" won't match a type named PostPin.
            FilteredErrorList = ErrorList.Where(item =>
                (item.AccountName?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (item.BoardName?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (item.PostedOn.ToString()?.Contains(SearchTerm) ?? false) ||
                (item.Type.ToString()?.Contains(SearchTerm) ?? false) ||
                (item.Link?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ?? false)
            ).ToList();
        }
        // The result goes back to page one, and the active sort is applied again, because
        // filtering rebuilds the list in ErrorList order.
        CurrentPage = 1;
        ApplySort(); 
        UpdatePagedData();
    }
    private void SortData(string column)
    {
        // Clicking the same column again flips the direction. Clicking a new column starts
        // ascending: AccountName, AccountName, BoardName gives ascending, descending, then
        // BoardName ascending.
        if (column == SortColumn)
            SortAscending = !SortAscending;
        else
        {
            SortColumn = column;
            SortAscending = true;
        }
        ApplySort();
        UpdatePagedData();
    }
    private void ApplySort()
    {
        // Each case builds a new sorted list rather than sorting in place. An unknown or empty
        // column name returns the list unchanged.
        FilteredErrorList = SortColumn switch
        {
            "AccountName" => SortAscending ? FilteredErrorList.OrderBy(p => p.AccountName).ToList() : FilteredErrorList.OrderByDescending(p => p.AccountName).ToList(),
            "BoardName" => SortAscending ? FilteredErrorList.OrderBy(p => p.BoardName).ToList() : FilteredErrorList.OrderByDescending(p => p.BoardName).ToList(),
            "PostedOn" => SortAscending ? FilteredErrorList.OrderBy(p => p.PostedOn).ToList() : FilteredErrorList.OrderByDescending(p => p.PostedOn).ToList(),
            "Type" => SortAscending ? FilteredErrorList.OrderBy(p => p.Type).ToList() : FilteredErrorList.OrderByDescending(p => p.Type).ToList(),
            "Link" => SortAscending ? FilteredErrorList.OrderBy(p => p.Link).ToList() : FilteredErrorList.OrderByDescending(p => p.Link).ToList(),
            _ => FilteredErrorList
        };
    }
    private void UpdatePagedData()
    {
        // Skips the earlier pages and takes one page: page 3 at 10 per page skips 20 and takes up
        // to 10, so 23 reports leave 3 rows.
        PagedErrorList = FilteredErrorList
            .Skip((CurrentPage - 1) * PageSize)
            .Take(PageSize)
            .ToList();
    }

    private void PreviousPage()
    {
        // Stops at page one, so CurrentPage never drops below 1 here.
        if (CurrentPage > 1)
        {
            CurrentPage--;
            UpdatePagedData();
        }
    }

    private void NextPage()
    {
        // Stops at the last page. With no reports TotalPages is 0, so the page can't move.
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            UpdatePagedData();
        }
    }

    private void GoToPage(int page)
    {
        // Page numbers outside 1 to TotalPages are ignored, and the current page stays as it was.
        if (page >= 1 && page <= TotalPages)
        {
            CurrentPage = page;
            UpdatePagedData();
        }
    }
    public async ValueTask DisposeAsync()
    {
        // Hides any open tooltips when the component is disposed, so they don't stay on screen
        // after the page is left.
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }
    #endregion

}
