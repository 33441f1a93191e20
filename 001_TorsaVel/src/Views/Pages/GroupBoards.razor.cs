/*
 * Keyword search UI over group boards that an injected Pinterest service returns, built as a
 * hand-written Blazor render tree. The data sits in three lists: GroupBoardList accumulates raw
 * results, FilteredGroupBoardList is derived from it by the filter term and current sort, and
 * PagedGroupBoardList is the slice of the filtered list for CurrentPage. A new search replaces the
 * raw list and "see more" appends to it; both then call FilterData, which rebuilds the filtered
 * list, returns to page 1, reapplies the sort and re-slices. Sort, page-size and page-navigation
 * handlers work only on the filtered list and then re-slice, so the raw list is left in its
 * fetched order.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static TorsaVel.Api.Pinterest;
using static TorsaVel.Update.Updater;

namespace TorsaVel.Views.Pages
{
    /// <summary>
    /// All search, filter, sort and paging state lives in fields of this component instance, so it
    /// persists across renders; each event handler changes those fields and BuildRenderTree reads
    /// them on the next render.
    /// </summary>
    public class GroupBoards : ComponentBase
    {
        #region [Properties]

        [Inject]
        private Updater Updater { get; set; }

        [Inject]
        private HttpClient HttpClient { get; set; }

        [Inject]
        private VelvotiaAIApi VelvotiaAIApi { get; set; }

        /// <summary>
        /// Besides running the search, this service carries the SearchCount and LastAddedBookmark
        /// values that SeeMoreGroupBoards reads to ask for the next batch.
        /// </summary>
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
        /// Written by the search box's onchange binder, so it updates when the box loses focus or
        /// Enter is pressed; SeeMoreGroupBoards reuses whatever value it holds at that moment.
        /// </summary>
        public string Keyword { get; set; } = string.Empty;
        /// <summary>
        /// Written on every input event of the filter box, and each change re-runs FilterData
        /// immediately.
        /// </summary>
        public string FilterTerm { get; set; } = string.Empty;

        /// <summary>
        /// An empty value, or any value other than the five column names matched in ApplySort,
        /// leaves the filtered list in its current order.
        /// </summary>
        public string SortColumn { get; set; } = "";  // Track sorted column
        public bool SortAscending { get; set; } = true; // Toggle sorting order

        /// <summary>
        /// The raw results, replaced by a new search and extended by "see more"; the other two
        /// lists are always rebuilt from it and never written back to it.
        /// </summary>
        public List<GroupBoard> GroupBoardList { get; set; } = new List<GroupBoard>();
        /// <summary>
        /// Replaced with a new list instance by FilterData and ApplySort rather than edited in
        /// place.
        /// </summary>
        public List<GroupBoard> FilteredGroupBoardList { get; set; } = new List<GroupBoard>();
        /// <summary>
        /// Holds at most PageSize items; it is recomputed by UpdatePagedData after each filter,
        /// sort, page or page-size change.
        /// </summary>
        public List<GroupBoard> PagedGroupBoardList { get; set; } = new List<GroupBoard>();
        /// <summary>
        /// One-based page index into FilteredGroupBoardList.
        /// </summary>
        private int CurrentPage = 1;
        // Number of records to show per page. Default is 50.
        private int _pageSize = 50;
        /// <summary>
        /// Set from the page-size select, whose options are 10, 25, 50 and 100.
        /// </summary>
        private int PageSize
        {
            get => _pageSize;
            set
            {
                // Update the page size and reset to the first page
                _pageSize = value;
                // Returning to page 1 keeps the old page number from pointing past the end, e.g.
                // page 4 at size 10 has no rows once the size becomes 100.
                CurrentPage = 1;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Rounds up so a partial last page counts, e.g. 101 filtered boards at 50 per page give
        /// Ceiling(2.02) = 3; an empty filtered list gives 0.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)FilteredGroupBoardList.Count / PageSize);
        #endregion

        #region [Methods]

        /// <summary>
        /// Starts a fresh search: checks the feature gate, then the keyword, shows a wait overlay,
        /// requests the first batch and on success replaces the whole result set.
        /// </summary>
        private async Task SearchGroupBoards()
        {
            // The gate runs before anything else, so a blocked user sees only the upgrade popup
            // and no request is sent.
            if (!await Globals.IsFeatureAllowed("SearchGroupBoards", 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            // Only null or empty is rejected here; a keyword of spaces still goes to the search.
            if (string.IsNullOrEmpty(Keyword))
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("groupBoard.alert-info"), Globals.Lang.Term("groupBoard.alert-pleaseEnterKeyword"), "info");
                return;
            }

            LoadService.ShowWait(Globals.Lang.Term("groupBoard.FatchingBoardWait"));

            // An empty bookmark and a count of 1 ask for the first batch; the tuple's first item
            // flags success and the second carries the boards.
            var grData = await Pinterest.SearchGroupBoards(AccService.SelectedAccount, Keyword, "", 1);

            // The overlay is hidden before the result is checked, so both the success and error
            // branches leave it closed.
            LoadService.HideWait();
            if (grData.Item1)
            {
                GroupBoardList.Clear();
                // The list is replaced rather than appended so results from an earlier keyword do
                // not mix with the new ones.
                GroupBoardList = grData.Item2;
                // Rebuilds the filtered and paged lists with the existing filter term and sort
                // column still applied.
                FilterData();
                // Requests a re-render through the component's dispatcher after the awaited call.
                await InvokeAsync(StateHasChanged);
            }
            else
                await InvokeService.ShowAlert(Globals.Lang.Term("groupBoard.alert-error"), Globals.Lang.Term("groupBoard.alert-somethingWentWrong"), "error");
        }

        /// <summary>
        /// Fetches the next batch for the current Keyword by bumping the shared SearchCount and
        /// passing the stored bookmark; unlike SearchGroupBoards it runs no feature gate or keyword
        /// check.
        /// </summary>
        private async Task SeeMoreGroupBoards()
        {
            Pinterest.SearchCount += 1;
            LoadService.ShowWait(Globals.Lang.Term("groupBoard.FatchingMoreBoardWait"));
            var grData = await Pinterest.SearchGroupBoards(AccService.SelectedAccount, Keyword, Pinterest.LastAddedBookmark, Pinterest.SearchCount);

            LoadService.HideWait();
            if (grData.Item1)
            {
                // Appended so earlier batches stay in the table; FilterData then returns the view
                // to page 1.
                GroupBoardList.AddRange(grData.Item2);
                FilterData();
                await InvokeAsync(StateHasChanged);
            }
            else
                await InvokeService.ShowAlert(Globals.Lang.Term("groupBoard.alert-error"), Globals.Lang.Term("groupBoard.alert-somethingWentWrong"), "error");
        }

        /// <summary>
        /// Rebuilds FilteredGroupBoardList from GroupBoardList, then resets the page, reapplies the
        /// sort and re-slices, in that order, because the slice depends on both the filter and the
        /// sort.
        /// </summary>
        private void FilterData()
        {
            if (string.IsNullOrWhiteSpace(FilterTerm))
            {
                // A copy is taken so the filtered list is a separate instance and later sorting or
                // appending to the raw list does not change one through the other.
                FilteredGroupBoardList = new List<GroupBoard>(GroupBoardList);
            }
            else
            {
                // Title and owner match case-insensitively and a null Title or OwnerName counts as
                // no match; the numeric columns match on their text form, so the term "12" matches
                // a board with 120 or 312 pins.
                FilteredGroupBoardList = GroupBoardList
                    .Where(board =>
                        (board.Title?.Contains(FilterTerm, StringComparison.OrdinalIgnoreCase) == true) ||
                        (board.OwnerName?.Contains(FilterTerm, StringComparison.OrdinalIgnoreCase) == true) ||
                        (board.Pins.ToString()?.Contains(FilterTerm) == true) ||
                        (board.Collaborators.ToString()?.Contains(FilterTerm) == true) ||
                        (board.Followers.ToString()?.Contains(FilterTerm) == true)
                    ).ToList();
            }
            // Resets to page 1 because the filtered count can shrink, e.g. on page 3 at 50 per
            // page a filter leaving 20 boards would skip 100 and show nothing.
            CurrentPage = 1;

            // Apply sorting if any
            ApplySort();

            // Update paginated data
            UpdatePagedData();
        }

        /// <summary>
        /// Handles a header click: the same column flips the direction, a different column starts
        /// ascending; clicking Pins twice gives ascending then descending, and clicking Title next
        /// gives Title ascending.
        /// </summary>
        private void SortData(string column)
        {
            if (column == SortColumn)
            {
                SortAscending = !SortAscending; // Toggle sorting order
            }
            else
            {
                SortColumn = column;
                SortAscending = true; // Default to ascending on new column
            }

            // CurrentPage is kept, so after a sort the user stays on the same page number and sees
            // the reordered rows for it.
            ApplySort(); // Apply sorting immediately
            UpdatePagedData(); // Update pagination after sorting
        }

        /// <summary>
        /// Reorders FilteredGroupBoardList by SortColumn and SortAscending into a new list; OrderBy
        /// is stable, so boards with equal keys keep their relative order, and with the default
        /// string comparer null titles or owners come first when ascending.
        /// </summary>
        private void ApplySort()
        {
            FilteredGroupBoardList = SortColumn switch
            {
                "Title" => SortAscending
                    ? FilteredGroupBoardList.OrderBy(b => b.Title).ToList()
                    : FilteredGroupBoardList.OrderByDescending(b => b.Title).ToList(),

                "OwnerName" => SortAscending
                    ? FilteredGroupBoardList.OrderBy(b => b.OwnerName).ToList()
                    : FilteredGroupBoardList.OrderByDescending(b => b.OwnerName).ToList(),

                "Pins" => SortAscending
                    ? FilteredGroupBoardList.OrderBy(b => b.Pins).ToList()
                    : FilteredGroupBoardList.OrderByDescending(b => b.Pins).ToList(),

                "Collaborators" => SortAscending
                    ? FilteredGroupBoardList.OrderBy(b => b.Collaborators).ToList()
                    : FilteredGroupBoardList.OrderByDescending(b => b.Collaborators).ToList(),

                "Followers" => SortAscending
                    ? FilteredGroupBoardList.OrderBy(b => b.Followers).ToList()
                    : FilteredGroupBoardList.OrderByDescending(b => b.Followers).ToList(),

                _ => FilteredGroupBoardList, // Avoid resetting if no sorting applied
            };
        }

        /// <summary>
        /// Maps a column to an icon class: "fa-sort" when it is not the sorted column, otherwise
        /// "fa-sort-up" or "fa-sort-down" by direction.
        /// </summary>
        private string GetSortIcon(string column)
        {
            if (SortColumn != column)
                return "fa-sort";
            return SortAscending ? "fa-sort-up" : "fa-sort-down";
        }

        /// <summary>
        /// Skips whole earlier pages and takes one page, e.g. page 2 at size 25 gives items 26 to
        /// 50; near the end Take returns whatever is left.
        /// </summary>
        private void UpdatePagedData()
        {
            PagedGroupBoardList = FilteredGroupBoardList
                                  .Skip((CurrentPage - 1) * PageSize)
                                  .Take(PageSize)
                                  .ToList();
        }

        private void PreviousPage()
        {
            // The guard keeps CurrentPage at 1 or above.
            if (CurrentPage > 1)
            {
                CurrentPage--;
                UpdatePagedData();
            }
        }

        private void NextPage()
        {
            // When TotalPages is 0 or 1 this test fails, so the call does nothing.
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                UpdatePagedData();
            }
        }

        private void GoToPage(int page)
        {
            // Out-of-range page numbers are ignored instead of clamped.
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                UpdatePagedData();
            }
        }
        #endregion

        #region [Layout]

        /// <summary>
        /// Builds the markup in code, with each sequence number fixed to a source position so the
        /// renderer can match elements between renders; loops reuse the same numbers on every pass.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Static arrow images with no handlers of their own; a click on them reaches the
            // header cell's onclick.
            const string sortArrowsMarkup = "<div class=\"flex-shrink-0\"><button class=\"btn btn-transparent p-0 btn-up-arrow\"><img src=\"images/go-up.png\" width=\"20\" alt=\"image\"></button><button class=\"btn btn-transparent p-0\"><img src=\"images/go-down.png\" width=\"20\" alt=\"image\"></button></div>";

            // Emits one sortable header cell; the region gives its inner sequence numbers 0 to 6
            // their own scope, so calls with different outer numbers (95, 104, 113, 122, 131) do
            // not collide.
            void SortHeader(int sequence, string column, string termKey)
            {
                builder.OpenRegion(sequence);
                builder.OpenElement(0, "th");
                // The lambda captures this call's column, so each header sorts its own field.
                builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortData(column)));
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "d-flex justify-content-between tb-th-con");
                builder.OpenElement(4, "div");
                builder.AddContent(5, Globals.Lang.Term(termKey));
                builder.CloseElement();
                builder.AddMarkupContent(6, sortArrowsMarkup);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseRegion();
            }

            // Search bar
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-sec-group");
            builder.OpenElement(2, "h4");
            builder.AddAttribute(3, "class", "err-txt");
            builder.AddContent(4, Globals.Lang.Term("groupBoard.searchGroupBoards"));
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tab-right-sec");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "total-sec");
            builder.AddContent(10, Globals.Lang.Term("groupBoard.search"));
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "position-relative");
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "type", "text");
            builder.AddAttribute(16, "class", "form-control search-int wd-250");
            builder.AddAttribute(17, "placeholder", Globals.Lang.Term("groupBoard.enterAnyKeyword"));
            // Two-way binding: the value is formatted in, the binder writes the changed text back
            // to Keyword, and SetUpdatesAttributeName tells the renderer that the event changes
            // "value" so its diff stays in step with the DOM.
            builder.AddAttribute(18, "value", BindConverter.FormatValue(Keyword));
            builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { Keyword = value; }, Keyword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(20, "<img src=\"images/search.png\" class=\"search-icon\" alt=\"image\">");
            builder.CloseElement();

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btn-theme-2 btn-width-200 clear-btn");
            // Because the callback's receiver is this component, the component re-renders once the
            // async search finishes.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchGroupBoards));
            builder.AddAttribute(25, "data-bs-toggle", "tooltip");
            builder.AddAttribute(26, "data-bs-placement", "right");
            builder.AddAttribute(27, "data-bs-title", Globals.Lang.Term("groupBoard.clickHereTosearch"));
            builder.AddMarkupContent(28, "<img src=\"images/right-arrow.png\" width=\"22\" alt=\"image\"> ");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "clear-txt");
            builder.AddContent(31, Globals.Lang.Term("groupBoard.go"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Results
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "middle-sec middle-sec-main");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "container-fluid");

            // The controls, table, "see more" button and pager appear only when raw results exist;
            // otherwise the empty-state picture is shown.
            if (GroupBoardList != null && GroupBoardList.Any())
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "row justify-content-between");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "col-md-12");

                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mb-3 gap-3");

                // Page size selector
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "d-flex gap-2 align-items-center");
                builder.OpenElement(45, "label");
                builder.AddAttribute(46, "class", "mb-0 fw-500");
                builder.AddContent(47, Globals.Lang.Term("error.show"));
                builder.CloseElement();
                builder.OpenElement(49, "select");
                builder.AddAttribute(50, "class", "form-select");
                builder.AddAttribute(51, "style", "width: 80px;");
                builder.AddAttribute(52, "value", BindConverter.FormatValue(PageSize));
                // The binder parses the selected option text into an int, and the PageSize setter
                // then returns to page 1 and re-slices.
                builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => { PageSize = value; }, PageSize));
                builder.SetUpdatesAttributeName("value");
                // The option values must parse as integers for the int binder above.
                foreach (var size in new[] { "10", "25", "50", "100" })
                {
                    builder.OpenElement(54, "option");
                    builder.AddAttribute(55, "value", size);
                    builder.AddContent(56, size);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(70, "label");
                builder.AddAttribute(71, "class", "mb-0 fw-500");
                builder.AddContent(72, Globals.Lang.Term("error.entries"));
                builder.CloseElement();
                builder.CloseElement();

                // Filter box
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "d-flex gap-2 align-items-center");
                builder.AddAttribute(76, "style", "width: 100%; max-width: 300px;");
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "input-group");
                builder.OpenElement(79, "input");
                builder.AddAttribute(80, "type", "text");
                builder.AddAttribute(81, "class", "form-control");
                builder.AddAttribute(82, "placeholder", Globals.Lang.Term("groupBoard.searchGroupboard"));
                builder.AddAttribute(83, "value", BindConverter.FormatValue(FilterTerm));
                // Using oninput rather than onchange makes the table refilter on each keystroke.
                builder.AddAttribute(84, "oninput", EventCallback.Factory.CreateBinder(this, (string value) =>
                {
                    FilterTerm = value;
                    FilterData();
                }, FilterTerm));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(86, "<button class=\"btn btn-outline-secondary\" type=\"button\"><i class=\"fas fa-search\"></i></button>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Table
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "table-reponsive cust-table-con-group scroll-sec-d");
                builder.OpenElement(90, "table");
                builder.AddAttribute(91, "class", "table");
                builder.OpenElement(92, "thead");
                builder.AddAttribute(93, "class", "sticky-top");
                builder.OpenElement(94, "tr");
                SortHeader(95, "Title", "groupBoard.title");
                SortHeader(104, "OwnerName", "groupBoard.ownerName");
                SortHeader(113, "Pins", "groupBoard.pin");
                SortHeader(122, "Collaborators", "groupBoard.collaborators");
                SortHeader(131, "Followers", "groupBoard.followers");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(140, "tbody");
                // The paged list is empty when the filter matches nothing, which shows the message
                // row while the controls stay visible.
                if (PagedGroupBoardList != null && PagedGroupBoardList.Any())
                {
                    foreach (var board in PagedGroupBoardList)
                    {
                        builder.OpenElement(141, "tr");
                        builder.OpenElement(142, "td");
                        builder.OpenElement(143, "a");
                        builder.AddAttribute(144, "href", board.Url);
                        builder.AddContent(145, board.Title);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(147, "td");
                        builder.AddContent(148, board.OwnerName);
                        builder.CloseElement();
                        builder.OpenElement(150, "td");
                        builder.AddContent(151, board.Pins);
                        builder.CloseElement();
                        builder.OpenElement(153, "td");
                        builder.AddContent(154, board.Collaborators);
                        builder.CloseElement();
                        builder.OpenElement(156, "td");
                        builder.AddContent(157, board.Followers);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(158, "tr");
                    builder.OpenElement(159, "td");
                    builder.AddAttribute(160, "colspan", "6");
                    builder.AddAttribute(161, "class", "text-center text-muted");
                    builder.OpenElement(162, "p");
                    builder.AddAttribute(163, "class", "mt-2 mb-0 fw-600 ");
                    builder.AddContent(164, Globals.Lang.Term("groupBoard.noMatchingRecordAvailable"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Load more
                if (GroupBoardList != null && GroupBoardList.Any())
                {
                    builder.OpenElement(165, "div");
                    builder.AddAttribute(166, "class", "d-flex justify-content-center mt-3");
                    builder.OpenElement(167, "button");
                    builder.AddAttribute(168, "class", "btn btn-theme-2 btn-width-200");
                    // Loads and appends the next batch for the same keyword.
                    builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SeeMoreGroupBoards));
                    builder.AddContent(170, Globals.Lang.Term("groupBoard.seeMore"));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Paging
                builder.OpenElement(171, "div");
                builder.AddAttribute(172, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");
                builder.OpenElement(173, "div");
                builder.OpenElement(174, "label");
                builder.AddAttribute(175, "class", "showing-tb-no fw-500");
                builder.AddContent(176, "Showing ");
                // Range of the shown rows, e.g. page 2 at 50 per page with 73 filtered boards
                // reads "Showing 51 to 73 of 73 entries".
                builder.AddContent(177, (CurrentPage - 1) * PageSize + 1);
                builder.AddContent(178, " to ");
                builder.AddContent(179, Math.Min(CurrentPage * PageSize, FilteredGroupBoardList.Count));
                builder.AddContent(180, " of ");
                builder.AddContent(181, FilteredGroupBoardList.Count);
                builder.AddContent(182, " entries");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(184, "div");
                builder.AddAttribute(185, "class", "paging-sec");
                builder.OpenElement(186, "button");
                // The "disabled" class only changes the look; PreviousPage itself refuses to go
                // below page 1.
                builder.AddAttribute(187, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
                builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                builder.AddContent(189, Globals.Lang.Term("button.previous"));
                builder.CloseElement();

                // With three pages or fewer every page button is drawn.
                if (TotalPages <= 3)
                {
                    for (int i = 1; i <= TotalPages; i++)
                    {
                        // The loop variable is copied because a for loop's variable is shared by
                        // all iterations, so each lambda would otherwise see its final value.
                        int page = i;
                        builder.OpenElement(190, "button");
                        builder.AddAttribute(191, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(193, page);
                        builder.CloseElement();
                    }
                }
                else
                {
                    // With more pages the pager draws first, a gap, the neighbours of the current
                    // page kept within 2 to TotalPages-1, a gap, and last; for 10 pages on page 5
                    // this gives 1 … 4 5 6 … 10, and on page 1 it gives 1 2 … 10.
                    builder.OpenElement(194, "button");
                    builder.AddAttribute(195, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(196, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(1)));
                    builder.AddContent(197, "1");
                    builder.CloseElement();

                    // The leading gap appears only when page 2 is not already next to the
                    // neighbour range.
                    if (CurrentPage > 2)
                    {
                        builder.AddMarkupContent(198, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                    {
                        int page = i;
                        builder.OpenElement(199, "button");
                        builder.AddAttribute(200, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(201, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(202, page);
                        builder.CloseElement();
                    }

                    // The trailing gap appears only when the page before last is not already in
                    // the neighbour range, e.g. on page 9 of 10 none is drawn.
                    if (CurrentPage < TotalPages - 1)
                    {
                        builder.AddMarkupContent(203, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    builder.OpenElement(204, "button");
                    builder.AddAttribute(205, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(206, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                    builder.AddContent(207, TotalPages);
                    builder.CloseElement();
                }

                builder.OpenElement(208, "button");
                // As with Previous, the class is visual only; NextPage stops at TotalPages itself.
                builder.AddAttribute(209, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
                builder.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                builder.AddContent(211, Globals.Lang.Term("button.next"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Empty state shown before any successful search or when the last search returned
                // no boards.
                builder.OpenElement(212, "div");
                builder.AddAttribute(213, "class", "row mt-3");
                builder.OpenElement(214, "div");
                builder.AddAttribute(215, "class", "text-center my-5");
                builder.AddMarkupContent(216, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\">");
                builder.OpenElement(217, "p");
                builder.AddAttribute(218, "class", "text-muted");
                builder.AddAttribute(219, "style", "font-size: 24px;");
                builder.AddContent(220, Globals.Lang.Term("groupBoard.noResult"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion
    }
}
