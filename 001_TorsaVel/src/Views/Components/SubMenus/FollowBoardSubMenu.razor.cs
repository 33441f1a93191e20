/*
 * Blazor component behind the follow-board submenu: it lists the selected account's follow boards,
 * refreshes them from Pinterest and clears them after a confirmation modal. OnInitialized selects
 * the search-results page, subscribes StateHasChanged to NavService.OnChangePage and loads
 * FollowB. Dispose removes that subscription, and DisposeAsync also hides tooltips. Clearing runs
 * in order: ShowClearAllFollowBoardModal checks that the current page has records and opens the
 * modal, then Enter runs ClearFollowBoards or Escape closes it. Which delete runs depends on
 * NavService.SelectedPage.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using TorsaVel.Views.Pages.FollowBoard;
using VelvotiaModels;
using static TorsaVel.Classes.Globals;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.FollowBoardManager;

namespace TorsaVel.Views.Components.SubMenus;

public partial class FollowBoardSubMenu : ComponentBase, IDisposable, IAsyncDisposable
{
    [Inject] private Updater Updater { get; set; }
    [Inject] private HttpClient HttpClient { get; set; }
    [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; }
    [Inject] private Pinterest Pinterest { get; set; }
    [Inject] private LoginMgr LoginMgr { get; set; }
    [Inject] private AppState AppState { get; set; }
    [Inject] private LoadingService LoadService { get; set; }
    [Inject] private TaskRunnerService TaskRunnerService { get; set; }
    [Inject] private IFileSaver FileSaver { get; set; }
    [Inject] private NavigationService NavService { get; set; }
    [Inject] private AccountService AccService { get; set; }
    [Inject] private NavigationManager Navigator { get; set; }
    [Inject] private InvokeService InvokeService { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private DBManager Db { get; set; }

    /// <summary>
    /// Replaced whole by LoadFollowBoards, so nothing here is ever added to in place.
    /// </summary>
    public List<FollowBoard> FollowB { get; set; } = new List<FollowBoard>();
    /// <summary>
    /// Nullable so that focusing is skipped when no element has been captured.
    /// </summary>
    public ElementReference? _deleteAllFollowBoardModalRef;

    protected override void OnInitialized()
    {
        // Whatever page was selected before, initialization leaves FlwBoardSearchResults selected;
        // SetPage is only called when it isn't already.
        if (NavService.SelectedPage == null || NavService.SelectedPage != typeof(FlwBoardSearchResults))
        {
            NavService.SetPage(typeof(FlwBoardSearchResults));
        }

        // Re-renders this menu on every page change; Dispose must remove it, or the service keeps
        // calling into a removed component.
        NavService.OnChangePage += StateHasChanged;
        LoadFollowBoards();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Runs once, after the first render, since the tooltip elements exist in the DOM only
            // then.
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }

    void LoadFollowBoards()
    {
        // Scoped by account only, not by board, and also sets the global TotalCounts;
        // NotifyPageChange then raises OnChangePage, which re-renders this component.
        FollowB = Db.FollowBoardMgr.GetFollowBoards(AccService.SelectedAccount.Id, TaskType.FollowBoard);
        Globals.TotalCounts = FollowB.Count;
        NavService.NotifyPageChange();
    }

    private async Task RefreshFollowBoard()
    {
        // A disallowed feature shows the upgrade popup and stops before any account checks or
        // network work.
        if (!await IsFeatureAllowed("RefreshBoard", 0, AppState, Db))
        {
            AppState.ToggleUpgradePopup(true, Lang.Term("main.refreshNotAvailable"));
            return;
        }

        AccountManager.Account account = AccService.SelectedAccount;
        BoardManager.Board currentBoard = AccService.CurrentBoard;
        // Returns without any alert when there is no account or board, or either Id is 0.
        if (account == null || currentBoard == null ||
         account.Id == 0 || currentBoard.Id == 0)
            return;

        // --- VALIDATION: require at least one keyword OR one board URL ---
        AutoPostManager.AutoPost autoPost = Db.AutoPostMgr.GetAutoPost(currentBoard.Id, account.Id, TaskType.FollowBoard);
        // No auto-post record for this board and account means nothing to search with, so the user
        // gets an error alert.
        if (autoPost == null)
        {
            await InvokeService.ShowAlert(
                Lang.Term("followBoard.requiredKeywordOrBoardurl"),
                Lang.Term("followBoard.firstAddMinOneKeywordOrUrl"),
                "error");
            return;
        }

        try
        {
            LoadService.ShowWait(Lang.Term("followBoard.fatchingBoardFromPintrest"), Lang.Term("main.alert-fatchingdata"), true);
            // Uses the wait dialog's token, so cancelling there throws OperationCanceledException,
            // caught below; other exceptions pass up, but finally still hides the wait dialog.
            await Pinterest.GetBoardsToFollowFromWeb(account, currentBoard, autoPost.IsAutoQueue, TaskType.FollowBoard, Db, LoadService.CancellationTokenSource.Token);
            AccService.RefreshPage();
            await InvokeService.ShowAlert(Lang.Term("main.refresh"), Lang.Term("main.pageRefreshNewDataUpdated"), "success");
        }
        catch (OperationCanceledException)
        {
            await InvokeService.ShowAlert(Lang.Term("followBoard.cancelled"), Lang.Term("followBoard.operationCancelled"), "info");
        }
        finally
        {
            LoadService.HideWait();
        }
    }

    private void NavigateTo(Type pageType)
    {
        NavService.SetPage(pageType);
    }

    public void Dispose()
    {
        NavService.OnChangePage -= StateHasChanged;
    }

    private void MovePageToQueue()
    {
        AccService.NotifyClickMove();
    }
    private async Task ClearFollowBoards()
    {
        await InvokeService.HideModal("clearAllFollowBoardModal");
        // Only the two follow-board pages delete anything; on any other page the data is just
        // reloaded and the success alert still shows.
        if (NavService.SelectedPage == typeof(FlwBoardSearchResults))
        {
            Db.FollowBoardMgr.DeleteFollowBoards(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, TaskType.FollowBoard);
        }
        else if (NavService.SelectedPage == typeof(FlwBoardsPending))
        {
            Db.FollowBoardMgr.DeletePendingBoards(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, TaskType.FollowBoard);
        }

        // Reload after deleting, so FollowB and TotalCounts match the database before the
        // re-render.
        LoadFollowBoards();
        NavService.RefreshPage();
        StateHasChanged();
        await InvokeService.ShowAlert(Lang.Term("followBoard.cleared"), Lang.Term("followBoard.allPinsClear"), "success");

    }

    public async Task ShowClearAllFollowBoardModal()
    {
        AccountManager.Account account = AccService.SelectedAccount;
        BoardManager.Board currentBoard = AccService.CurrentBoard;
        if (NavService.SelectedPage == typeof(FlwBoardSearchResults))
        {
            // The emptiness check counts all of the account's boards, while ClearFollowBoards
            // deletes by current board and account.
            List<FollowBoard> foundBoards = Db.FollowBoardMgr.GetFollowBoards(account.Id, TaskType.FollowBoard);
            if (foundBoards == null || foundBoards.Count == 0)
            {
                await InvokeService.ShowAlert(Lang.Term("followBoard.noRecord"), Lang.Term("followBoard.noFollowboardsFound"), "info");
                return;
            }
        }
        else if (NavService.SelectedPage == typeof(FlwBoardsPending))
        {
            List<FollowBoard> queuedBoards = Db.FollowBoardMgr.GetQueuedFollowBoards(account.Id, TaskType.FollowBoard);
            if (queuedBoards == null || queuedBoards.Count == 0)
            {
                await InvokeService.ShowAlert(Lang.Term("followBoard.noRecord"), Lang.Term("followBoard.noFollowPendingboardsFound"), "info");
                return;
            }
        }

        // On pages other than the two checked above, the modal opens without any record check.
        await InvokeService.ShowModal("clearAllFollowBoardModal");

        // Focus the modal — yield one frame first to give Blazor
        // a chance to flush the new display style to the DOM
        await Task.Delay(50);
        // Focus lets the modal's key handler get Enter and Escape without a click.
        if (_deleteAllFollowBoardModalRef.HasValue)
            await _deleteAllFollowBoardModalRef.Value.FocusAsync();
    }

    private async Task CancelDeleteBoard()
    {
        await InvokeService.HideModal("clearAllFollowBoardModal");
    }

    private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
    {
        // Enter confirms the delete and Escape cancels; other keys are ignored.
        if (e.Key == "Enter")
            await ClearFollowBoards();
        else if (e.Key == "Escape")
            await CancelDeleteBoard();
    }

    public async ValueTask DisposeAsync()
    {
        // Reuses Dispose to drop the page-change subscription before calling into JavaScript.
        Dispose();
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }
}
