/*
 * Renders the upload section's sub-menu by hand with a RenderTreeBuilder. It shows three tab
 * buttons that switch NavService's selected page, an action bar on the search results and pending
 * tabs only, and a confirmation modal for clearing uploads. The component subscribes to
 * NavService.OnChangePage so the tabs re-render on each page change, and removes that subscription
 * in Dispose. Clearing takes two steps: ShowClearAllUploadsModal checks that the current tab has
 * records and opens the modal, then ClearAllUploads deletes them for the current board and
 * account, shows an alert and calls NavService.RefreshPage.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using TorsaVel.Api;
using TorsaVel.Classes;
using static TorsaVel.Classes.Globals;
using TorsaVel.Services;
using TorsaVel.Update;
using TorsaVel.Views.Pages.Upload;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using static VelvotiaModels.HarddriveImageManager;

namespace TorsaVel.Views.Components.SubMenus
{
    public class UploadSubMenu : ComponentBase, IDisposable, IAsyncDisposable
    {
        #region Injected Lib
        [Inject] private Updater Updater { get; set; } = null!;
        [Inject] private HttpClient HttpClient { get; set; } = null!;
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; } = null!;
        [Inject] private Pinterest Pinterest { get; set; } = null!;
        [Inject] private LoginMgr LoginMgr { get; set; } = null!;
        [Inject] private AppState AppState { get; set; } = null!;
        [Inject] private LoadingService LoadService { get; set; } = null!;
        [Inject] private TaskRunnerService TaskRunnerService { get; set; } = null!;
        [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; } = null!;
        [Inject] private NavigationService NavService { get; set; } = null!;
        [Inject] private AccountService AccService { get; set; } = null!;
        [Inject] private NavigationManager Navigator { get; set; } = null!;
        [Inject] private InvokeService InvokeService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private VelvotiaModels.DBManager Db { get; set; } = null!;
        #endregion



        /// <summary>
        /// Set by the element reference capture on the modal's outer div during rendering, so it
        /// stays null until the modal has rendered once. It is used to move keyboard focus into the
        /// modal.
        /// </summary>
        public ElementReference? _deleteAllUploadsModalRef = null;
        protected override void OnInitialized()
        {
            // When the sub-menu initializes, the selected page ends up as UploadSearchResults.
            // SetPage runs only when that page is not already selected.
            if (NavService.SelectedPage == null || NavService.SelectedPage != typeof(UploadSearchResults))
            {
                NavService.SetPage(typeof(UploadSearchResults));
            }
            // Re-renders on each page change, so the active tab class and the action bar follow
            // NavService.SelectedPage.
            NavService.OnChangePage += StateHasChanged;
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Bootstrap tooltips are set up once, after the first render, because the
                // data-bs-toggle elements exist in the DOM only from then on.
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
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


        private async Task ClearAllUploads()
        {
            await InvokeService.HideModal("clearUploadsModal");
            // The selected tab decides which records are deleted: saved upload images on the
            // search results tab, queued ones on the pending tab. Both are filtered to the current
            // board, the selected account and the picture-upload task type.
            if (NavService.SelectedPage == typeof(UploadSearchResults))
            {
                Db.HarddriveImageMgr.DeleteImages(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, VelvotiaModels.DBGlobals.TaskType.PICTURE_UPLOAD);
            }
            else if (NavService.SelectedPage == typeof(UploadPending))
            {
                Db.HarddriveImageMgr.DeletePendingImages(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, VelvotiaModels.DBGlobals.TaskType.PICTURE_UPLOAD);
            }

            // Reached after either delete branch. A delete that throws skips the alert, the
            // refresh and the re-render.
            await InvokeService.ShowAlert(Lang.Term("upload.cleared"), Lang.Term("upload.allUploadsDeleted"), "success");
            NavService.RefreshPage();
            this.StateHasChanged();
        }
        public async Task ShowClearAllUploadsModal()
        {
            // A null or empty record list on the current tab shows an info alert and returns
            // before the modal opens, so the confirmation appears only when there is something to
            // clear. GetImages is checked on the search results tab and GetQueuedImages on the
            // pending tab.
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (NavService.SelectedPage == typeof(UploadSearchResults))
            {
                var imgs = Db.HarddriveImageMgr.GetImages(board.Id, account.Id);
                if (imgs == null || imgs.Count == 0)
                {
                    await InvokeService.ShowAlert(Lang.Term("upload.noRecord"),Lang.Term("upload.noUploadImageFound"), "info");
                    return;
                }
            }
            else if (NavService.SelectedPage == typeof(UploadPending))
            {
                var imgs = Db.HarddriveImageMgr.GetQueuedImages(board.Id, account.Id);
                if (imgs == null || imgs.Count == 0)
                {
                    await InvokeService.ShowAlert(Lang.Term("upload.noRecord"), Lang.Term("upload.noUploadPending"), "info");
                    return;
                }
            }

            await InvokeService.ShowModal("clearUploadsModal");

            // The short pause gives showModal time to display the dialog before focus moves into
            // it, so Enter and Escape reach HandleDeleteModalKeyDown.
            await Task.Delay(50);
            if (_deleteAllUploadsModalRef.HasValue)
            {
                await _deleteAllUploadsModalRef.Value.FocusAsync();
            }
        }
        private async Task CancelDeleteUploads()
        {
            await InvokeService.HideModal("clearUploadsModal");
        }
        /// <summary>
        /// Handles keys while the modal has focus: Enter confirms like the Yes button, Escape
        /// cancels like No, and any other key is ignored.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await ClearAllUploads();
            }
            else if (e.Key == "Escape")
            {
                await CancelDeleteUploads();
            }
        }

        /// <summary>
        /// Only raises AccountService.OnClickMove; the moving itself is left to whichever component
        /// subscribes.
        /// </summary>
        private void MovePageToQueue()
        {
            AccService.NotifyClickMove();
        }

        public async ValueTask DisposeAsync()
        {
            // Removes the page-change subscription first, then hides any open tooltips so none
            // stay on screen after the menu goes away.
            Dispose();
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Sequence numbers are fixed per source position, as the Blazor diff requires. The tab
        /// buttons take 4 to 6 and the modal takes 40, each as a region with its own numbering, so
        /// helper output never collides with the 10 to 38 range used here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-sec");

            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "tab-ul");
            RenderTabButton(builder, 4, typeof(UploadSearchResults), "upload.searchResult");
            RenderTabButton(builder, 5, typeof(UploadPending), "upload.pendingImages");
            RenderTabButton(builder, 6, typeof(UploadSettings), "upload.settings");
            builder.CloseElement();

            // The action bar appears only on the search results and pending tabs, and the move
            // icon only on search results.
            var isSearchResults = NavService.SelectedPage == typeof(UploadSearchResults);
            var isPending = NavService.SelectedPage == typeof(UploadPending);
            if (isSearchResults || isPending)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "d-flex gap-3 px-3 align-items-center");
                if (isSearchResults)
                {
                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "src", "images/move-black.png");
                    builder.AddAttribute(14, "class", "img-set sidebar-icon cursor-pointer");
                    builder.AddAttribute(15, "alt", "Account Image");
                    builder.AddAttribute(16, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(17, "data-bs-placement", "right");
                    builder.AddAttribute(18, "data-bs-title", Lang.Term("upload.moveCurrentPageUploadsToQueue"));
                    builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MovePageToQueue));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tab-right-sec");

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "total-sec");
                builder.AddContent(24, "Total : ");
                // Shows the shared Globals.TotalCounts value as it stands at render time. The menu
                // re-renders when the page changes or StateHasChanged runs.
                builder.AddContent(25, Globals.TotalCounts);
                builder.CloseElement();

                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", "btn btn-theme-2 btn-width-200 clear-btn");
                // Clicking Clear All deletes nothing by itself; it runs the record check and then
                // opens the confirmation modal.
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowClearAllUploadsModal));
                builder.AddAttribute(29, "data-bs-toggle", "tooltip");
                builder.AddAttribute(30, "data-bs-placement", "right");
                builder.AddAttribute(31, "data-bs-title", Lang.Term("upload.clearAll"));
                builder.AddMarkupContent(32, "<img src=\"images/bin.png\" width=\"22\" alt=\"Clear\"> ");
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "clear-txt");
                builder.AddContent(35, Lang.Term("upload.clearAll"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            RenderClearUploadsModal(builder, 40);
        }

        /// <summary>
        /// Renders one tab inside a region opened at the caller's sequence number, so the inner
        /// numbers 0 to 4 can repeat for each tab. The button gets the active class when its page
        /// is selected. The click lambda captures pageType, so each tab navigates to its own page.
        /// </summary>
        private void RenderTabButton(RenderTreeBuilder builder, int sequence, Type pageType, string termKey)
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
        /// The modal markup is rendered on every pass but stays hidden until showModal is called
        /// with its id. That id, clearUploadsModal, must match the id passed to ShowModal and
        /// HideModal.
        /// </summary>
        private void RenderClearUploadsModal(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "clearUploadsModal");
            builder.AddAttribute(2, "class", "modal fade");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "role", "dialog");
            builder.AddAttribute(5, "aria-hidden", "true");
            // Key presses inside the modal go to HandleDeleteModalKeyDown. They arrive only once
            // focus is inside the modal, which ShowClearAllUploadsModal sets after opening it.
            builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            builder.AddElementReferenceCapture(7, reference => _deleteAllUploadsModalRef = reference);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-content");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "modal-header py-1");
            builder.AddMarkupContent(14, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "data-bs-dismiss", "modal");
            builder.AddAttribute(19, "aria-label", "Close");
            // The header close button and the No button both call CancelDeleteUploads, which hides
            // the modal through JS in addition to the data-bs-dismiss attribute.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteUploads));
            builder.AddMarkupContent(21, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "modal-body");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(26, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">");
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "mb-0 modal-para");
            builder.AddContent(29, Lang.Term("upload.doYouWantToClearAll"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "modal-footer text-end");
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(35, "data-bs-dismiss", "modal");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteUploads));
            builder.AddContent(37, Lang.Term("button.no"));
            builder.CloseElement();
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "class", "btn btn-yes m-0");
            // Yes goes straight to ClearAllUploads, the same path as pressing Enter.
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAllUploads));
            builder.AddContent(42, Lang.Term("button.yes"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }
    }
}
