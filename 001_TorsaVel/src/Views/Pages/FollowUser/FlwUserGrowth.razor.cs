/*
 * Shows a page that charts how many users were followed on each day within a chosen date range,
 * for the current board and selected account. After the first render it loads a JavaScript chart
 * module, reads the follow records from the database and passes per-day counts and usernames to
 * the script, which draws a bar chart on a canvas. Changing either date input, pressing Apply or
 * pressing Reset reloads the data through LoadChartData. That method removes any chart already
 * drawn before drawing a new one, and the loading flag disables the buttons while a load runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
using Newtonsoft.Json;
using TorsaVel.Classes;
using TorsaVel.Services;
using CommunityToolkit.Maui.Storage;
using System.Net.Http.Json;
using VelvotiaModels;
using TorsaVel.Api;
using TorsaVel.Update;
using CsvHelper;
using Microsoft.Extensions.Http;
using Microsoft.Maui.Storage;

namespace TorsaVel.Views.Pages.FollowUser
{
	public class FlwUserGrowth : ComponentBase, IAsyncDisposable
	{
		// Services
		[Inject] private Updater Updater { get; set; }
		[Inject] private System.Net.Http.HttpClient HttpClient { get; set; }
		[Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; }
		[Inject] private TorsaVel.Api.Pinterest Pinterest { get; set; }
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
		/// Records from the last load; the render code reads its count to decide whether to show
		/// the no-data alert.
		/// </summary>
		private List<FollowedUserManager.FollowedUser> _allFollowedUsers = new List<FollowedUserManager.FollowedUser>();
		/// <summary>
		/// Set once after the first render; LoadChartData does nothing while it is still null.
		/// </summary>
		private IJSObjectReference _chartModule;
		private IJSObjectReference _chartInstance;
		/// <summary>
		/// Both defaults are cut to midnight, so the initial range covers the past 30 days up to
		/// today.
		/// </summary>
		private DateTime _startDate = DateTime.Now.AddDays(-30).Date;
		private DateTime _endDate = DateTime.Now.Date;
		private bool _isLoading;
		private bool _hasError;

		public DateTime StartDate
		{
			get => _startDate;
			// Only the date part is stored, and a reload starts only when that date changes, so
			// picking the same day again does nothing.
			set
			{
				if (_startDate != value.Date)
				{
					_startDate = value.Date;
					ApplyDateFilter();
				}
			}
		}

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
			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "filters mb-4");
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "d-flex gap-3");

			// Start date
			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "class", "date-start-con");
			builder.OpenElement(14, "label");
			builder.AddContent(15, Globals.Lang.Term("followUser.startDate"));
			builder.CloseElement();
			builder.AddMarkupContent(16, "\r\n                            ");
			builder.OpenElement(17, "input");
			builder.AddAttribute(18, "type", "date");
			builder.AddAttribute(19, "class", "form-control cust-form");
			builder.AddAttribute(20, "value", BindConverter.FormatValue(StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
			// The binder parses the input text with the yyyy-MM-dd invariant pattern and assigns
			// it through the StartDate setter, which starts the reload.
			builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => StartDate = value, StartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(22, "\r\n                        ");

			// End date
			builder.OpenElement(23, "div");
			builder.AddAttribute(24, "class", "date-end-con");
			builder.OpenElement(25, "label");
			builder.AddContent(26, Globals.Lang.Term("followUser.endDate"));
			builder.CloseElement();
			builder.AddMarkupContent(27, "\r\n                            ");
			builder.OpenElement(28, "input");
			builder.AddAttribute(29, "type", "date");
			builder.AddAttribute(30, "class", "form-control cust-form");
			builder.AddAttribute(31, "value", BindConverter.FormatValue(EndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
			builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => EndDate = value, EndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(33, "\r\n                        ");

			// Apply button
			builder.OpenElement(34, "div");
			builder.AddAttribute(35, "class", " d-flex align-items-end");
			builder.OpenElement(36, "button");
			builder.AddAttribute(37, "class", "btn btn-theme-2");
			builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ApplyDateFilter)));
			// Apply and Reset are disabled while a load runs, so a second load cannot be started
			// from the buttons during one.
			builder.AddAttribute(39, "disabled", _isLoading);
			builder.OpenElement(40, "span");
			// The label and the spinner use opposite d-none rules, so exactly one of them is
			// visible inside the button.
			builder.AddAttribute(41, "class", _isLoading ? "d-none" : "");
			builder.AddContent(42, Globals.Lang.Term("button.apply"));
			builder.CloseElement();
			builder.AddMarkupContent(43, "\r\n                                ");
			builder.OpenElement(44, "span");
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
			builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ResetDateFilter)));
			builder.AddAttribute(53, "disabled", _isLoading);
			builder.AddContent(54, Globals.Lang.Term("button.reset"));
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(55, "\r\n\r\n                ");

			// Chart
			builder.OpenElement(56, "div");
			builder.AddAttribute(57, "class", "chart-container");
			if (_hasError)
			{
				builder.OpenElement(58, "div");
				builder.AddAttribute(59, "class", "alert alert-danger");
				builder.AddContent(60, Globals.Lang.Term("followUser.errorLoadingChartTryAgain"));
				builder.CloseElement();
			}
			// This alert and the error alert can both appear when a failed load leaves the list
			// empty.
			if (_allFollowedUsers.Count == 0 && !_isLoading)
			{
				builder.OpenElement(61, "div");
				builder.AddAttribute(62, "class", "alert alert-danger");
				builder.AddContent(63, Globals.Lang.Term("followUser.noBoardFollowedInDateRange"));
				builder.CloseElement();
			}
			// The canvas is always rendered so the script can find it by id, even when an alert is
			// shown.
			builder.AddMarkupContent(64, "<div class=\"chart-wrapper\"><canvas id=\"followedUsersChart\"></canvas></div>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// The chart is set up only after the first render, because the canvas must exist in
			// the page before the script can draw on it.
			if (firstRender)
			{
				await InitializeChart();
			}
		}

		private async Task InitializeChart()
		{
			_isLoading = true;
			_hasError = false;
			StateHasChanged();

			try
			{
				// The module reference is kept and reused by every later reload and released in
				// DisposeAsync.
				_chartModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./js/chart.js");
				await LoadChartData();
			}
			catch (Exception ex)
			{
				_hasError = true;
				Console.WriteLine($"Error initializing chart: {ex.Message}");
			}
			finally
			{
				_isLoading = false;
				StateHasChanged();
			}
		}

		private async Task LoadChartData()
		{
			// Reloads asked for before the module import has finished are ignored.
			if (_chartModule == null) return;

			_isLoading = true;
			_hasError = false;
			StateHasChanged();

			try
			{
				// The old chart is destroyed by canvas id before a new one is drawn on the same
				// canvas. With an empty result it stays destroyed, so the canvas is left blank.
				if (_chartInstance != null)
				{
					await _chartModule.InvokeVoidAsync("destroyChart", "followedUsersChart");
					await _chartInstance.DisposeAsync();
					_chartInstance = null;
				}

				// The query is scoped to the current board and the selected account and uses the
				// normalized start and end dates.
				_allFollowedUsers = Db.FollowedUserMgr.GetFollowedUsersByDateRange(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, StartDate, EndDate);
				Console.WriteLine($"Loaded {_allFollowedUsers.Count} records between {StartDate:yyyy-MM-dd} and {EndDate:yyyy-MM-dd}");

				if (_allFollowedUsers.Count == 0)
				{
					// Returning here still runs the finally block, so the loading flag is cleared
					// and the no-data alert is rendered.
					return;
				}

				// Group by day for better visualization
				var chartData = new
				{
					labels = _allFollowedUsers
						.GroupBy(u => u.FollowedDate.Date)
						.OrderBy(g => g.Key)
						.Select(g => g.Key.ToString("yyyy-MM-dd"))
						.ToArray(),
					datasets = new[]
					{
						new
						{
							// The three lists group and sort the same records by day in the same
							// way, so entry i of labels, data and usernames all describe the same
							// day. Two follows on day A and one on day B give labels [A, B], data
							// [2, 1] and usernames [[u1, u2], [u3]].
							label = "Followed Users",
							data = _allFollowedUsers
								.GroupBy(u => u.FollowedDate.Date)
								.OrderBy(g => g.Key)
								.Select(g => g.Count())
								.ToArray(),
							usernames = _allFollowedUsers
								.GroupBy(u => u.FollowedDate.Date)
								.OrderBy(g => g.Key)
								.Select(g => g.Select(u => u.Username).ToArray())
								.ToArray(),
							backgroundColor = "rgba(255, 99, 132, 0.5)",
							borderColor = "rgba(255, 99, 132, 1)",
							borderWidth = 1
						}
					}
				};

				// These anonymous objects are serialized to JSON by the interop call, and their
				// property names already match what the script reads.
				var chartOptions = new
				{
					type = "bar",
					options = new
					{
						responsive = true,
						plugins = new
						{
							legend = new { display = true },
							title = new
							{
								display = true,
								text = $"Followed Users Growth ({StartDate:yyyy-MM-dd} to {EndDate:yyyy-MM-dd})"
							},
							tooltip = new
							{
								callbacks = new
								{
									footer = "true"
								}
							}
						},
						scales = new
						{
							y = new
							{
								beginAtZero = true,
								title = new { display = true, text = "Number of Follows" }
							},
							x = new
							{
								title = new { display = true, text = "Date" }
							}
						}
					}
				};

				// The returned reference identifies the drawn chart; LoadChartData checks it to
				// decide whether to destroy a chart first, and DisposeAsync releases it.
				_chartInstance = await _chartModule.InvokeAsync<IJSObjectReference>(
					"renderFollowedUsersChart",
					"followedUsersChart",
					chartData,
					chartOptions);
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
		/// Apply first reorders the range and then reloads it.
		/// </summary>
		private async Task ApplyDateFilter()
		{
			// Ensure StartDate is before EndDate
			if (StartDate > EndDate)
			{
				(_startDate, _endDate) = (_endDate, _startDate);
				// The fields are swapped directly instead of through the properties, so the
				// setters do not start extra reloads. A start of the 10th and an end of the 5th
				// become the 5th to the 10th.
				StateHasChanged();
			}

			await LoadChartData();
		}

		private async Task ResetDateFilter()
		{
			// Writing the fields directly skips the setters, so resetting causes one reload
			// instead of up to three.
			_startDate = DateTime.Now.AddDays(-30).Date;
			_endDate = DateTime.Now.Date;
			StateHasChanged();
			await LoadChartData();
		}

		/// <summary>
		/// The chart reference is released before the module that created it. Failures during
		/// release are only logged, so disposing the page does not throw.
		/// </summary>
		public async ValueTask DisposeAsync()
		{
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
	}
}
