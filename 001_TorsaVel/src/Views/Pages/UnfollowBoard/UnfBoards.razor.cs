/*
 * Shows a paged list of boards stored for the selected account under the unfollow-board task type,
 * with one button per board that sends an unfollow request and records the outcome. The full list
 * is read from the database into UnfollowBoards, and PagedUnfollowBoards is cut from it using
 * CurrentPage and PageSize. Every paging action changes CurrentPage and then recomputes that
 * slice. The list reloads from the store when the navigation service raises OnClearRecords and
 * after every unfollow attempt, so the display follows saved state. The markup is built by hand,
 * and the page bar collapses to a window around the current page once there are more than three
 * pages.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using Microsoft.JSInterop;
using System.Linq;

namespace TorsaVel.Views.Pages.UnfollowBoard
{
    /// <summary>
    /// Implements IAsyncDisposable so the OnClearRecords subscription made in OnInitialized can be
    /// removed, and tooltips hidden, when the component is torn down.
    /// </summary>
    public class UnfBoards : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Holds every stored board for the selected account. LoadUnfollowBoards replaces it as a
        /// whole rather than editing it in place.
        /// </summary>
        public List<UnfollowBoardManager.UnfollowBoard> UnfollowBoards { get; set; } = new List<UnfollowBoardManager.UnfollowBoard>();
        /// <summary>
        /// Rendering reads only this slice, so it must be recomputed through UpdatePagedData after
        /// any change to UnfollowBoards, CurrentPage or PageSize.
        /// </summary>
        public List<UnfollowBoardManager.UnfollowBoard> PagedUnfollowBoards { get; set; } = new List<UnfollowBoardManager.UnfollowBoard>();
        /// <summary>
        /// Page numbers are 1-based, so page 1 starts at index 0 of UnfollowBoards.
        /// </summary>
        private int CurrentPage = 1;
        private int _pageSize = 50;

        private int PageSize
        {
            get => _pageSize;
            set
            {
                // The setter recomputes the slice at once, so the next render already uses the new
                // size.
                _pageSize = value;
                CurrentPage = 1; // Reset to first page when page size changes
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Rounds up so a partial last page counts: 120 boards at 50 per page give 2.4, which
        /// becomes 3 pages. An empty list gives 0 pages.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)UnfollowBoards.Count / PageSize);

        [Inject] private Updater Updater { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; }
        [Inject] private Pinterest Pinterest { get; set; }
        [Inject] private LoginMgr LoginMgr { get; set; }
        [Inject] private AppState AppState { get; set; }
        [Inject] private LoadingService LoadService { get; set; }
        [Inject] private TaskRunnerService TaskRunnerService { get; set; }
        [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; }
        [Inject] private NavigationService NavService { get; set; }
        [Inject] private AccountService AccService { get; set; }
        [Inject] private NavigationManager Navigator { get; set; }
        [Inject] private InvokeService InvokeService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }

        [Inject] private DBManager Db { get; set; }

        protected override void OnInitialized()
        {
            // Unsubscribed in DisposeAsync, so the service does not keep calling into a disposed
            // page.
            this.NavService.OnClearRecords += NavService_OnUpdatePage;
            // Runs before the first render, so the first render already has the slice and the
            // count.
            LoadUnfollowBoards();

        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender) // Only run on first load
            {
                // Calls a JavaScript function by name through JS interop. It runs only after the
                // first render because the elements must exist in the DOM first.
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        private void NavService_OnUpdatePage()
        {
            LoadUnfollowBoards();
            // Needed because this runs from a service event rather than a UI event, and Blazor
            // does not re-render after those on its own.
            StateHasChanged();
        }

        /// <summary>
        /// Rebuilds the list from the store rather than patching it in memory, so it always shows
        /// what was saved. CurrentPage is kept across reloads. If the list shrinks so the current
        /// page starts past its end, CurrentPage moves back to the last page that still exists.
        /// </summary>
        private void LoadUnfollowBoards()
        {
            // Requires a selected account, because its Id is read without a null check.
            UnfollowBoards = Db.UnfollowBoardMgr.GetUnfollowBoards(AccService.SelectedAccount.Id, DBGlobals.TaskType.Unfollow_Board);
            // Publishes the total to a shared static value before the page-change notice below, so
            // anything reacting to that notice reads the new count.
            Globals.TotalCounts = UnfollowBoards.Count;
            if (CurrentPage > TotalPages && TotalPages > 0)
                CurrentPage = TotalPages;
            UpdatePagedData();

            NavService.NotifyPageChange();
        }

        /// <summary>
        /// Checks the feature limit, sends the request and records success or failure on both the
        /// board row and a report. The finally block always reloads the list and removes the wait
        /// overlay.
        /// </summary>
        private async Task UnfollowNow(UnfollowBoardManager.UnfollowBoard board)
        {
            try
            {
                // ✅ Check if unfollowing boards is allowed
                if (!await Globals.IsFeatureAllowed("unfollowBoard", 1, AppState, Db))
                {
                    AppState.ToggleUpgradePopup(true,Globals.Lang.Term("main.freeVersionLimitExe"));
                    return;
                }                            

                // Set before the request, so this flag is part of the object written by
                // UpdateUnfollowBoard on either outcome. If an exception is thrown, nothing is
                // written and the reload in finally discards it.
                board.IsHide = true;

                LoadService.ShowWait(Globals.Lang.Term("pin.pleaseWait"), "Unfollowing board", showCancel: false);

                // Send the unfollow request
                (bool success, string resData) result = await Pinterest.UnFollowBoard(AccService.SelectedAccount, board.UnfollowBoardId);

                if (result.success)
                {
                    board.IsPosted = true;

                    Db.UnfollowBoardMgr.UpdateUnfollowBoard(board);
                    // The report is tied to the account's CurrentBoard and its name, with the
                    // unfollowed board's own Id passed last. Here the flag argument is false,
                    // while the failure branch passes true.
                    Db.ReportMgr.SaveReport(result.resData, AccService.SelectedAccount.Id, AccService.CurrentBoard.Id, AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName, AccService.CurrentBoard.BoardName, DBGlobals.TaskType.Unfollow_Board, false, board.Id);

                    await InvokeService.ShowAlert(Globals.Lang.Term("unfBoard.alert-success"), Globals.Lang.Term("unfBoard.alert-boardUnfollowed"), "success");
                }
                else
                {
                    // Both the error text and IsPosted = false are written, so a failed row is
                    // stored with the reason it failed.
                    board.IsError = true;
                    board.ErrorName = result.resData;
                    board.IsPosted = false;

                    Db.UnfollowBoardMgr.UpdateUnfollowBoard(board);
                    Db.ReportMgr.SaveReport(result.resData, AccService.SelectedAccount.Id, AccService.CurrentBoard.Id, AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName, AccService.CurrentBoard.BoardName, DBGlobals.TaskType.Unfollow_Board, true, board.Id);

                    // The raw response text is placed directly into the alert message.
                    await InvokeService.ShowAlert(Globals.Lang.Term("unfBoard.alert-error"), $"Board could not be unfollowed: {result.resData}", "error");
                }
            }
            catch (Exception ex)
            {
                // Covers exceptions from the feature check, the request and the database writes.
                // Any database write made before the throw stays saved.
                await InvokeService.ShowAlert(Globals.Lang.Term("unfBoard.alert-error"), $"An error occurred while unfollowing board: {ex.Message}", "error");
                Console.WriteLine($"Error in UnfollowNow: {ex.Message}");
            }
            finally
            {
                // Reloading rebuilds the slice from saved rows. StateHasChanged is needed because
                // this method is async and may finish after the event's own render.
                LoadUnfollowBoards();
                StateHasChanged();

                LoadService.HideWait();
            }
        }

        private void UpdatePagedData()
        {
            // For page 2 at size 50, this skips 50 and takes items 51 to 100. On a last page of 20
            // items, Take returns just those 20.
            PagedUnfollowBoards = UnfollowBoards
                .Skip((CurrentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();
        }

        // Paging Methods
        private void PreviousPage()
        {
            // Guards against going below page 1. The disabled CSS class on the button does not
            // block the click by itself.
            if (CurrentPage > 1)
            {
                CurrentPage--;
                UpdatePagedData();
            }
        }

        private void NextPage()
        {
            // Stops at TotalPages. When the list is empty, TotalPages is 0 and nothing changes.
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                UpdatePagedData();
            }
        }

        private void GoToPage(int page)
        {
            // Page numbers outside 1 to TotalPages are ignored, which leaves the current page as
            // it is.
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                UpdatePagedData();
            }
        }

        public async ValueTask DisposeAsync()
        {
            NavService.OnClearRecords -= NavService_OnUpdatePage;
            // Hides any tooltip still open so it does not stay on screen after the page is gone.
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Sequence numbers are fixed per source position. Reusing the same numbers on each loop
        /// pass is how Blazor expects repeated content to be written, so its diff can match
        /// elements across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "middle-sec middle-sec-main scrollable");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row justify-content-between");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md-12");

            // Board list
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "scroll-sec");
            // An empty slice shows the no-results block instead of rows. The pager below uses the
            // same test, so it is hidden in that case.
            if (PagedUnfollowBoards != null && PagedUnfollowBoards.Any())
            {
                // Each pass of foreach has its own board variable, so each button's lambda refers
                // to its own row.
                foreach (var board in PagedUnfollowBoards)
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");

                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "src", board.ImageThumbnail);
                    builder.AddAttribute(14, "class", "search-img mx-auto");
                    builder.AddAttribute(15, "alt", "image");
                    // The board's Url is appended directly after the site host and opened in the
                    // browser, so it is treated as a path on that host.
                    builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await Globals.OpenLinkInBrowser("https://pinterest.com" + board.Url)));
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
                    builder.AddContent(27, board.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "mb-1 search-con");
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "search-title");
                    builder.AddContent(33, Globals.Lang.Term("unfBoard.CreatorName"));
                    builder.CloseElement();
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "search-con");
                    builder.AddContent(37, board.CreatorFirstName);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "mb-1 search-con");
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "search-title");
                    builder.AddContent(43, Globals.Lang.Term("unfBoard.pins"));
                    builder.CloseElement();
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "search-con");
                    builder.AddContent(47, board.PinCount.ToString());
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "mb-0 search-con");
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "search-title");
                    builder.AddContent(53, Globals.Lang.Term("unfBoard.addedOn"));
                    builder.CloseElement();
                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "class", "search-con");
                    builder.AddContent(57, board.CollectedOn);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "mb-2 search-con");
                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "search-title");
                    builder.AddContent(63, Globals.Lang.Term("unfBoard.privacy"));
                    builder.CloseElement();
                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "search-con");
                    builder.AddContent(67, board.Privacy);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "d-flex gap-1 mt-2 align-items-center flex-wrap");
                    builder.OpenElement(71, "button");
                    builder.AddAttribute(72, "class", "btn btn-theme-3 btn-width-200");
                    // The handler returns UnfollowNow's task, so Blazor waits for it to finish
                    // before the render that follows the event.
                    builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UnfollowNow(board)));
                    // Adds the icon as raw markup, unescaped, ahead of the translated label.
                    builder.AddMarkupContent(74, "<img src=\"images/un-f.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(75, Globals.Lang.Term("unfBoard.UnfollowNow"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "container");
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "row justify-content-between");
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "col-md-12 text-center my-5");
                builder.AddMarkupContent(82, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\">");
                builder.OpenElement(83, "p");
                builder.AddAttribute(84, "class", "text-muted");
                builder.AddAttribute(85, "style", "font-size: 24px;");
                builder.AddContent(86, Globals.Lang.Term("unfBoard.noResult"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Paging
            if (PagedUnfollowBoards != null && PagedUnfollowBoards.Any())
            {
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");

                builder.OpenElement(89, "div");
                builder.OpenElement(90, "label");
                builder.AddAttribute(91, "class", "showing-tb-no fw-500");
                builder.AddContent(92, "Showing ");
                // On page 3 of 120 boards at size 50, this shows "101 to 120 of 120". Math.Min
                // keeps the upper figure at the real count.
                builder.AddContent(93, (CurrentPage - 1) * PageSize + 1);
                builder.AddContent(94, " to ");
                builder.AddContent(95, Math.Min(CurrentPage * PageSize, UnfollowBoards.Count));
                builder.AddContent(96, " of ");
                builder.AddContent(97, UnfollowBoards.Count);
                builder.AddContent(98, " entries");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "paging-sec");

                builder.OpenElement(102, "button");
                // Only styles the button. PreviousPage does its own bounds check.
                builder.AddAttribute(103, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
                builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                builder.AddContent(105, Globals.Lang.Term("button.previous"));
                builder.CloseElement();

                // With three pages or fewer, every page number is listed. Beyond that, only a
                // window is shown.
                if (TotalPages <= 3)
                {
                    for (int i = 1; i <= TotalPages; i++)
                    {
                        // Copies i for the lambda. Without the copy, every button would share the
                        // loop variable and click with its final value, TotalPages + 1, which
                        // GoToPage rejects.
                        var page = i;
                        builder.OpenElement(106, "button");
                        builder.AddAttribute(107, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(109, page);
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(110, "button");
                    builder.AddAttribute(111, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(1)));
                    builder.AddMarkupContent(113, "1");
                    builder.CloseElement();

                    // The leading ellipsis appears only when the window starts after page 2. At
                    // CurrentPage 2, the window already begins at 2.
                    if (CurrentPage > 2)
                    {
                        builder.AddMarkupContent(114, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    // The window covers the neighbours of the current page without repeating the
                    // first and last pages. With 10 pages at page 5, this gives 1 … 4 5 6 … 10. At
                    // page 10, it gives 1 … 9 10. At page 1 with 4 pages, it gives 1 2 … 4.
                    for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                    {
                        var page = i;
                        builder.OpenElement(115, "button");
                        builder.AddAttribute(116, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(118, page);
                        builder.CloseElement();
                    }

                    // The trailing ellipsis is omitted when the window already reaches TotalPages
                    // - 1, as it does on the last two pages. Like the leading one, it is plain
                    // markup with no click handler.
                    if (CurrentPage < TotalPages - 1)
                    {
                        builder.AddMarkupContent(119, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    builder.OpenElement(120, "button");
                    builder.AddAttribute(121, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                    // TotalPages is read when the button is clicked, so the button goes to the
                    // last page as it stands at that moment.
                    builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                    builder.AddContent(123, TotalPages);
                    builder.CloseElement();
                }

                builder.OpenElement(124, "button");
                // On the last page this class is applied. NextPage also refuses to move past
                // TotalPages on its own.
                builder.AddAttribute(125, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
                builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                builder.AddContent(127, Globals.Lang.Term("button.next"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
