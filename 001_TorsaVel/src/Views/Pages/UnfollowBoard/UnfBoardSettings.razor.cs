/*
 * Blazor settings panel for automatic board unfollowing that loads, edits and saves three timing
 * values (a minimum gap, a maximum gap and an unfollow-after duration) plus an on/off toggle for
 * the account and board currently selected in AccountService. OnInitialized reads any stored
 * record through Db.AutoPostMgr, and each value then decides whether its dropdown shows a preset
 * or the "Other" entry with a free number box. The dropdown handlers and the two-way binders in
 * the hand-built render tree write straight into the public properties. SaveSettings checks the
 * selection, the gap order and the feature allowance before writing everything back in one call.
 * Tooltips are set up through JavaScript after the first render and hidden again on disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using static TorsaVel.Classes.Globals;
using TorsaVel.Services;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.BoardManager;

namespace TorsaVel.Views.Pages.UnfollowBoard
{
    /// <summary>
    /// Component with no markup file behind it: BuildRenderTree draws the whole UI, and the
    /// properties below are the only state shared between loading, editing and saving.
    /// </summary>
    public class UnfBoardSettings :ComponentBase,IAsyncDisposable
    {
        [Inject]
        private TorsaVel.Update.Updater Updater { get; set; }
        [Inject]
        private HttpClient HttpClient { get; set; }
        [Inject]
        private VelvotiaAIApi VelvotiaAIApi { get; set; }

        [Inject]
        private TorsaVel.Api.Pinterest Pinterest { get; set; }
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
        /// Each of these three flags means "the matching value is not one of its presets". While a
        /// flag is true, that dropdown shows "Other" (-1) and a number input is rendered below it.
        /// </summary>
        private bool showCustomInput = false;
        private bool showCustomMaxInput = false;
        private bool showCustomUnfollowInput = false;
        /// <summary>
        /// Toggle persisted as the record's IsAutomatically flag; it is bound two-way to the
        /// checkbox in the render tree.
        /// </summary>
        public bool IsAutoUnfollow { get; set; }

        /// <summary>
        /// Both gaps are in minutes and are only checked against each other at save time (minimum
        /// must be strictly less than maximum). Both defaults match preset entries, so a fresh page
        /// shows no custom inputs.
        /// </summary>
        public int MinimumGap { get; set; } = 1440; // Default 1 day in minutes
        public int MaximumGap { get; set; } = 2880; // Default 2 days in minutes
        /// <summary>
        /// Stored as the record's CertainTime field. The 1440 default is the first entry of
        /// GetUnfollowGapOptions.
        /// </summary>
        public int UnfollowAfterTimeDuration { get; set; } = 1440; // 1 day in minutes
        /// <summary>
        /// Runs the load synchronously before the first render, so the first render already shows
        /// stored values and the right custom-input state.
        /// </summary>
        protected override void OnInitialized()
        {
            LoadUnfollowBoardSettings();

        }
        /// <summary>
        /// The JS call waits for first render because the tooltip elements it targets only exist in
        /// the DOM after that. Later renders skip it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }
        /// <summary>
        /// Fills the properties from the stored auto-post record and then works out the three
        /// custom flags. It must run before rendering, because BuildRenderTree reads those flags to
        /// choose the selected option.
        /// </summary>
        private void LoadUnfollowBoardSettings()
        {
            // Falling back to new objects keeps the lookup from dereferencing null when nothing is
            // selected; the lookup then uses those fresh objects' Ids.
            var currentBoard = AccService.CurrentBoard ?? new Board();
            Account selectedAccount = AccService.SelectedAccount ?? new Account();

            // Lookup is keyed by board, account and the unfollow task type, so each board/account
            // pair keeps its own settings.
            var autoPost = Db.AutoPostMgr.GetAutoPost(currentBoard.Id, selectedAccount.Id, DBGlobals.TaskType.UnfollowBoard);
            // With no stored record the property defaults stay as they are, and the flag checks
            // below still run against them.
            if (autoPost != null)
            {
                IsAutoUnfollow = autoPost.IsAutomatically;
                MinimumGap = autoPost.MinimumGap;
                MaximumGap = autoPost.MaximumGap;
                UnfollowAfterTimeDuration = autoPost.CertainTime;
            }
            // ✅ Ensure custom input fields appear if needed
            var minGapValues = GetMinGapOptions().Select(g => g.Value);
            // Example: a stored MinimumGap of 100 is not in the preset list, so showCustomInput
            // becomes true. The dropdown then selects "Other" and the number box shows 100. A
            // stored 1440 matches a preset and hides the box.
            showCustomInput = !minGapValues.Contains(MinimumGap); // Show input if MinimumGap is custom

            var maxGapValues = GetMaxGapOptions().Select(g => g.Value);
            // Same check against the maximum-gap presets. A stored -1 would count as a preset
            // match here, because "Other" carries that value.
            showCustomMaxInput = !maxGapValues.Contains(MaximumGap); // Show input if MaximumGap is custom

            var unfollowGapValues = GetUnfollowGapOptions().Select(g => g.Value);
            // The unfollow presets start at one day, so any stored duration under 1440 minutes
            // always opens in custom mode.
            showCustomUnfollowInput = !unfollowGapValues.Contains(UnfollowAfterTimeDuration); // Show input if UnfollowAfterTimeDuration is custom
        }
        /// <summary>
        /// Bound to the Save button. Each failed check shows an alert or the upgrade popup and
        /// returns early, so nothing is written unless all three checks pass.
        /// </summary>
        private async Task SaveSettings()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            // Unlike the load path, save does not fall back to placeholder objects. A missing
            // account or board stops the save.
            if (account == null || board == null)
            {
                await InvokeService.ShowAlert("Info", "Please select account", "info");
                return;
            }
            // Equal values are rejected as well. For example, min 1440 with max 1440 fails, and
            // min 1440 with max 2880 passes. A custom number can set either side freely, so this
            // is the only place the order is enforced.
            if (MinimumGap >= MaximumGap)
            {
                await InvokeService.ShowAlert(Lang.Term("unfBoard.alert-cannotSave"), Lang.Term("unfBoard.alert-minTimeLessThanMax"), "warning");
                return;
            }
            // The feature check runs after local validation, so the upgrade popup only appears for
            // settings that would otherwise be saved.
            if (!await Globals.IsFeatureAllowed("unfollowBoard", 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Lang.Term("main.freeVersionLimitExe"));
                return;
            }
            // Writes the toggle, both gaps and UnfollowAfterTimeDuration, keyed the same way as
            // the load in LoadUnfollowBoardSettings, so a reload shows the saved values.
            Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, MinimumGap, MaximumGap, IsAutoUnfollow, false, "", "", "", UnfollowAfterTimeDuration, DBGlobals.TaskType.UnfollowBoard);
            await InvokeService.ShowAlert(Lang.Term("unfBoard.alert-saved"), Lang.Term("unfBoard.alert-savedMessage"), "success");
        }
        /// <summary>
        /// Presets for the minimum-gap dropdown as (label, minutes) pairs. The list is rebuilt on
        /// every call, and both the render loop and the custom-flag check use it. The -1 "Other"
        /// entry is a marker value, never a real gap.
        /// </summary>
        private List<(string DisplayText, int Value)> GetMinGapOptions()
        {
            return new List<(string, int)>
        {
            ("45 minutes", 45),
            ("1 Hour (60 min)", 60),
            ("1.5 Hour (90 min)", 90),
            ("2 Hours (120 min)", 120),
            ("2.5 Hours (150 min)", 150),
            ("3 Hours (180 min)", 180),
            ("3.5 Hours (210 min)", 210),
            ("4 Hours (240 min)", 240),
            ("5 Hours (300 min)", 300),
            ("10 Hours (600 min)", 600),
            ("15 Hours (900 min)", 900),
            ("1 Day (1440 min)", 1440),
            ("2 Days (2880 min)", 2880),
            ("3 Days (4320 min)", 4320),
            ("4 Days (5760 min)", 5760),
            ("5 Days (7200 min)", 7200),
            ("6 Days (8640 min)", 8640),
            ("7 Days (10080 min)", 10080),
            ("Other", -1) // Custom option
        };
        }
        /// <summary>
        /// Handles a dropdown change for the minimum gap. Picking "Other" only reveals the number
        /// box and leaves MinimumGap at its last value, which the box then shows for editing.
        /// </summary>
        void OnGapChanged(ChangeEventArgs e)
        {
            // If the value is missing or not an integer, TryParse fails and nothing changes.
            if (int.TryParse(e.Value?.ToString(), out int value))
            {
                // Picking a preset again clears the flag, so the number box disappears on the next
                // render.
                showCustomInput = (value == -1);
                if (!showCustomInput)
                {
                    MinimumGap = value;
                }
            }
        }
        /// <summary>
        /// Same presets as the minimum list, so any pair can be picked from the dropdowns even when
        /// it fails the min &lt; max check at save.
        /// </summary>
        private List<(string DisplayText, int Value)> GetMaxGapOptions()
        {
            return new List<(string, int)>
        {
            ("45 minutes", 45),
            ("1 Hour (60 min)", 60),
            ("1.5 Hour (90 min)", 90),
            ("2 Hours (120 min)", 120),
            ("2.5 Hours (150 min)", 150),
            ("3 Hours (180 min)", 180),
            ("3.5 Hours (210 min)", 210),
            ("4 Hours (240 min)", 240),
            ("5 Hours (300 min)", 300),
            ("10 Hours (600 min)", 600),
            ("15 Hours (900 min)", 900),
            ("1 Day (1440 min)", 1440),
            ("2 Days (2880 min)", 2880),
            ("3 Days (4320 min)", 4320),
            ("4 Days (5760 min)", 5760),
            ("5 Days (7200 min)", 7200),
            ("6 Days (8640 min)", 8640),
            ("7 Days (10080 min)", 10080),
            ("Other", -1) // Custom option
        };
        }
        /// <summary>
        /// Counterpart of OnGapChanged for MaximumGap and its custom flag; the same parse and
        /// "Other" rules apply.
        /// </summary>
        void OnMaxGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int value))
            {
                showCustomMaxInput = (value == -1);
                if (!showCustomMaxInput)
                {
                    MaximumGap = value;
                }
            }
        }

        /// <summary>
        /// Presets for the unfollow-after duration, from one day up to sixteen days in minutes,
        /// plus the -1 "Other" entry.
        /// </summary>
        private List<(string DisplayText, int Value)> GetUnfollowGapOptions()
        {
            return new List<(string, int)>
        {
            ("1 Day (1440 min)", 1440),
            ("2 Days (2880 min)", 2880),
            ("3 Days (4320 min)", 4320),
            ("4 Days (5760 min)", 5760),
            ("5 Days (7200 min)", 7200),
            ("6 Days (8640 min)", 8640),
            ("7 Days (10080 min)", 10080),
            ("8 Days (11520 min)", 11520),
            ("16 Days (23040 min)", 23040),
            ("Other", -1) // Custom option
        };
        }
        /// <summary>
        /// Counterpart of OnGapChanged for UnfollowAfterTimeDuration and its custom flag.
        /// </summary>
        void OnUnfollowGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int value))
            {
                showCustomUnfollowInput = (value == -1);
                if (!showCustomUnfollowInput)
                {
                    UnfollowAfterTimeDuration = value;
                }
            }
        }
        /// <summary>
        /// Pairs with the first-render JS call so that tooltips left open are hidden when the
        /// component goes away.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Hand-written render tree. The integer passed to each builder call is a sequence number
        /// tied to its position in code, and Blazor's diffing relies on it staying fixed. Numbers
        /// inside the foreach loops are reused on every iteration for that reason.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Five nested wrappers open here (section, container, row, column, settings block);
            // they are closed together at the end of the method.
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

            // Auto unfollow toggle
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "form-int-con mb-3");
            builder.AddMarkupContent(12, "<label class=\"w-350\">Auto Unfollow</label>\r\n                        ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "form-int");
            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "checkbox");
            builder.AddAttribute(17, "class", "form-check-input cust-check-input ");
            builder.AddAttribute(18, "height", "2.5em");
            builder.AddAttribute(19, "width", "2.5em");
            // Checkbox two-way binding: FormatValue renders the current bool, and the binder
            // writes the new checked state back into IsAutoUnfollow on change.
            builder.AddAttribute(20, "checked", BindConverter.FormatValue(IsAutoUnfollow, null));
            builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => IsAutoUnfollow = value, IsAutoUnfollow, null));
            // Marks "checked" as the attribute that the binder's event updates, so the renderer
            // keeps it in step with what the user toggled.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n                            ");
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "btn btn-trasparent p-0");
            builder.OpenElement(25, "img");
            builder.AddAttribute(26, "src", "images/help.png");
            builder.AddAttribute(27, "width", "35");
            builder.AddAttribute(28, "alt", "image");
            // These data-bs attributes follow Bootstrap's tooltip convention, carrying placement
            // and localized text on the help icon.
            builder.AddAttribute(29, "data-bs-toggle", "tooltip");
            builder.AddAttribute(30, "data-bs-placement", "right");
            builder.AddAttribute(31, "data-bs-title", Lang.Term("unfBoard.unfBoardTitle1"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n                    \r\n                    ");

            // Minimum gap
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "form-int-con mb-3");
            builder.OpenElement(35, "label");
            builder.AddAttribute(36, "class", "w-350");
            builder.AddContent(37, Lang.Term("unfBoard.startingTimeOfBoard"));
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n                        ");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "form-int");
            builder.OpenElement(41, "select");
            builder.AddAttribute(42, "class", "form-control cust-form");
            // Uses a plain change handler, not a binder, because choosing "Other" must flip the
            // custom flag without overwriting MinimumGap with -1.
            builder.AddAttribute(43, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGapChanged));
            foreach (var option in GetMinGapOptions())
            {
                builder.OpenElement(44, "option");
                builder.AddAttribute(45, "value", option.Value);
                // Exactly one option gets "selected": "Other" while in custom mode, otherwise the
                // preset equal to MinimumGap. A null value makes Blazor leave the attribute out.
                builder.AddAttribute(46, "selected", option.Value == (showCustomInput ? -1 : MinimumGap) ? "selected" : null);
                builder.AddContent(47, option.DisplayText);
                builder.CloseElement();
            }
            builder.CloseElement();
            // The number box exists only in custom mode. Hiding it leaves MinimumGap at whatever
            // was last typed or picked.
            if (showCustomInput)
            {
                builder.OpenElement(48, "input");
                builder.AddAttribute(49, "type", "number");
                builder.AddAttribute(50, "class", "form-control cust-form");
                builder.AddAttribute(51, "placeholder", Lang.Term("unfBoard.enterCustomTime"));
                builder.AddAttribute(52, "value", BindConverter.FormatValue(MinimumGap, System.Globalization.CultureInfo.InvariantCulture));
                // Invariant culture keeps number formatting and parsing the same whatever the
                // device locale is.
                builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => MinimumGap = value, MinimumGap, System.Globalization.CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "class", "btn btn-trasparent p-0");
            builder.OpenElement(56, "img");
            builder.AddAttribute(57, "src", "images/help.png");
            builder.AddAttribute(58, "width", "35");
            builder.AddAttribute(59, "alt", "image");
            builder.AddAttribute(60, "data-bs-toggle", "tooltip");
            builder.AddAttribute(61, "data-bs-placement", "right");
            builder.AddAttribute(62, "data-bs-title", Lang.Term("unfBoard.unfBoardTitle2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n                    \r\n                    ");

            // Maximum gap
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "form-int-con mb-3");
            builder.OpenElement(66, "label");
            builder.AddAttribute(67, "class", "w-350");
            builder.AddContent(68, Lang.Term("unfBoard.endTime"));
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n                        ");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "form-int");
            builder.OpenElement(72, "select");
            builder.AddAttribute(73, "class", "form-control cust-form");
            builder.AddAttribute(74, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMaxGapChanged));
            foreach (var option in GetMaxGapOptions())
            {
                builder.OpenElement(75, "option");
                builder.AddAttribute(76, "value", option.Value);
                // Same selection rule as the minimum dropdown, based on MaximumGap and its custom
                // flag.
                builder.AddAttribute(77, "selected", option.Value == (showCustomMaxInput ? -1 : MaximumGap) ? "selected" : null);
                builder.AddContent(78, option.DisplayText);
                builder.CloseElement();
            }
            builder.CloseElement();
            // Custom entry for the maximum gap; only the save check relates this value to the
            // minimum.
            if (showCustomMaxInput)
            {
                builder.OpenElement(79, "input");
                builder.AddAttribute(80, "type", "number");
                builder.AddAttribute(81, "class", "form-control cust-form");
                builder.AddAttribute(82, "placeholder", Lang.Term("unfBoard.enterCustomTime"));
                builder.AddAttribute(83, "value", BindConverter.FormatValue(MaximumGap, System.Globalization.CultureInfo.InvariantCulture));
                builder.AddAttribute(84, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => MaximumGap = value, MaximumGap, System.Globalization.CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "class", "btn btn-trasparent p-0");
            builder.OpenElement(87, "img");
            builder.AddAttribute(88, "src", "images/help.png");
            builder.AddAttribute(89, "width", "35");
            builder.AddAttribute(90, "alt", "image");
            builder.AddAttribute(91, "data-bs-toggle", "tooltip");
            builder.AddAttribute(92, "data-bs-placement", "right");
            builder.AddAttribute(93, "data-bs-title", Lang.Term("unfBoard.unfBoardTitle2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(94, "\r\n                    \r\n                   \r\n                    ");

            // Unfollow after
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "form-int-con mb-3");
            builder.OpenElement(97, "label");
            builder.AddAttribute(98, "class", "w-350");
            builder.AddContent(99, Lang.Term("unfBoard.unfollowAfter"));
            builder.CloseElement();
            builder.AddMarkupContent(100, "\r\n                        ");
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "form-int");
            builder.OpenElement(103, "select");
            builder.AddAttribute(104, "class", "form-control cust-form");
            builder.AddAttribute(105, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnUnfollowGapChanged));
            foreach (var option in GetUnfollowGapOptions())
            {
                builder.OpenElement(106, "option");
                builder.AddAttribute(107, "value", option.Value);
                // Same selection rule, based on UnfollowAfterTimeDuration and its custom flag.
                builder.AddAttribute(108, "selected", option.Value == (showCustomUnfollowInput ? -1 : UnfollowAfterTimeDuration) ? "selected" : null);
                builder.AddContent(109, option.DisplayText);
                builder.CloseElement();
            }
            builder.CloseElement();
            // Custom entry for the unfollow duration, bound the same way as the gap inputs.
            if (showCustomUnfollowInput)
            {
                builder.OpenElement(110, "input");
                builder.AddAttribute(111, "type", "number");
                builder.AddAttribute(112, "class", "form-control cust-form");
                builder.AddAttribute(113, "placeholder", Lang.Term("unfBoard.enterCustomTime"));
                builder.AddAttribute(114, "value", BindConverter.FormatValue(UnfollowAfterTimeDuration, System.Globalization.CultureInfo.InvariantCulture));
                builder.AddAttribute(115, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => UnfollowAfterTimeDuration = value, UnfollowAfterTimeDuration, System.Globalization.CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            builder.OpenElement(116, "button");
            builder.AddAttribute(117, "class", "btn btn-trasparent p-0");
            builder.OpenElement(118, "img");
            builder.AddAttribute(119, "src", "images/help.png");
            builder.AddAttribute(120, "width", "35");
            builder.AddAttribute(121, "alt", "image");
            builder.AddAttribute(122, "data-bs-toggle", "tooltip");
            builder.AddAttribute(123, "data-bs-placement", "right");
            builder.AddAttribute(124, "data-bs-title", Lang.Term("unfBoard.unfBoardTitle3"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(125, "\r\n\r\n                    \r\n                    ");

            // Save button
            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "form-int-con mb-4 flex-lg-row flex-column");
            builder.AddMarkupContent(128, "<label class=\"w-350\">&nbsp;</label>\r\n                        ");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "form-int flex-wrap");
            builder.OpenElement(131, "button");
            builder.AddAttribute(132, "class", "btn btn-theme-3 btn-width-200");
            // The click goes to SaveSettings, which does all validation; nothing is checked while
            // values are being edited.
            builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            builder.AddMarkupContent(134, "<img src=\"images/save-icon.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(135, Lang.Term("button.saveSettings"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // These five closes match the wrappers opened at the top of the method, and their
            // order must mirror the opens.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
