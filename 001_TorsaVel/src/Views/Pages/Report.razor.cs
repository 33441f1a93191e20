/*
 * Backs a Blazor page that loads report rows from the database, narrows them by a search term,
 * sorts them by a chosen column and shows one page at a time. It can also export the rows to a CSV
 * file, and it can clear all reports through a confirmation modal. Data moves from ReportList to
 * FilteredReportList (through FilterData and ApplySort) and then to PagedReportList (through
 * UpdatePagedData). Each change to the search, sort, page or page size ends in UpdatePagedData so
 * that the visible slice stays in step. Tooltips are set up through JavaScript after the first
 * render and hidden again on disposal.
 */
using VelvotiaModels;
using CommunityToolkit.Maui.Storage;
using CsvHelper;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace TorsaVel.Views.Pages;
using Classes;
using static VelvotiaModels.ReportManager;
using TorsaVel.Update;
using Services;
using Api;
using System.Net.Http.Json;
using Microsoft.JSInterop;

public partial class Report : IAsyncDisposable
{

    [Inject] private Updater? Updater { get; set; }
    [Inject] private HttpClient? HttpClient { get; set; }
    [Inject] private VelvotiaAIApi? VelvotiaAIApi { get; set; }
    [Inject] private Pinterest? Pinterest { get; set; }
    [Inject] private LoginMgr? LoginMgr { get; set; }
    [Inject] private AppState? AppState { get; set; }
    [Inject] private LoadingService? LoadService { get; set; }
    [Inject] private TaskRunnerService? TaskRunnerService { get; set; }
    [Inject] private IFileSaver? FileSaver { get; set; }
    [Inject] private NavigationService? NavService { get; set; }
    [Inject] private AccountService? AccService { get; set; }
    [Inject] private NavigationManager? Navigator { get; set; }
    [Inject] private InvokeService? InvokeService { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }

    [Inject] private DBManager Db { get; set; } = default!;

    /// <summary>
    /// ReportList holds every loaded row, FilteredReportList holds the searched and sorted subset,
    /// and PagedReportList holds only the slice the page shows.
    /// </summary>
    public List<VelvotiaModels.ReportManager.Report> ReportList { get; set; } = new();
    public List<VelvotiaModels.ReportManager.Report> PagedReportList { get; set; } = new();
    private List<VelvotiaModels.ReportManager.Report> FilteredReportList = new();

    private string SearchTerm = "";
    private string SortColumn = "";
    private bool SortAscending = true;
    private int CurrentPage = 1;

    private int _pageSize = 10;
    /// <summary>
    /// The setter returns to page 1 before slicing. Without that, being on page 5 and switching
    /// from 10 to 50 per page would skip 200 rows and could show an empty page.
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
    /// With 23 filtered rows and 10 per page this is Ceiling(2.3) = 3. With no rows it is 0, so
    /// NextPage and GoToPage change nothing.
    /// </summary>
    private int TotalPages => (int)Math.Ceiling((double)FilteredReportList.Count / (double)PageSize);

    protected override void OnInitialized()
    {
        LoadReports();    
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // JavaScript interop runs only once, after the first render, when the page's elements
        // exist.
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }

    private void LoadReports()
    {
        ReportList.Clear();
        ReportList = Db.ReportMgr.GetReports();

        // Initialize filtered list with all data
        FilteredReportList = new List<VelvotiaModels.ReportManager.Report>(ReportList);
        UpdatePagedData();

        // This count comes from the full list, not the filtered one.
        Globals.TotalCounts = ReportList?.Count() ?? 0;
    }

    private async Task ClearAll()
    {
        await InvokeService.HideModal("cancelClearAllReportModal");
        // Success is judged by ClearAllReport returning more than zero, so clearing when there is
        // nothing to clear shows the failure alert.
        if (Db.ReportMgr.ClearAllReport() > 0)
        {
            LoadReports();
            await InvokeService.ShowAlert("Cleared", "Report has been cleared for the selected account", "success");
        }
        else
        {
            await InvokeService.ShowAlert("Failed", "Something went wrong", "error");
        }
    }

    public async Task ShowClearAllReportModal()
    {
        await InvokeService.ShowModal("cancelClearAllReportModal");
        // The short wait lets the modal appear before focus moves into it, so that key presses
        // reach HandleDeleteModalKeyDown.
        await Task.Delay(50);

        if (_deleteAllReportModalRef.HasValue)
        {
            await _deleteAllReportModalRef.Value.FocusAsync();
        }
    }

    public ElementReference? _deleteAllReportModalRef;
    private async Task CancelClearAllReport()
    {
        await InvokeService.HideModal("cancelClearAllReportModal");
    }

