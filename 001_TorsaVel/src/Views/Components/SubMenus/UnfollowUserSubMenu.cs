/*
 * Renders the tab strip for the unfollow-user area with a clear-all confirmation dialog. On init
 * it moves the navigation service to the user list page and re-renders on each page change until
 * disposed. Clear all checks the selected account's rows first, then opens the modal by id and
 * focuses it. Yes or Enter deletes the rows, shows an alert, refreshes the page and re-renders,
 * while No, the close icon or Escape only hide the modal. The Total label shows the shared
 * Globals.TotalCounts, which this component reads but never sets.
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

namespace TorsaVel.Views.Components.SubMenus;

public class UnfollowUserSubMenu : ComponentBase, IDisposable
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
    /// Assigned by the reference capture on the modal div when it renders; it is null until then,
    /// so the focus step checks for it.
    /// </summary>
    public ElementReference? _deleteUnFollowUserModalRef;

    protected override void OnInitialized()
    {
        // A missing or different page is replaced with the user list, so the menu opens on the
        // list tab.
        if (NavService.SelectedPage == null || NavService.SelectedPage != typeof(TorsaVel.Views.Pages.UnfollowUser.UnfUsers))
        {
            NavService.SetPage(typeof(TorsaVel.Views.Pages.UnfollowUser.UnfUsers));
        }
        // Subscribing lets a tab change made anywhere through the navigation service re-render
        // this menu; Dispose must remove it again.
        NavService.OnChangePage += StateHasChanged;
    }

    void NavigateTo(Type pageType)
    {
        NavService.SetPage(pageType);
    }

    public void Dispose()
    {
        // Removing the handler stops the service's event from holding this instance and
        // re-rendering it once it is gone.
        NavService.OnChangePage -= StateHasChanged;
    }

    async Task ClearUnFollowUsers()
    {
        // Hiding comes first so both the Yes button and the Enter key close the dialog the same
        // way.
        await InvokeService.HideModal("clearAllUnFollowUserModal");
        // The delete happens only while the list page is selected; the alert and refresh below run
        // in every case.
        if (NavService.SelectedPage == typeof(TorsaVel.Views.Pages.UnfollowUser.UnfUsers))
        {
            // The delete covers the selected account's rows, as the list does, whatever board is
            // current. The rows keep the type of the follow they copy.
            Db.UnfollowUserMgr.DeleteAlUnlFollowUsers(AccService.SelectedAccount.Id, TaskType.FollowUser);
        }

        await InvokeService.ShowAlert(Globals.Lang.Term("unfUser.cleared"), Globals.Lang.Term("unfUser.allUsersCleared"), "success");
        // Refreshing the page lets the list reload from the database after the rows are gone;
        // StateHasChanged then redraws this menu.
        NavService.RefreshPage();
        StateHasChanged();
    }

    public async Task ShowClearAllUnfollowUserModal()
    {
        Account account = AccService.SelectedAccount;
        BoardManager.Board board = AccService.CurrentBoard;

        // Only the list page gets the empty check; from settings the modal opens straight away.
        if (NavService.SelectedPage == typeof(TorsaVel.Views.Pages.UnfollowUser.UnfUsers))
        {
            var allUnfollowUsers = Db.UnfollowUserMgr.GetUnfollowUsers(account.Id);
            // With no rows, null or zero, an alert replaces the dialog and the method returns, so
            // nothing is asked.
            if (null == allUnfollowUsers || allUnfollowUsers.Count == 0)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("unfUser.noRecord"), Globals.Lang.Term("unfUser.noUnfollowUserFound"), "success");
                return;
            }
        }

        await InvokeService.ShowModal("clearAllUnFollowUserModal");
        await Task.Delay(50); // Give UI time to render
        // Focus moves to the modal div so its onkeydown handler gets Enter and Escape at once; the
        // null check covers a dialog not yet rendered.
        if (_deleteUnFollowUserModalRef != null)
        {
            await _deleteUnFollowUserModalRef.Value.FocusAsync();
        }
    }

    private async Task CancelDeleteUnFollowUser()
    {
        await InvokeService.HideModal("clearAllUnFollowUserModal");
    }

    private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
    {
        // Enter confirms like Yes and Escape cancels like No; other keys are ignored.
        if (e.Key == "Enter")
        {
            await ClearUnFollowUsers();
        }
        else if (e.Key == "Escape")
        {
            await CancelDeleteUnFollowUser();
        }
    }

    /// <summary>
    /// Sequence numbers are literal and in source order so the renderer diffs frames correctly;
    /// keep them unique and unchanged when editing. Frames 15 to 31 render only on the list page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        Type listPage = typeof(TorsaVel.Views.Pages.UnfollowUser.UnfUsers);
        Type settingsPage = typeof(TorsaVel.Views.Pages.UnfollowUser.UnfUserSettings);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tab-sec");

        builder.OpenElement(2, "ul");
        builder.AddAttribute(3, "class", "tab-ul");

        builder.OpenElement(4, "li");
        builder.OpenElement(5, "button");
        // Adds the active class when this tab's page type is the selected one.
        builder.AddAttribute(6, "class", "btn btn-trasparent " + (NavService.SelectedPage == listPage ? "active" : ""));
        // Each handler captures its own local Type, so the two tabs switch to different pages.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(listPage)));
        builder.AddContent(8, Globals.Lang.Term("unfUser.users"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n        ");

        builder.OpenElement(10, "li");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "btn btn-trasparent " + (NavService.SelectedPage == settingsPage ? "active" : ""));
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(settingsPage)));
        builder.AddContent(14, Globals.Lang.Term("unfUser.settings"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Total and Clear all belong to the list view and are left out on the settings page.
        if (NavService.SelectedPage == listPage)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tab-right-sec");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "total-sec");
            builder.AddContent(19, "Total : ");
            // Shows whatever value Globals.TotalCounts holds at render time, as stored by other
            // code.
            builder.AddContent(20, Globals.TotalCounts);
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n                    ");

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btn-theme-2 btn-width-200 clear-btn");
            // The button runs the empty check before any modal is shown.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowClearAllUnfollowUserModal));
            builder.AddAttribute(25, "data-bs-toggle", "tooltip");
            builder.AddAttribute(26, "data-bs-placement", "right");
            builder.AddAttribute(27, "data-bs-title", Globals.Lang.Term("unfUser.clearAll"));
            builder.AddMarkupContent(28, "<img src=\"images/bin.png\" width=\"22\" alt=\"Clear\">\r\n                ");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "clear-txt");
            builder.AddContent(31, Globals.Lang.Term("unfUser.clearAll"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n\r\n");

        builder.OpenElement(33, "div");
        // The id string must be identical to the one used in ShowModal and HideModal, including
        // its capital F.
        builder.AddAttribute(34, "id", "clearAllUnFollowUserModal");
        builder.AddAttribute(35, "class", "modal fade");
        // tabindex -1 allows FocusAsync to focus the div without placing it in the Tab order.
        builder.AddAttribute(36, "tabindex", "-1");
        builder.AddAttribute(37, "role", "dialog");
        builder.AddAttribute(38, "aria-hidden", "true");
        // Keyboard events from any element in the dialog bubble to this handler while it has
        // focus.
        builder.AddAttribute(39, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
        builder.AddElementReferenceCapture(40, reference => _deleteUnFollowUserModalRef = reference);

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
        // Besides the data-bs-dismiss attribute, the click calls CancelDeleteUnFollowUser, which
        // hides the modal by id.
        builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteUnFollowUser));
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
        builder.AddContent(63, Globals.Lang.Term("unfUser.doYouWantToClear"));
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
        builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteUnFollowUser));
        builder.AddContent(72, Globals.Lang.Term("button.no"));
        builder.CloseElement();
        builder.AddMarkupContent(73, "\r\n                ");
        builder.OpenElement(74, "button");
        builder.AddAttribute(75, "type", "button");
        builder.AddAttribute(76, "class", "btn btn-yes m-0");
        // No dismiss attribute here, because ClearUnFollowUsers hides the modal before deleting.
        builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearUnFollowUsers));
        builder.AddContent(78, Globals.Lang.Term("button.yes"));
        builder.CloseElement();
        builder.CloseElement();

        // Closes the modal content, the dialog and the outer modal div, matching the three opens
        // above.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

}
