/*
 * Renders the tab strip for the unfollow-board area and its clear-all confirmation dialog, and
 * keeps the shown total in the shared Globals.TotalCounts. On init the component moves the
 * navigation service to the board list page, stores the account's row count, and re-renders on
 * each page change until disposed. Clear all first checks for rows, then opens the modal by id and
 * focuses it so keyboard input reaches it. Yes or Enter deletes the rows, recounts and refreshes,
 * while No, the close icon or Escape only hide the modal.
 */
using Globals = TorsaVel.Classes.Globals;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.UnfollowBoardManager;

namespace TorsaVel.Views.Components.SubMenus;

public class UnfollowBoardSubMenus : ComponentBase, IDisposable
{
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
    private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; }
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
    /// Filled by the element reference capture on the modal div during rendering, so it stays null
    /// until the first render has run; ShowClearAllUnfollowBoardModal focuses it.
    /// </summary>
    public ElementReference? _deleteUnfollowBoardModalRef;

    protected override void OnInitialized()
    {
        // The count is loaded before anything renders so the Total label has a value the first
        // time; SelectedAccount must already be set, since its Id is read.
        LoadUnfollowBoardCount();
        // Any other page, or none, is replaced with the list page, so opening this menu starts on
        // the board list.
        if (NavService.SelectedPage == null || NavService.SelectedPage != typeof(TorsaVel.Views.Pages.UnfollowBoard.UnfBoards))
        {
            NavService.SetPage(typeof(TorsaVel.Views.Pages.UnfollowBoard.UnfBoards));
        }
        // Re-renders this menu whenever the navigation service raises a page change, which keeps
        // the active tab and the Total section in step; Dispose removes the same handler.
        NavService.OnChangePage += StateHasChanged;
    }

    void LoadUnfollowBoardCount()
    {
        // Counts rows of the UnfBoard task type for the selected account and writes the number
        // into the static Globals.TotalCounts, which the Total label reads; for example 12 stored
        // rows show as "Total : 12".
        Globals.TotalCounts = Db.UnfollowBoardMgr.GetUnfollowBoards(AccService.SelectedAccount.Id, TaskType.UnfBoard).Count;
        NavService.NotifyPageChange();
    }

    void NavigateTo(Type pageType)
    {
        NavService.SetPage(pageType);
    }

    public void Dispose()
    {
        // Without this, the navigation service's event would keep a delegate to this instance and
        // keep calling StateHasChanged on it after it leaves the UI.
        NavService.OnChangePage -= StateHasChanged;
    }

    async Task ClearUnfollowBoard()
    {
        // The modal is hidden first so the dialog closes whether the Yes button or the Enter key
        // started the clear; the Yes button has no data-bs-dismiss of its own.
        await InvokeService.HideModal("clearAllUnfollowBoardModal");
        // Rows are removed only while the list page is selected; the success alert below is shown
        // either way.
        if (NavService.SelectedPage == typeof(TorsaVel.Views.Pages.UnfollowBoard.UnfBoards))
        {
            Db.UnfollowBoardMgr.DeleteUnfollowBoards(AccService.SelectedAccount.Id, TaskType.UnfBoard);
        }

        await InvokeService.ShowAlert(Globals.Lang.Term("unfBoard.cleared"), Globals.Lang.Term("unfBoard.allBoardsClear"), "success");
        // Recounting after the delete writes the remaining row count, normally 0, into
        // Globals.TotalCounts before the page is refreshed and this menu re-rendered.
        LoadUnfollowBoardCount();
        NavService.RefreshPage();
        StateHasChanged();
    }

    public async Task ShowClearAllUnfollowBoardModal()
    {
        Account account = AccService.SelectedAccount;

        // The empty check runs only on the list page; on any other page the modal opens without
        // it.
        if (NavService.SelectedPage == typeof(TorsaVel.Views.Pages.UnfollowBoard.UnfBoards))
        {
            var allUnfollowBoards = Db.UnfollowBoardMgr.GetUnfollowBoards(account.Id, TaskType.UnfBoard);
            // A null or empty list shows an alert and returns before the modal opens, so there is
            // never an empty confirmation.
            if (null == allUnfollowBoards || allUnfollowBoards.Count == 0)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("unfBoard.noRecord"), Globals.Lang.Term("unfBoard.noUnfollowBoardFound"), "success");
                return;
            }
        }

        await InvokeService.ShowModal("clearAllUnfollowBoardModal");
        await Task.Delay(50); // Give UI time to render
        // The reference exists only after a render has captured it; focusing the modal div lets
        // its onkeydown handler receive Enter and Escape without a click.
        if (_deleteUnfollowBoardModalRef != null)
        {
            await _deleteUnfollowBoardModalRef.Value.FocusAsync();
        }
    }

    private async Task CancelDeleteUnfollowBoard()
    {
        await InvokeService.HideModal("clearAllUnfollowBoardModal");
    }

    private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
    {
        // Enter acts as the Yes button and Escape as No; any other key does nothing.
        if (e.Key == "Enter")
        {
            await ClearUnfollowBoard();
        }
        else if (e.Key == "Escape")
        {
            await CancelDeleteUnfollowBoard();
        }
    }

    /// <summary>
    /// Sequence numbers are fixed constants in source order so the renderer can match frames
    /// between renders; they must stay unique and must not be computed at run time. Frames 15 to 31
    /// exist only while the list page is selected.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        Type listPage = typeof(TorsaVel.Views.Pages.UnfollowBoard.UnfBoards);
        Type settingsPage = typeof(TorsaVel.Views.Pages.UnfollowBoard.UnfBoardSettings);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tab-sec");

        builder.OpenElement(2, "ul");
        builder.AddAttribute(3, "class", "tab-ul");

        builder.OpenElement(4, "li");
        builder.OpenElement(5, "button");
        // The tab gets the active class only when the selected page is exactly this page type.
        builder.AddAttribute(6, "class", "btn btn-trasparent " + (NavService.SelectedPage == listPage ? "active" : ""));
        // The lambda captures the local Type, so each tab navigates to its own page.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(listPage)));
        builder.AddContent(8, Globals.Lang.Term("unfBoard.boards"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n        ");

        builder.OpenElement(10, "li");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "btn btn-trasparent " + (NavService.SelectedPage == settingsPage ? "active" : ""));
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(settingsPage)));
        builder.AddContent(14, Globals.Lang.Term("unfBoard.settings"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The Total label and Clear all button appear on the list page only, not on settings.
        if (NavService.SelectedPage == listPage)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tab-right-sec");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "total-sec");
            builder.AddContent(19, "Total : ");
            // Reads the static total set by LoadUnfollowBoardCount; a new value shows only after a
            // re-render.
            builder.AddContent(20, Globals.TotalCounts);
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n            ");

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btn-theme-2 btn-width-200 clear-btn");
            // Routes the click through the empty check instead of toggling the modal directly.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowClearAllUnfollowBoardModal));
            builder.AddAttribute(25, "data-bs-toggle", "tooltip");
            builder.AddAttribute(26, "data-bs-placement", "right");
            builder.AddAttribute(27, "data-bs-title", Globals.Lang.Term("unfBoard.clearAll"));
            builder.AddMarkupContent(28, "<img src=\"images/bin.png\" width=\"22\" alt=\"Clear\">\r\n                ");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "clear-txt");
            builder.AddContent(31, Globals.Lang.Term("unfBoard.clearAll"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n\r\n");

        builder.OpenElement(33, "div");
        // This id must match the string passed to ShowModal and HideModal, or the dialog will not
        // open or close.
        builder.AddAttribute(34, "id", "clearAllUnfollowBoardModal");
        builder.AddAttribute(35, "class", "modal fade");
        // A tabindex of -1 makes the div focusable by script, which FocusAsync needs, while
        // keeping it out of the Tab order.
        builder.AddAttribute(36, "tabindex", "-1");
        builder.AddAttribute(37, "role", "dialog");
        builder.AddAttribute(38, "aria-hidden", "true");
        // Key presses from anywhere inside the focused dialog bubble up to this handler.
        builder.AddAttribute(39, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
        builder.AddElementReferenceCapture(40, reference => _deleteUnfollowBoardModalRef = reference);

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "modal-dialog modal-dialog-centered");
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "modal-content");

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "modal-header py-1");
        builder.AddMarkupContent(47, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">\r\n                ");
        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "class", "btn btn-transparent py-0 px-0");
        builder.AddAttribute(50, "type", "button");
        builder.AddAttribute(51, "data-bs-dismiss", "modal");
        builder.AddAttribute(52, "aria-label", "Close");
        // The close icon dismisses through data-bs-dismiss and also calls
        // CancelDeleteUnfollowBoard, which hides the modal by id.
        builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteUnfollowBoard));
        builder.AddMarkupContent(54, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(55, "\r\n            ");

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "modal-body");
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "d-flex gap-2 align-items-center");
        builder.AddMarkupContent(60, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">\r\n                    ");
        builder.OpenElement(61, "p");
        builder.AddAttribute(62, "class", "mb-0 modal-para");
        builder.AddContent(63, Globals.Lang.Term("unfBoard.doYouWantToClear"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(64, "\r\n            ");

        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "modal-footer text-end");
        builder.OpenElement(67, "button");
        builder.AddAttribute(68, "type", "button");
        builder.AddAttribute(69, "class", "btn btn-no m-0 me-1");
        builder.AddAttribute(70, "data-bs-dismiss", "modal");
        builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteUnfollowBoard));
        builder.AddContent(72, Globals.Lang.Term("button.no"));
        builder.CloseElement();
        builder.AddMarkupContent(73, "\r\n                ");
        builder.OpenElement(74, "button");
        builder.AddAttribute(75, "type", "button");
        builder.AddAttribute(76, "class", "btn btn-yes m-0");
        // ClearUnfollowBoard hides the modal itself before deleting, so this button needs no
        // dismiss attribute.
        builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearUnfollowBoard));
        builder.AddContent(78, Globals.Lang.Term("button.yes"));
        builder.CloseElement();
        builder.CloseElement();

        // These three close the modal content, the dialog and the outer modal div in that order,
        // balancing the opens above.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

}
