/*
 * Shows a bar chart of how many boards the selected account followed on each day within a date
 * range. After the first render, InitializeChart imports a JavaScript chart module. LoadChartData
 * then queries the database, groups the boards by the day they were posted, and hands labels,
 * counts and board names to the module to draw. The date inputs, the Apply button and the Reset
 * button all end in LoadChartData. _isLoading and _hasError drive the disabled buttons, the
 * spinner and the alerts in the render tree, and DisposeAsync releases the JavaScript references.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TorsaVel.Api;
using TorsaVel.Services;
using TorsaVel.Update;
using TorsaVel.Classes;
using CommunityToolkit.Maui.Storage;
using VelvotiaModels;

namespace TorsaVel.Views.Pages.FollowBoard
{
    public class FlwBoardGrowth : ComponentBase, IAsyncDisposable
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
        /// Holds the result of the last query. It starts as an empty list rather than null because
        /// the render tree reads its Count to decide whether to show the no-boards alert.
        /// </summary>
        private List<FollowBoardManager.FollowBoard> _followedBoards = new();
        /// <summary>
        /// Set only in InitializeChart. LoadChartData returns at once while it is null, so a date
        /// change made before the import finishes does nothing.
        /// </summary>
        private IJSObjectReference? _chartModule;
        /// <summary>
        /// Handle returned by renderFollowedBoardsChart, kept so the next redraw and DisposeAsync
        /// can release it.
        /// </summary>
        private IJSObjectReference? _chartInstance;
        /// <summary>
        /// The default window runs from thirty days ago to today. Both ends are truncated to
        /// midnight so that the setters' comparisons against value.Date work on whole days.
        /// </summary>
        private DateTime _startDate = DateTime.Now.AddDays(-30).Date;
        private DateTime _endDate = DateTime.Now.Date;
        private bool _isLoading = false;
        private bool _hasError = false;

        // Property for start date with double binding support
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                // Comparing against value.Date means that a value on the same day with a different
                // time neither changes the field nor triggers a reload.
                if (_startDate != value.Date)
                {
                    _startDate = value.Date;
                    ApplyDateFilter();
                }
            }
        }

        // Property for end date with double binding support
        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                if (_endDate != value.Date)
                {
                    _endDate = value.Date;
                    ApplyDateFilter();
                }
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The chart needs the canvas element to exist in the DOM, and it only exists after the
            // first render, so the module import and the first draw wait until then.
            if (firstRender)
            {
                await InitializeChart();
            }
        }

        /// <summary>
        /// Initializes the chart by importing the JS module and loading initial data.
        /// </summary>
        private async Task InitializeChart()
        {
            _isLoading = true;
            _hasError = false;
            // Re-rendering here shows the spinner and disables the buttons while the module is
            // imported.
            StateHasChanged();

            try
            {
                _chartModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./js/chart.js");
                await LoadChartData();
            }
            catch (Exception ex)
            {
                // If the import fails, _chartModule stays null, so every later LoadChartData call
                // returns before clearing _hasError, and the error alert remains on the page.
                _hasError = true;
                Console.WriteLine($"Error initializing chart: {ex.Message}");
            }
            finally
            {
                // LoadChartData's own finally has already cleared the flag on success; this one
                // also covers a failed import.
                _isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Destroys the chart instance, retrieves the followed boards within the date range,
        /// aggregates the data by date, and renders the updated chart.
        /// </summary>
        private async Task LoadChartData()
        {
            if (_chartModule == null)
                return;

            _isLoading = true;
            _hasError = false;
            StateHasChanged();

            try
            {
                // Destroy existing chart instance if it exists.
                if (_chartInstance != null)
                {
                    // The chart is destroyed on the JavaScript side by canvas id before the
                    // reference is disposed, so a new chart can be drawn on the same canvas.
                    await _chartModule.InvokeVoidAsync("destroyChart", "followedBoardsChart");
                    await _chartInstance.DisposeAsync();
                    _chartInstance = null;
                }

                _followedBoards = Db.FollowBoardMgr.GetFollowedBoardsByDateRange(AccService.SelectedAccount.Id, StartDate, EndDate);

                if (_followedBoards.Count == 0)
                {
                    // Returning here leaves the old chart destroyed and the canvas blank. The
                    // finally block still clears the loading flag, and the render tree then shows
                    // the no-boards alert.
                    return;
                }

                // Group boards by posted date
                var dateGroups = _followedBoards
                    .GroupBy(b => b.PostedOn.Date)
                    .OrderBy(g => g.Key);

                var labels = dateGroups.Select(g => g.Key.ToString("yyyy-MM-dd")).ToArray();

                // These anonymous objects are serialized to JSON by JS interop and passed to the
                // module as the chart's data and configuration.
                var chartData = new
                {
                    labels = labels,
                    datasets = new[]
                    {
                        new
                        {
                            label = "Followed Boards",
                            data = dateGroups.Select(g => g.Count()).ToArray(),
                            description = dateGroups.Select(g => g.Select(b => b.BoardName).ToArray()).ToArray(),
                            backgroundColor = "rgba(255, 99, 132, 0.5)",
                            borderColor = "rgba(255, 99, 132, 1)",
                            borderWidth = 1
                        }
                    }
                };

                var chartOptions = new
                {
                    type = "bar",
                    options = new
                    {
                        responsive = true,
                        plugins = new
                        {
                            title = new { display = true, text = $"Followed Boards Growth ({StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd})" },
                            legend = new { position = "true" }
                        },
                        scales = new
                        {
                            y = new { beginAtZero = true, title = new { display = true, text = "Number of Boards Followed" } },
                            x = new { title = new { display = true, text = "Date" } }
                        }
                    }
                };

                // The canvas id passed here must match the id of the canvas in the markup written
                // by BuildRenderTree.
                _chartInstance = await _chartModule.InvokeAsync<IJSObjectReference>("renderFollowedBoardsChart", "followedBoardsChart", chartData, chartOptions);
            }
            catch (Exception ex)
            {
                _hasError = true;
                Console.WriteLine($"Error loading chart data: {ex.Message}");
            }
            finally
            {
                _isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Validates the dates and applies the date filter by reloading chart data.
        /// </summary>
        private async Task ApplyDateFilter()
        {
            // A reversed range is corrected by swapping the backing fields directly rather than
            // going through the properties, so the swap does not start another reload from the
            // setters. For example, a start of day 10 and an end of day 3 become a start of day 3
            // and an end of day 10.
            if (StartDate > EndDate)
            {
                (_startDate, _endDate) = (_endDate, _startDate);
                // Re-rendering pushes the swapped values back into the two date inputs.
                StateHasChanged();
            }

            await LoadChartData();
        }

        /// <summary>
        /// Resets the date filter to default values and reloads the chart data.
        /// </summary>
        private async Task ResetDateFilter()
        {
            // The fields are written directly so the setters do not start their own reloads;
            // LoadChartData below then runs exactly once.
            _startDate = DateTime.Now.AddDays(-30).Date;
            _endDate = DateTime.Now.Date;
            StateHasChanged();

            await LoadChartData();
        }

        /// <summary>
        /// Disposes the chart instance and module to free up JS resources.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // The chart instance is released before the module it came from. Any failure is logged
            // rather than thrown out of disposal.
            try
            {
                if (_chartInstance != null)
                {
                    await _chartInstance.DisposeAsync();
                }

                if (_chartModule != null)
                {
                    await _chartModule.DisposeAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error disposing chart: {ex.Message}");
            }
        }

        /// <summary>
        /// The render tree is built by hand. Each sequence number is a fixed constant at its call
        /// site, which the renderer's diffing depends on.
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

            // Date filters
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "filters mb-4");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "d-flex gap-3");

            // Start date
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "date-start-con");
            builder.OpenElement(14, "label");
            builder.AddContent(15, Globals.Lang.Term("followBoard.startDate"));
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n                            ");
            builder.OpenElement(17, "input");
            builder.AddAttribute(18, "type", "date");
            builder.AddAttribute(19, "class", "form-control cust-form");
            builder.AddAttribute(20, "value", BindConverter.FormatValue(StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            // The binder parses the input text with the yyyy-MM-dd format and assigns it through
            // the StartDate setter, which reloads the chart when the day changes.
            // SetUpdatesAttributeName marks value as the attribute this event updates, so the
            // renderer keeps the input in sync.
            builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => StartDate = value, StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n                        ");

            // End date
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "date-end-con");
            builder.OpenElement(25, "label");
            builder.AddContent(26, Globals.Lang.Term("followBoard.endDate"));
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n                            ");
            builder.OpenElement(28, "input");
            builder.AddAttribute(29, "type", "date");
            builder.AddAttribute(30, "class", "form-control cust-form");
            builder.AddAttribute(31, "value", BindConverter.FormatValue(EndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            // This works the same way as the start date input, but goes through the EndDate
            // setter.
            builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => EndDate = value, EndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n                        ");

            // Apply button
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "d-flex align-items-end");
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "class", "btn btn-theme-2");
            // Apply reloads even when neither date has changed, because it calls ApplyDateFilter
            // directly instead of relying on the setters.
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyDateFilter));
            // Both buttons are disabled while _isLoading is set, which keeps a second load from
            // starting through them while one is running.
            builder.AddAttribute(39, "disabled", _isLoading);
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", _isLoading ? "d-none" : "");
            builder.AddContent(42, Globals.Lang.Term("button.apply"));
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                                ");
            builder.OpenElement(44, "span");
            // The spinner is shown while loading and hidden otherwise, the opposite of the Apply
            // label above.
            builder.AddAttribute(45, "class", "spinner-border spinner-border-sm " + (_isLoading ? "" : "d-none"));
            builder.AddAttribute(46, "role", "status");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(47, "\r\n                        ");

            // Reset button
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "d-flex align-items-end");
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "class", "btn btn-theme-3");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetDateFilter));
            builder.AddAttribute(53, "disabled", _isLoading);
            builder.AddContent(54, Globals.Lang.Term("button.reset"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n                ");

            // Chart area
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "chart-container");
            if (_hasError)
            {
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "alert alert-danger");
                builder.AddContent(60, Globals.Lang.Term("followBoard.errorLoadingChartTryAgain"));
                builder.CloseElement();
            }
            // Checking !_isLoading keeps the no-boards message from showing during the first load,
            // while _followedBoards is still empty. After an exception, this alert can appear
            // together with the error alert.
            if (_followedBoards.Count == 0 && !_isLoading)
            {
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "alert alert-danger");
                builder.AddContent(63, Globals.Lang.Term("followBoard.noBoardFollowedInDateRange"));
                builder.CloseElement();
            }
            // The canvas is always rendered, even when an alert is shown, so the JavaScript module
            // can always find it by its id.
            builder.AddMarkupContent(64, "<div class=\"chart-wrapper\"><canvas id=\"followedBoardsChart\"></canvas></div>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