    /// <summary>
    /// Enter confirms the clear and Escape cancels it. Other keys are ignored.
    /// </summary>
    private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await ClearAll();
        }
        else if (e.Key == "Escape")
        {
            await CancelClearAllReport();
        }
    }

    private async Task ExportReport()
    {
        // The export reads ReportList, so the current search, sort and page do not change what
        // gets exported.
        if(ReportList.Count() > 0)
        {
            try
            {
                using var mem = new MemoryStream();
                using var writer = new StreamWriter(mem);
                // CsvHelper takes its field delimiter from the given culture, so the current
                // culture's list separator decides it.
                using var csvWriter = new CsvWriter(writer, CultureInfo.CurrentCulture);

                csvWriter.WriteField("URL");
                csvWriter.WriteField("Type");
                csvWriter.NextRecord();
                foreach (var item in ReportList)
                {
                    // Comment_Follow_Board rows are skipped outright. Any other type not mapped
                    // below leaves type empty and is then dropped by the check further down.
                    if (item.Type != VelvotiaModels.DBGlobals.TaskType.Comment_Follow_Board)
                    {
                        string url = item.Link;
                        string type = string.Empty;
                        if(item.Type == VelvotiaModels.DBGlobals.TaskType.Pin)
                        {
                            type = "Pin";
                        }
                        else if(item.Type == VelvotiaModels.DBGlobals.TaskType.Schedule)
                        {
                            type = "Upload";
                        }
                        else if (item.Type == VelvotiaModels.DBGlobals.TaskType.Follow_Board)
                        {
                            type = "Follow Board";
                        }
                        else if (item.Type == VelvotiaModels.DBGlobals.TaskType.Unfollow_Board)
                        {
                            type = "Unfollow Board";
                        }
                        else if (item.Type == VelvotiaModels.DBGlobals.TaskType.Follow_User)
                        {
                            type = "Follow User";
                        }
                        else if (item.Type == VelvotiaModels.DBGlobals.TaskType.Unfollow_User)
                        {
                            type = "Unfollow User";
                        }
                        // A row is written only when it has a link and a known type label.
                        if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(type))
                        {
                            csvWriter.WriteField(url);
                            csvWriter.WriteField(type);
                            csvWriter.NextRecord();
                        }
                    } 
                }

                // Flushing pushes the buffered text into mem before its bytes are copied.
                // Otherwise the file could come out empty or cut short.
                await writer.FlushAsync();
                mem.Position = 0;
                // The bytes are copied into a new stream positioned at 0, and that stream is
                // handed to the file saver.
                using var stream = new MemoryStream(mem.ToArray());

                var fileSaved = await FileSaver.SaveAsync("Report.csv", stream, CancellationToken.None);
                // A cancelled or failed save shows no alert. Only thrown exceptions reach the
                // error alert.
                if (fileSaved.IsSuccessful)
                {
                    await InvokeService.ShowAlert("Exported", "Data Exported Successfully!", "success");
                }
            }
            catch (Exception ex)
            {
                await InvokeService.ShowAlert("Error", $"Error : {ex.Message}", "error");
            }
        }
        else
        {
            await InvokeService.ShowAlert("No data found", "There is no data to export", "info");
        }

    }

    private void FilterData()
    {
        if (string.IsNullOrWhiteSpace(SearchTerm))
        {
            FilteredReportList = new List<VelvotiaModels.ReportManager.Report>(ReportList);
        }
        else
        {
            // Account, board and link match without regard to case, but the date and type text
            // match with case. For example, "pin" finds a link containing "PIN" but not the Type
            // value Pin.
            FilteredReportList = ReportList.Where(item =>
                (item.AccountName?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) == true) ||
                (item.BoardName?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) == true) ||
                (item.PostedOn.ToString()?.Contains(SearchTerm) == true) ||
                (item.Type.ToString()?.Contains(SearchTerm) == true) ||
                (item.Link?.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) == true)
            ).ToList();
        }

        // Returning to page 1 keeps the slice within range. The sort is reapplied because the
        // filter is rebuilt from the unsorted ReportList.
        CurrentPage = 1;
        ApplySort();
        UpdatePagedData();
    }

    private void SortData(string column)
    {
        // Choosing the same column again flips the direction, and a new column starts ascending.
        // Clicking AccountName twice therefore gives descending order.
        if (column == SortColumn)
        {
            SortAscending = !SortAscending;
        }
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
        // "PostedAt" and "PostedOn" both order by PostedOn. An empty or unknown column leaves the
        // current order untouched.
        FilteredReportList = SortColumn switch
        {
            "AccountName" => SortAscending ? FilteredReportList.OrderBy(p => p.AccountName).ToList() : FilteredReportList.OrderByDescending(p => p.AccountName).ToList(),
            "BoardName" => SortAscending ? FilteredReportList.OrderBy(p => p.BoardName).ToList() : FilteredReportList.OrderByDescending(p => p.BoardName).ToList(),
            "PostedAt" => SortAscending ? FilteredReportList.OrderBy(p => p.PostedOn).ToList() : FilteredReportList.OrderByDescending(p => p.PostedOn).ToList(),
            "PostedOn" => SortAscending ? FilteredReportList.OrderBy(p => p.PostedOn).ToList() : FilteredReportList.OrderByDescending(p => p.PostedOn).ToList(),
            "Type" => SortAscending ? FilteredReportList.OrderBy(p => p.Type).ToList() : FilteredReportList.OrderByDescending(p => p.Type).ToList(),
            _ => FilteredReportList
        };
    }

    private void UpdatePagedData()
    {
        // On page 3 with 10 per page this skips 20 rows and takes up to 10. The last page may be
        // shorter.
        PagedReportList = FilteredReportList
            .Skip((CurrentPage - 1) * PageSize)
            .Take(PageSize)
            .ToList();
    }

    private void PreviousPage()
    {
        // Going back stops at page 1.
        if (CurrentPage > 1)
        {
            CurrentPage--;
            UpdatePagedData();
        }
    }

    private void NextPage()
    {
        // Going forward stops at TotalPages.
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            UpdatePagedData();
        }
    }

    private void GoToPage(int page)
    {
        // Page numbers outside 1 to TotalPages are ignored and leave the current page unchanged.
        if (page >= 1 && page <= TotalPages)
        {
            CurrentPage = page;
            UpdatePagedData();
        }
    }
    public async ValueTask DisposeAsync()
    {
        // Hides any tooltips the page showed when the component is disposed.
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }
}
