/*
 * Renders and runs a settings page that stores, for the selected account and current board, four
 * things: whether following runs automatically, whether found boards are queued, a minimum and
 * maximum gap in minutes, and a list of search keywords. It also starts a web search for boards to
 * follow. On initialization the stored record and keywords are read from Db into the component's
 * properties. The hand-built render tree binds inputs to those properties, and its buttons call
 * handlers that write back through Db. Each handler reads AccService's account and board when it
 * runs and stops with an alert if either is null. Tooltips are set up and torn down through JS
 * interop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.DBGlobals;
using System.Globalization;
using static TorsaVel.Classes.Globals;

namespace TorsaVel.Views.Pages.FollowBoard
{
    public class FlwBoardSettings : ComponentBase, IAsyncDisposable
    {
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
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private DBManager Db { get; set; }

        
        /// <summary>
        /// Gap in minutes, as the option labels show; 20 and 30 are also the fallbacks used when no
        /// stored record exists, and both appear in their preset lists, so the dropdowns start on a
        /// preset rather than "Other".
        /// </summary>
        public int MinimumGap { get; set; } = 20;
        public int MaximumGap { get; set; } = 30;
        public bool IsAutoFollow { get; set; }
        public bool IsAutoQueue { get; set; }
        /// <summary>
        /// Text box value for the keyword being typed; cleared after a successful add or a
        /// duplicate.
        /// </summary>
        public string Keyword { get; set; } = string.Empty;
        /// <summary>
        /// Local copy of the stored keywords for this board and account, kept in step with Db by
        /// the add, remove and clear handlers and rendered as the keyword list.
        /// </summary>
        public List<string> Keywords { get; set; } = new List<string>();
        /// <summary>
        /// True when the minimum gap is a custom value, which selects "Other" in the dropdown and
        /// shows the number input; showCustomMaxInput does the same for the maximum gap.
        /// </summary>
        private bool showCustomInput = false;
        private bool showCustomMaxInput = false;

        /// <summary>
        /// Runs synchronously before the first render, so the controls first appear with the stored
        /// values rather than the defaults.
        /// </summary>
        protected override void OnInitialized()
        {
            LoadFollowBoardSettings();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Tooltips are initialized only once, after the first render, because the tooltip
            // elements must exist in the DOM before the script runs.
            if (firstRender)
            {
              
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }
        /// <summary>
        /// Fills the page from Db and then works out from the loaded gaps whether each dropdown
        /// must show its custom input.
        /// </summary>
        private void LoadFollowBoardSettings()
        {
            // When no account or board is selected, a freshly constructed object stands in, so
            // both Db lookups still run with that object's Id instead of throwing on null.
            var currentBoard = AccService.CurrentBoard ?? new(); 
            var selectedAccount = AccService.SelectedAccount ?? new(); 
            // A missing record loads the switches off and the gaps at 20 and 30 minutes.
            var postSettings = Db.AutoPostMgr.GetAutoPost(currentBoard.Id, selectedAccount.Id, TaskType.FollowBoard);

            IsAutoFollow = postSettings?.IsAutomatically ?? false;
            IsAutoQueue = postSettings?.IsAutoQueue ?? false;
            MinimumGap = postSettings?.MinimumGap ?? 20;
            MaximumGap = postSettings?.MaximumGap ?? 30;
            // A stored gap that is not a preset switches the page to custom mode; for example, a
            // saved minimum of 25 is not among 20, 30, 45 and so on, so "Other" is selected and
            // the number input shows 25.
            var minGapOptions = GetMinGapOptions().Select(g => g.Value);
            showCustomInput = !minGapOptions.Contains(MinimumGap);
            // The maximum list starts at 30, so a saved maximum of 20 would also open in custom
            // mode even though 20 is a minimum preset.
            var maxGapOptions = GetMaxGapOptions().Select(g => g.Value);
            showCustomMaxInput = !maxGapOptions.Contains(MaximumGap);
            // The fallback keeps Keywords non-null, so the render and the add and remove handlers
            // can use it without a null check.
            Keywords = Db.FollowKeywordMgr.GetKeywords(currentBoard.Id, selectedAccount.Id, TaskType.FollowBoard) ?? new();
        }
        /// <summary>
        /// Saves only the switches and gaps; keywords are written separately as they are added or
        /// removed.
        /// </summary>
        private async Task SaveFollowBoardSettings()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("followBoard.alert-error"), Lang.Term("followBoard.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }
            // Equal gaps are rejected as well as inverted ones: 60 and 60 fails, while 45 and 60
            // passes.
            if (MinimumGap >= MaximumGap)
            {
                await InvokeService.ShowAlert(Lang.Term("followBoard.alert-cannotSave"), Lang.Term("followBoard.alert-minTimeLessThanMax"), "warning");
                return;
            }
            // The empty strings and the zero fill the parameters of the shared auto-post save that
            // this page does not set.
            Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, MinimumGap, MaximumGap, IsAutoFollow, IsAutoQueue, "", "", "", 0, TaskType.FollowBoard);
            await InvokeService.ShowAlert(Lang.Term("followBoard.alert-success"), Lang.Term("followBoard.alert-savedMessage"), "success");

        }
        /// <summary>
        /// Checks run in a fixed order before any network work: the feature gate, then account and
        /// board, then the gap check. The gap check is the same one the save uses, so an invalid
        /// pair blocks the search even though the gaps are not passed to the search call.
        /// </summary>
        private async Task SearchBoardsToFollow()
        {

            if (! await Globals.IsFeatureAllowed("followBoard", 1, AppState, Db))
            {
                // When the gate refuses, the upgrade popup is shown instead of an alert and
                // nothing else runs.
                AppState.ToggleUpgradePopup(true, Lang.Term("main.freeVersionLimitExe"));
                return;
            }
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("followBoard.alert-error"), Lang.Term("followBoard.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }
            if (MinimumGap >= MaximumGap)
            {
                await InvokeService.ShowAlert(Lang.Term("followBoard.alert-cannotSave"), Lang.Term("followBoard.alert-minTimeLessThanMax"), "warning");
                return;
            }
            try
            {
                // The wait overlay owns the CancellationTokenSource whose token is passed to the
                // search, so cancelling from the overlay ends the search with
                // OperationCanceledException.
                LoadService.ShowWait(Lang.Term("followBoard.alert-fatchinfFromWeb"), Lang.Term("main.alert-fatchingdata"), true);
                await Pinterest.GetBoardsToFollowFromWeb(account, board, IsAutoQueue, TaskType.FollowBoard, Db, LoadService.CancellationTokenSource.Token);
                await InvokeService.ShowAlert(Lang.Term("followBoard.alert-searchCoplete"), Lang.Term("followBoard.alert-boardLoaded"), "success");
            }
            catch (OperationCanceledException)
            {
                await InvokeService.ShowAlert(Lang.Term("followBoard.alert-cancelled"), Lang.Term("followBoard.alert-cancelledMessage"), "info");
            }
            catch (Exception ex)
            {
                 await InvokeService.ShowAlert(Lang.Term("followBoard.alert-error"), Lang.Term("followBoard.alert-FailedToSave"), "error");
            }
            finally
            {
                // Runs on success, cancellation and error alike, so the overlay never stays open
                // after the search ends.
                LoadService.HideWait();
            }
        }
        /// <summary>
        /// The keyword is removed from the local list first; if it was not in the list, Remove
        /// returns false and nothing else happens.
        /// </summary>
        private async void RemoveKeyword(string keyword)
        {
            if (Keywords.Remove(keyword))
            {
                var account = AccService.SelectedAccount;
                var board = AccService.CurrentBoard;
                // Without an account or board the keyword is put back, but Add appends it, so it
                // moves to the end of the list.
                if (account == null || board == null)
                {
                    await InvokeService.ShowAlert(Lang.Term("followBoard.alert-info"), Lang.Term("followBoard.alert-failedToRemoveKeyword"), "error");
                    Keywords.Add(keyword); return;
                }
                // Deletes only this one keyword for this board, account and task type in Db.
                var result = Db.FollowKeywordMgr.DeleteSingleKeyword(board.Id, account.Id, TaskType.FollowBoard, keyword);
            }
        }
        /// <summary>
        /// Checks in order: an empty text box, then a case-insensitive duplicate, then account and
        /// board. Only then is the keyword appended and the whole list saved.
        /// </summary>
        private async void AddKeyword()
        {
            // IsNullOrEmpty treats a value of spaces only as non-empty, so such a value passes
            // this check.
            if (string.IsNullOrEmpty(Keyword))
            {
                 await InvokeService.ShowAlert(Lang.Term("followBoard.alert-canNotEmpty"), Lang.Term("followBoard.alert-emptyKeywordMessage"), "info"); return;
            }
            // Comparison ignores case, so "Travel" is a duplicate of an existing "travel".
            if (Keywords.Any(k => string.Equals(k, Keyword, StringComparison.OrdinalIgnoreCase)))
            {
                await InvokeService.ShowAlert("Duplicate Keyword", "This keyword has already been added.", "info");
                // After the alert is awaited, the render that Blazor triggers when the click
                // handler returns has already happened, so the cleared text box needs an explicit
                // StateHasChanged.
                Keyword = string.Empty; StateHasChanged();
                return;
            }
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("followBoard.alert-error"), Lang.Term("followBoard.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }
            // The new keyword goes into the local list before saving, and the full list, not just
            // the new word, is handed to SaveFollowKeywords.
            Keywords.Add(Keyword);
            var result = Db.FollowKeywordMgr.SaveFollowKeywords(Keywords, board.Id , account.Id, TaskType.FollowBoard);
            // On this path nothing is awaited, so the method completes before the click handler
            // returns and the automatic render shows the cleared box.
            Keyword = string.Empty;
        }
        private async void ClearKeywordsForCurrentBoard()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("followBoard.alert-error"), Lang.Term("followBoard.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }
            // The local list and alert change only when Db reports removed rows; with a result of
            // 0, for example when nothing was stored, the list stays as it is and no message
            // appears.
            var result = Db.FollowKeywordMgr.ClearAllKeywords(board.Id , account.Id, TaskType.FollowBoard);
            if (result > 0)
            {
                Keywords.Clear();
                await InvokeService.ShowAlert(Lang.Term("followBoard.alert-success"), $"{Lang.Term("followBoard.alert-keywords")}", "success");
            }
        }
        /// <summary>
        /// Preset minimum gaps in minutes, with -1 as the "Other" marker that switches to the
        /// custom number input; the render and LoadFollowBoardSettings both use this list, so a
        /// value added here is treated as a preset in both places.
        /// </summary>
        List<(string Label, int Value)> GetMinGapOptions()
        {
            return new()
    {
        ("20 minutes", 20), ("30 minutes", 30), ("45 minutes", 45), ("1 Hour (60 min)", 60),
         ("1.5 Hour (90 min)", 90) , ("2 Hours (120 min)", 120), ("2.5 Hours (150 min)", 150), ("3 Hours (180 min)", 180),
          ("3.5 Hours (210 min)", 210) , ("4 Hours (240 min)", 240), ("5 Hours (300 min)", 300), ("10 Hours (600 min)", 600), 
          ("15 Hours (900 min)", 900) , ("1 Day (1440 min)", 1440), ("2 Days (2880 min)", 2880), 
          ("3 Days (4320 min)", 4320) , ("4 Days (5760 min)", 5760), ("5 Days (7200 min)", 7200), ("6 Days (8640 min)", 8640), ("7 Days (10080 min)", 10080), ("Other", -1)
    };
        }
        /// <summary>
        /// A non-numeric option value fails TryParse and changes nothing. Choosing "Other" (-1)
        /// only shows the number input and leaves MinimumGap at its previous value until the user
        /// types one. Choosing "45 minutes" sets MinimumGap to 45 and hides the input.
        /// </summary>
        private void OnGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int selectedValue))
            {
                showCustomInput = selectedValue == -1;
                if (!showCustomInput)
                {
                    MinimumGap = selectedValue;
                }
            }
        }
        /// <summary>
        /// Same shape as the minimum list but starting at 30 minutes, with -1 again meaning
        /// "Other".
        /// </summary>
        List<(string Label, int Value)> GetMaxGapOptions()
        {
            return new()
            {
                ("30 minutes", 30), ("45 minutes", 45), ("1 Hour (60 min)", 60),
                ("1.5 Hour (90 min)", 90) , ("2 Hours (120 min)", 120), ("2.5 Hours (150 min)", 150), ("3 Hours (180 min)", 180),
                 ("3.5 Hours (210 min)", 210) , ("4 Hours (240 min)", 240), ("5 Hours (300 min)", 300), ("10 Hours (600 min)", 600),
                 ("15 Hours (900 min)", 900) , ("1 Day (1440 min)", 1440), ("2 Days (2880 min)", 2880),
                ("3 Days (4320 min)", 4320) , ("4 Days (5760 min)", 5760), ("5 Days (7200 min)", 7200), ("6 Days (8640 min)", 8640), ("7 Days (10080 min)", 10080), ("Other", -1)
            };
        }
        /// <summary>
        /// Mirrors OnGapChanged for MaximumGap and showCustomMaxInput.
        /// </summary>
        private void OnMaxGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int selectedValue))
            {
                showCustomMaxInput = selectedValue == -1;
                if (!showCustomMaxInput)
                {
                    MaximumGap = selectedValue;
                }
            }
        }
        /// <summary>
        /// Hides any open tooltip when the page goes away, so none stays on screen after
        /// navigation.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Emits a help button whose image carries Bootstrap tooltip attributes with the given
        /// title. It uses sequence numbers seq through seq + 8, so callers leave a gap of at least
        /// nine: it is called with 26 and the next element starts at 36, and with 52 and the next
        /// starts at 62.
        /// </summary>
        private static void AddHelpButton(RenderTreeBuilder builder, int seq, string title, string imageSource = "images/help.png", int width = 35, string buttonClass = "btn btn-trasparent p-0")
        {
            builder.OpenElement(seq, "button");
            builder.AddAttribute(seq + 1, "class", buttonClass);
            builder.OpenElement(seq + 2, "img");
            builder.AddAttribute(seq + 3, "src", imageSource);
            // The width is formatted with the invariant culture, so the attribute is always a
            // plain integer string whatever the UI culture.
            builder.AddAttribute(seq + 4, "width", width.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(seq + 5, "alt", "image");
            builder.AddAttribute(seq + 6, "data-bs-toggle", "tooltip");
            builder.AddAttribute(seq + 7, "data-bs-placement", "right");
            builder.AddAttribute(seq + 8, "data-bs-title", title);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the page by hand: five nested wrapper elements, then one row per setting, keyword
        /// input and list, and the save and search buttons. Sequence numbers are fixed constants
        /// that Blazor uses to match frames between renders, so they must not be computed from
        /// data. Elements inside loops reuse the same numbers on each pass.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "middle-sec middle-sec-main scrollable");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row justify-content-between");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md-12");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "setting-sec");

            // Auto follow
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "form-int-con mb-3");
            builder.OpenElement(12, "label");
            builder.AddAttribute(13, "class", "w-350");
            builder.AddContent(14, Lang.Term("followBoard.autoFollow"));
            builder.CloseElement();
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "form-int");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "type", "checkbox");
            builder.AddAttribute(20, "class", "form-check-input cust-check-input ");
            builder.AddAttribute(21, "height", "2.5em");
            builder.AddAttribute(22, "width", "2.5em");
            // The checkbox is bound two-way: FormatValue writes the current bool, CreateBinder
            // parses the change event back into IsAutoFollow, and SetUpdatesAttributeName tells
            // Blazor that the browser changes "checked" itself.
            builder.AddAttribute(23, "checked", BindConverter.FormatValue(IsAutoFollow));
            builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, value => IsAutoFollow = value, IsAutoFollow));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            AddHelpButton(builder, 26, Lang.Term("followBoard.followBoardTitleAutoFollow"));
            builder.CloseElement();
            builder.CloseElement();

            // Add to queue
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "form-int-con mb-3");
            builder.OpenElement(38, "label");
            builder.AddAttribute(39, "class", "w-350");
            builder.AddContent(40, Lang.Term("followBoard.addToQueue"));
            builder.CloseElement();
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "form-int");
            builder.OpenElement(44, "input");
            builder.AddAttribute(45, "type", "checkbox");
            builder.AddAttribute(46, "class", "form-check-input cust-check-input");
            builder.AddAttribute(47, "height", "2.5em");
            builder.AddAttribute(48, "width", "2.5em");
            builder.AddAttribute(49, "checked", BindConverter.FormatValue(IsAutoQueue));
            builder.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, value => IsAutoQueue = value, IsAutoQueue));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            AddHelpButton(builder, 52, Lang.Term("followBoard.followBoardTitleQueue"));
            builder.CloseElement();
            builder.CloseElement();

            // Minimum gap
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "form-int-con mb-3");
            builder.OpenElement(64, "label");
            builder.AddAttribute(65, "class", "w-350");
            builder.AddContent(66, Lang.Term("followBoard.startTimeOfFollowedBoard"));
            builder.CloseElement();
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "form-int");
            builder.OpenElement(70, "select");
            builder.AddAttribute(71, "class", "form-control cust-form");
            // Uses a plain callback rather than a binder, so OnGapChanged can treat -1 as "Other"
            // instead of storing it in MinimumGap.
            builder.AddAttribute(72, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGapChanged));
            foreach (var option in GetMinGapOptions())
            {
                builder.OpenElement(73, "option");
                builder.AddAttribute(74, "value", option.Value);
                // In custom mode the "Other" entry (-1) is marked selected; otherwise the preset
                // equal to MinimumGap is. A null value leaves the attribute off the other options.
                builder.AddAttribute(75, "selected", option.Value == (showCustomInput ? -1 : MinimumGap) ? "selected" : null);
                builder.AddContent(76, option.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            // The number input exists only in custom mode and binds straight to MinimumGap with
            // the invariant culture, so typed values bypass the preset list.
            if (showCustomInput)
            {
                builder.OpenElement(77, "input");
                builder.AddAttribute(78, "type", "number");
                builder.AddAttribute(79, "class", "form-control cust-form");
                builder.AddAttribute(80, "placeholder", Lang.Term("followBoard.enterCustomTime"));
                builder.AddAttribute(81, "value", BindConverter.FormatValue(MinimumGap, CultureInfo.InvariantCulture));
                builder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, value => MinimumGap = value, MinimumGap, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            AddHelpButton(builder, 83, Lang.Term("followBoard.followBoardTitleTime"));
            builder.CloseElement();
            builder.CloseElement();

            // Maximum gap
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "form-int-con mb-3");
            builder.OpenElement(95, "label");
            builder.AddAttribute(96, "class", "w-350");
            builder.AddContent(97, Lang.Term("followBoard.endTimeOfFollowedBoard"));
            builder.CloseElement();
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "form-int");
            builder.OpenElement(101, "select");
            builder.AddAttribute(102, "class", "form-control cust-form");
            builder.AddAttribute(103, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMaxGapChanged));
            foreach (var option in GetMaxGapOptions())
            {
                builder.OpenElement(104, "option");
                builder.AddAttribute(105, "value", option.Value);
                // Same selection rule as the minimum dropdown, driven by showCustomMaxInput and
                // MaximumGap.
                builder.AddAttribute(106, "selected", option.Value == (showCustomMaxInput ? -1 : MaximumGap) ? "selected" : null);
                builder.AddContent(107, option.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            if (showCustomMaxInput)
            {
                builder.OpenElement(108, "input");
                builder.AddAttribute(109, "type", "number");
                builder.AddAttribute(110, "class", "form-control cust-form");
                builder.AddAttribute(111, "placeholder", Lang.Term("followBoard.enterCustomTime"));
                builder.AddAttribute(112, "value", BindConverter.FormatValue(MaximumGap, CultureInfo.InvariantCulture));
                builder.AddAttribute(113, "onchange", EventCallback.Factory.CreateBinder(this, value => MaximumGap = value, MaximumGap, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            AddHelpButton(builder, 114, Lang.Term("followBoard.followBoardTitleTime"));
            builder.CloseElement();
            builder.CloseElement();

            // Save settings
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "form-int-con mb-4 flex-lg-row flex-column");
            builder.AddMarkupContent(126, "<label class=\"w-350\">&nbsp;</label>");
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "form-int flex-wrap");
            builder.OpenElement(129, "button");
            builder.AddAttribute(130, "class", "btn btn-theme-3 btn-width-200");
            // Clicking runs SaveFollowBoardSettings, which validates and writes only the switches
            // and gaps.
            builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveFollowBoardSettings));
            builder.AddMarkupContent(132, "<img src=\"images/save-icon.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(133, Lang.Term("button.saveSettings"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(135, "h5");
            builder.AddAttribute(136, "class", "line-content");
            builder.AddContent(137, Lang.Term("followBoard.searchBoardToFollow"));
            builder.CloseElement();

            // Keyword input
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "form-int-con mb-3");
            builder.OpenElement(141, "label");
            builder.AddAttribute(142, "class", "w-350");
            builder.AddContent(143, Lang.Term("followBoard.keywords"));
            builder.CloseElement();
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "form-int");
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "int-wbtn");
            builder.OpenElement(149, "input");
            builder.AddAttribute(150, "type", "text");
            builder.AddAttribute(151, "class", "form-control cust-form");
            builder.AddAttribute(152, "placeholder", Lang.Term("followBoard.enterKeyword"));
            builder.AddAttribute(153, "value", BindConverter.FormatValue(Keyword));
            // The keyword text box updates Keyword on its change event, which fires when the box
            // loses focus. AddKeyword reads Keyword, not the box directly.
            builder.AddAttribute(154, "onchange", EventCallback.Factory.CreateBinder(this, value => Keyword = value, Keyword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(156, "button");
            builder.AddAttribute(157, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            // The lambda discards the void-returning AddKeyword, so the callback completes as soon
            // as the method reaches its first await.
            builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddKeyword()));
            builder.AddMarkupContent(159, "<img src=\"images/addicon.png\" width=\"25\" alt=\"image\">");
            builder.CloseElement();
            builder.CloseElement();
            AddHelpButton(builder, 161, Lang.Term("followBoard.followBoardTitleEnteKeyword"));
            builder.CloseElement();
            builder.CloseElement();

            // Keyword list
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "form-int-con mb-4");
            builder.AddMarkupContent(173, "<label class=\"w-350\"></label>");
            builder.OpenElement(174, "div");
            builder.AddAttribute(175, "class", "form-int");
            builder.OpenElement(176, "div");
            builder.AddAttribute(177, "class", "url-con-sec");
            // The null check is a second guard; LoadFollowBoardSettings already replaces a null
            // result with an empty list.
            if (Keywords != null && Keywords.Any())
            {
                foreach (var keyword in Keywords)
                {
                    builder.OpenElement(178, "div");
                    builder.AddAttribute(179, "class", "url-item-con");
                    builder.OpenElement(180, "div");
                    builder.AddAttribute(181, "class", "url-title");
                    builder.AddContent(182, keyword);
                    builder.CloseElement();
                    builder.OpenElement(184, "button");
                    builder.AddAttribute(185, "class", "btn btn-transparent btn-url-cross");
                    // Each iteration captures its own keyword, so each remove button deletes the
                    // keyword shown beside it. The tooltip is hidden first so the removed button's
                    // icon does not leave its tooltip on screen.
                    builder.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        HideTooltips();
                        RemoveKeyword(keyword);
                    }));
                    builder.OpenElement(187, "img");
                    builder.AddAttribute(188, "src", "images/remove.png");
                    builder.AddAttribute(189, "width", "24");
                    builder.AddAttribute(190, "alt", "image");
                    builder.AddAttribute(191, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(192, "data-bs-placement", "right");
                    builder.AddAttribute(193, "data-bs-title", Lang.Term("button.clickheretoRemove"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.OpenElement(195, "button");
            builder.AddAttribute(196, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            // Clears every stored keyword for the current board and account in one call, unlike
            // the per-item remove buttons above.
            builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearKeywordsForCurrentBoard()));
            builder.AddMarkupContent(198, "<img src=\"images/clear-icon.png\" width=\"25\" alt=\"image\">");
            builder.CloseElement();
            AddHelpButton(builder, 200, Lang.Term("pin.pinTitle4"));
            builder.CloseElement();
            builder.CloseElement();

            // Search boards
            builder.OpenElement(210, "div");
            builder.AddAttribute(211, "class", "form-int-con mb-4 flex-lg-row flex-column");
            builder.AddMarkupContent(212, "<label class=\"w-350\">&nbsp;</label>");
            builder.OpenElement(213, "div");
            builder.AddAttribute(214, "class", "form-int flex-wrap");
            builder.OpenElement(215, "button");
            builder.AddAttribute(216, "class", "btn btn-theme-3 btn-width-200");
            // Starts the web search; its checks and wait overlay are in SearchBoardsToFollow.
            builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchBoardsToFollow));
            builder.AddMarkupContent(218, "<img src=\"images/search.png\" width=\"22\" alt=\"image\">");
            builder.AddContent(219, Lang.Term("followBoard.searchBoards"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // These five closes end the wrappers opened at sequence numbers 0, 2, 4, 6 and 8,
            // innermost first.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
  
}
