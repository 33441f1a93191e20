/*
 * Shows a paged, sortable, searchable list of the signed-in member's credit transactions, with the
 * current credit balance and a button to buy more credits. Paging, sorting and search state live
 * in private fields. User actions change those fields and reload through LoadTransactions, which
 * posts them as a form to the gettransactions endpoint and replaces the current page and total
 * count from the JSON reply. The render tree is built by hand: BuildRenderTree chooses between the
 * table pieces and an empty-state panel, and helper fragments draw the controls, rows, headers and
 * pager. Tooltips are set up in JavaScript after the first render and hidden on disposal.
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
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace TorsaVel.Views.Pages;

/// <summary>
/// Implements IAsyncDisposable so that DisposeAsync can run the tooltip cleanup through JS interop.
/// </summary>
public class Transactions : ComponentBase, IAsyncDisposable
{
    [Inject]
    private Updater Updater { get; set; } = default!;
    [Inject]
    private HttpClient HttpClient { get; set; } = default!;
    [Inject]
    private VelvotiaAIApi VelvotiaAIApi { get; set; } = default!;
    [Inject]
    private Pinterest Pinterest { get; set; } = default!;
    [Inject]
    private LoginMgr LoginMgr { get; set; } = default!;
    [Inject]
    private AppState AppState { get; set; } = default!;
    [Inject]
    private LoadingService LoadService { get; set; } = default!;
    [Inject]
    private TaskRunnerService TaskRunnerService { get; set; } = default!;
    [Inject]
    private IFileSaver FileSaver { get; set; } = default!;
    [Inject]
    private NavigationService NavService { get; set; } = default!;
    [Inject]
    private AccountService AccService { get; set; } = default!;
    [Inject]
    private NavigationManager Navigator { get; set; } = default!;
    [Inject]
    private InvokeService InvokeService { get; set; } = default!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject]
    private DBManager Db { get; set; }= default!;


    #region Variables

    /// <summary>
    /// Holds only the current page of rows. A successful load replaces it, and a failed load leaves
    /// it unchanged.
    /// </summary>
    private List<TransactionModel> _transactions = new();

    #endregion Variables

    #region Functions

    /// <summary>
    /// Shape of the JSON reply. Items is just the current page, while Total counts rows across all
    /// pages and drives TotalPages and the footer.
    /// </summary>
    private class TransactionResponse
    {
        public bool Success { get; set; }
        public List<TransactionModel> Items { get; set; } = new();
        public int Total { get; set; }
    }
    /// <summary>
    /// The numeric values are what the JSON reply must carry for each member. The table shows a
    /// value by its enum name, so an undefined number would appear as digits.
    /// </summary>
    public enum CreditType
    {
        Add = 1,
        Subtract = 2
    }

    /// <summary>
    /// Reason has no initializer, so it is null unless the reply supplies it.
    /// </summary>
    private class TransactionModel
    {
        public long Id { get; set; }
        public long MemberId { get; set; }
        public CreditType CreditType { get; set; }
        public int CreditQty { get; set; }
        public string Reason { get; set; }
        public DateTime DateTransacted { get; set; }
    }



    /// <summary>
    /// Blazor may render once with an empty list while this awaits, so the empty-state panel can
    /// show until the first reply arrives.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadTransactions();
    }
    /// <summary>
    /// Runs only after the first render. InvokeVoidAsync throws if the page has no
    /// initializeTooltips function.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }
    /// <summary>
    /// Sends the current page, page size, search, sort and credentials as one form post. On success
    /// it replaces both the rows and TotalItems. Every sort, page and search action depends on this
    /// method.
    /// </summary>
    private async Task LoadTransactions()
    {
        var url = Globals.SERVICE_URL + "gettransactions";

        var request = new HttpRequestMessage(HttpMethod.Post, url);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        // Page numbers are 1-based. SortColumn stays empty until the first header click, so the
        // first load sends an empty sortBy.
        var postData = new Dictionary<string, string>
        {
            { "page", CurrentPage.ToString() },
            { "pageSize", PageSize.ToString() },
            { "search", SearchTerm },
            { "sortBy", SortColumn },
            { "sortDir", SortAsc ? "asc" : "desc" },
            { "email", AppState.Email },
            { "pass", AppState.Pass }
        };

        request.Content = new FormUrlEncodedContent(postData);

        try
        {
            // The using block disposes the response once it has been read.
            using (var response = await HttpClient.SendAsync(request))
            {
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    // A missing reply or missing Items falls back to an empty list, and Total
                    // falls back to 0. Both lead BuildRenderTree to the empty-state panel.
                    var responseData = await response.Content.ReadFromJsonAsync<TransactionResponse>();
                    _transactions = responseData?.Items ?? new List<TransactionModel>();
                    TotalItems = responseData?.Total ?? 0;
                }
                else
                {
                    // Non-success replies are only logged, so the previous page and total stay on
                    // screen.
                    Console.WriteLine("Failed to fetch transactions: " + response.ReasonPhrase);
                }
            }
        }
        catch (Exception ex)
        {
            // Network and JSON errors are also only logged, with the same effect of keeping the
            // earlier data.
            Console.WriteLine("Failed to fetch transactions: " + ex.Message);
        }
    }

    /// <summary>
    /// Lowercases the user name and email into query values and opens the store page through the
    /// MAUI Launcher. It opens nothing if the string does not parse as an absolute URI.
    /// </summary>
    private async Task BuyCredits()
    {
        var lowerUserName = AppState.UserName.ToLower();
        var lowerEmail = AppState.Email.ToLower();

        var url = $"https://store.example/credits/buycredits?email={lowerEmail}&name={lowerUserName}&appname=velvotia";

        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            await Launcher.Default.OpenAsync(uri);
        }
    }
    /// <summary>
    /// Clicking the current column flips the direction, while a new column starts ascending. For
    /// example, clicking Reason twice gives asc then desc, and a click on Qty then resets to asc.
    /// The page goes back to 1 because the old page may not exist in the new order.
    /// </summary>
    private async Task Sort(string column)
    {
        if (SortColumn == column)
        {
            SortAsc = !SortAsc;
        }
        else
        {
            SortColumn = column;
            SortAsc = true;
        }
        CurrentPage = 1;
        await LoadTransactions();
    }

    /// <summary>
    /// Clamps the requested page into 1..TotalPages. With 23 items at 10 per page, TotalPages is 3,
    /// so GoToPage(5) loads page 3 and GoToPage(0) loads page 1.
    /// </summary>
    private async Task GoToPage(int page)
    {
        CurrentPage = page;
        if (CurrentPage < 1)
        {
            CurrentPage = 1;
        }
        else if (CurrentPage > TotalPages)
        {
            CurrentPage = TotalPages;
        }

        await LoadTransactions();
    }

    /// <summary>
    /// Reloads only when the page actually moves back, so clicking Previous on page 1 sends no
    /// request.
    /// </summary>
    private async Task PreviousPage()
    {
        if (CurrentPage > 1)
        {
            CurrentPage--;
            await LoadTransactions();
        }
    }

    /// <summary>
    /// Reloads only while a later page exists, so clicking Next on the last page sends no request.
    /// </summary>
    private async Task NextPage()
    {
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            await LoadTransactions();
        }
    }
    /// <summary>
    /// A new search can shrink the result set, so the page resets to 1 before the reload.
    /// </summary>
    private async Task OnSearchChanged()
    {
        CurrentPage = 1;
        await LoadTransactions();
    }
    /// <summary>
    /// Hides any visible tooltips so none stay on screen after the component is removed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }

    private int TotalItems = 0;
    /// <summary>
    /// Rounds up, so 23 items at 10 per page gives ceil(2.3) = 3 pages, and 0 items gives 0 pages.
    /// </summary>
    private int TotalPages => (int)Math.Ceiling((double)TotalItems / PageSize);
    private bool IsFirstPage => CurrentPage == 1;
    /// <summary>
    /// Used in TableFooter to disable the Next button.
    /// </summary>
    private bool IsLastPage => CurrentPage == TotalPages;
    private string SearchTerm = string.Empty;
    private string SortColumn = string.Empty;
    private bool SortAsc = false;


    #endregion Functions

    #region Pagination

    private int CurrentPage = 1;
    /// <summary>
    /// Must match one of the select's options (10, 25 or 50) for the dropdown to show the right
    /// choice.
    /// </summary>
    private int PageSize = 10;
    #endregion

    #region Rendering

    /// <summary>
    /// Static arrow markup with no handlers of its own. Clicks on the arrows bubble to the
    /// surrounding header cell's onclick, which calls Sort.
    /// </summary>
    private const string SortArrows =
        "<div class=\"flex-shrink-0\"><button class=\"btn btn-transparent p-0 btn-up-arrow\"><img src=\"images/go-up.png\" width=\"20\" alt=\"image\"></button> " +
        "<button class=\"btn btn-transparent p-0\"><img src=\"images/go-down.png\" width=\"20\" alt=\"image\"></button></div>";

    /// <summary>
    /// Sequence numbers are fixed literals per code position, because Blazor's diffing compares
    /// them between renders. The first group of closes ends the title bar, and the last four close
    /// the content wrappers opened at 22 to 28.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tab-sec");
        builder.AddMarkupContent(2, "<h4 class=\"err-txt\">List of transactions</h4> ");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tab-right-sec");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex justify-content-end align-items-center flex-wrap cre-sec");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "h4 credit-con");
        builder.AddContent(9, Globals.Lang.Term("credit.credit"));
        builder.AddContent(10, " ");
        builder.AddContent(11, AppState.Credits);
        builder.CloseElement();
        builder.AddMarkupContent(12, " ");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "btn btn-buy");
        // Wires the buy button to BuyCredits, which opens the store in the system browser.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(BuyCredits)));
        builder.AddAttribute(16, "data-bs-toggle", "tooltip");
        builder.AddAttribute(17, "data-bs-placement", "right");
        builder.AddAttribute(18, "data-bs-title", Globals.Lang.Term("credit.buyMore"));
        builder.AddMarkupContent(19, "<i class=\"fas fa-shopping-cart\"></i>&nbsp; ");
        builder.AddContent(20, Globals.Lang.Term("credit.buyMore"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(21, " ");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "middle-sec middle-sec-main");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "container-fluid");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "row justify-content-between");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "col-md-12");

        // The null-conditional Count means a null list also falls through to the empty-state
        // panel.
        if (_transactions?.Count > 0)
        {
            // Each fragment has its own sequence-number space, so its numbers do not clash with
            // this method's numbers.
            builder.AddContent(30, TableControls());
            builder.AddContent(31, TransactionTable());
            builder.AddMarkupContent(32, " ");
            builder.AddContent(33, TableFooter());
        }
        else
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "row justify-content-between");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "col-md-12 text-center my-5");
            builder.AddMarkupContent(38, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\"> ");
            builder.OpenElement(39, "p");
            builder.AddAttribute(40, "class", "text-muted");
            builder.AddAttribute(41, "style", "font-size: 24px;");
            builder.AddContent(42, Globals.Lang.Term("main.noTransactionsFound"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the page-size select and the search box. Both reset to page 1 and reload when they
    /// change.
    /// </summary>
    private RenderFragment TableControls() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mb-3 gap-3 table-control");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex gap-2 align-items-center ");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "mb-0 fw-500");
        builder.AddContent(6, Globals.Lang.Term("error.show"));
        builder.CloseElement();
        builder.AddMarkupContent(7, " ");
        builder.OpenElement(8, "select");
        builder.AddAttribute(9, "id", "results");
        builder.AddAttribute(10, "class", "form-select");
        builder.AddAttribute(11, "style", "width: 80px;");
        builder.AddAttribute(12, "value", BindConverter.FormatValue(PageSize));
        // CreateBinder converts the select's string value to int before the lambda sets PageSize,
        // resets the page and reloads.
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, new Func<int, Task>(async value => { PageSize = value; CurrentPage = 1; await LoadTransactions(); }), PageSize));
        // Marks value as updated by the browser, so the renderer keeps the two-way binding in
        // sync.
        builder.SetUpdatesAttributeName("value");
        builder.AddMarkupContent(14, "<option value=\"10\">10</option> <option value=\"25\">25</option> <option value=\"50\">50</option>");
        builder.CloseElement();
        builder.AddMarkupContent(15, " ");
        builder.OpenElement(16, "label");
        builder.AddAttribute(17, "class", "mb-0 fw-500");
        builder.AddContent(18, Globals.Lang.Term("error.entries"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, " ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex gap-2 align-items-center");
        builder.AddAttribute(22, "style", "width: 100%; max-width: 300px;");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "input-group");
        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "type", "text");
        builder.AddAttribute(27, "class", "form-control");
        builder.AddAttribute(28, "placeholder", Globals.Lang.Term("credit.search") + " ");
        builder.AddAttribute(29, "value", BindConverter.FormatValue(SearchTerm));
        // oninput fires on every keystroke, so each character typed triggers a fresh request
        // through OnSearchChanged.
        builder.AddAttribute(30, "oninput", EventCallback.Factory.CreateBinder(this, new Func<string, Task>(async value =>
        {
            SearchTerm = value;
            await OnSearchChanged();
        }), SearchTerm));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        // This button is plain markup with no handler. Searching is driven by the input's oninput
        // binder.
        builder.AddMarkupContent(31, " <button class=\"btn btn-outline-secondary\" type=\"button\"><i class=\"fas fa-search\"></i></button>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>
    /// Builds the header row of sortable columns and one body row per loaded transaction.
    /// </summary>
    private RenderFragment TransactionTable() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "table-reponsive cust-table-con-group scroll-sec-d-full");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "table");
        builder.OpenElement(4, "thead");
        builder.AddAttribute(5, "class", "sticky-top");
        builder.OpenElement(6, "tr");
        builder.AddMarkupContent(7, "<th scope=\"col\"><div>#</div></th> ");
        // These column keys are stored by Sort and sent unchanged as sortBy.
        builder.AddContent(8, SortHeader("DateTransacted", "credit.date"));
        builder.AddMarkupContent(9, " ");
        builder.AddContent(10, SortHeader("Impact", "credit.transactionType"));
        builder.AddMarkupContent(11, " ");
        builder.AddContent(12, SortHeader("Reason", "credit.reason"));
        builder.AddMarkupContent(13, " ");
        builder.AddContent(14, SortHeader("Qty", "credit.creditCount"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(15, " ");

        builder.OpenElement(16, "tbody");
        if (_transactions?.Count > 0)
        {
            // Rows have no keys, so Blazor matches them by position across renders.
            for (var index = 0; index < _transactions.Count; index++)
            {
                var transaction = _transactions[index];
                builder.OpenElement(17, "tr");
                builder.OpenElement(18, "td");
                // Continues the numbering across pages: on page 3 with a page size of 10, the
                // first row shows 21.
                builder.AddContent(19, (CurrentPage - 1) * PageSize + index + 1);
                builder.CloseElement();
                builder.AddMarkupContent(20, " ");
                builder.OpenElement(21, "td");
                // Shows the abbreviated month, two-digit day and four-digit year, using the
                // current culture.
                builder.AddContent(22, transaction.DateTransacted.ToString("MMM dd, yyyy"));
                builder.CloseElement();
                builder.AddMarkupContent(23, " ");
                builder.OpenElement(24, "td");
                builder.AddContent(25, transaction.CreditType.ToString());
                builder.CloseElement();
                builder.AddMarkupContent(26, " ");
                builder.OpenElement(27, "td");
                builder.AddContent(28, transaction.Reason);
                builder.CloseElement();
                builder.AddMarkupContent(29, " ");
                builder.OpenElement(30, "td");
                builder.AddContent(31, transaction.CreditQty);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Each header captures its own column string, so a click sorts by that column.
    /// </summary>
    private RenderFragment SortHeader(string column, string termKey) => builder =>
    {
        builder.OpenElement(0, "th");
        builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Sort(column)));
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-content-between tb-th-con");
        builder.OpenElement(4, "div");
        builder.AddContent(5, Globals.Lang.Term(termKey));
        builder.CloseElement();
        builder.AddMarkupContent(6, " " + SortArrows);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Builds the "Showing X to Y of Z entries" label and the pager. With page 3, a page size of
    /// 10, 23 total items and 3 rows loaded, it reads "Showing 21 to 23 of 23 entries".
    /// </summary>
    private RenderFragment TableFooter() => builder =>
    {
        var firstEntry = (CurrentPage - 1) * PageSize;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");
        builder.OpenElement(2, "div");
        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "showing-tb-no fw-500");
        builder.AddMarkupContent(5, " Showing ");
        builder.AddContent(6, firstEntry + 1);
        builder.AddContent(7, " to ");
        // Count is nullable here, so the sum is an int? and renders as empty if the list is null.
        builder.AddContent(8, firstEntry + _transactions?.Count);
        builder.AddContent(9, " of ");
        builder.AddContent(10, TotalItems);
        builder.AddMarkupContent(11, " entries ");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, " ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "paging-sec");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "btn btn-pre");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(PreviousPage)));
        builder.AddAttribute(18, "disabled", IsFirstPage);
        builder.AddContent(19, Globals.Lang.Term("button.previous"));
        builder.CloseElement();

        // Three or fewer pages are all listed. Otherwise the pager shows the first page, a window
        // of one page on each side of the current page, and the last page, with "..." where pages
        // are skipped. With 10 pages: current 5 gives 1 … 4 5 6 … 10, current 1 gives 1 2 … 10,
        // and current 10 gives 1 … 9 10.
        if (TotalPages <= 3)
        {
            for (var page = 1; page <= TotalPages; page++)
            {
                builder.AddContent(20, PageButton(page));
            }
        }
        else
        {
            builder.AddContent(21, PageButton(1));
            if (CurrentPage > 2)
            {
                // The ellipsis is inert markup with no click handler.
                builder.AddMarkupContent(22, "<button class=\"btn btn-page-dis\">...</button>");
            }
            // Math.Max and Math.Min keep the window off pages 1 and TotalPages, which are always
            // drawn separately.
            for (var page = Math.Max(2, CurrentPage - 1); page <= Math.Min(CurrentPage + 1, TotalPages - 1); page++)
            {
                builder.AddContent(23, PageButton(page));
            }
            if (CurrentPage < TotalPages - 1)
            {
                builder.AddMarkupContent(24, "<button class=\"btn btn-page-dis\">...</button>");
            }
            builder.AddContent(25, PageButton(TotalPages));
        }

        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "class", "btn btn-nxt");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(NextPage)));
        builder.AddAttribute(29, "disabled", IsLastPage);
        builder.AddContent(30, Globals.Lang.Term("button.next"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>
    /// Highlights the current page with btn-page and gives every other page btn-page-dis. Each
    /// button captures its own page number for GoToPage.
    /// </summary>
    private RenderFragment PageButton(int page) => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn " + (page == CurrentPage ? "btn-page" : "btn-page-dis"));
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
        builder.AddContent(3, page);
        builder.CloseElement();
    };

    #endregion Rendering
}
