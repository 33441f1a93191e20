/*
 * Loads, shows and saves the auto-unfollow settings for the currently selected board and account:
 * an on/off switch plus three minute values (start gap, end gap and unfollow-after). Before the
 * first render, the stored auto-post record is copied into the page properties, and for each value
 * the page decides whether it matches a preset option or needs the custom number box.
 * BuildRenderTree draws the switch and three dropdown rows through AddGapRow. Each dropdown's
 * change handler either stores the chosen preset or reveals the custom input. SaveSettings checks
 * the selection and the time range, then writes the record; tooltips are set up in JavaScript
 * after the first render and hidden when the page is disposed.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorsaVel.Api;
using TorsaVel.Classes;
using static TorsaVel.Classes.Globals;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.DBGlobals;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace TorsaVel.Views.Pages.UnfollowUser
{
    /// <summary>
    /// Page state lives in the public time and switch properties and in three private flags; the
    /// flags alone decide whether a number input is drawn under each dropdown.
    /// </summary>
    public class UnfUserSettings : ComponentBase, IAsyncDisposable
    {

        #region Injects
        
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

        #endregion

        #region Properties

        /// <summary>
        /// Values are in minutes; 1440 and 2880 match the "1 Day" and "2 Days" presets, so when no
        /// record is stored every dropdown opens on a preset rather than on "Other".
        /// </summary>
        public int StartingTime { get; set; } = 1440;
        public int EndingTime { get; set; } = 2880;
        public int CertainTime { get; set; } = 1440;
        #endregion


        /// <summary>
        /// Loading runs synchronously here, so the properties and custom-input flags are set before
        /// BuildRenderTree first runs.
        /// </summary>
        protected override void OnInitialized()
        {
            LoadUserUnfollowSettings();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render sets up tooltips, once the help images carrying data-bs-toggle
            // exist in the DOM; later renders reuse that setup.
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }



        private void LoadUserUnfollowSettings()
        {
            // With no selection, the lookup runs with the Id of a fresh Board or Account instead
            // of dereferencing null.
            var currentBoard = AccService.CurrentBoard ?? new Board();
            var currentAccount = AccService.SelectedAccount ?? new Account();
            // This reads the record under TaskType.UnFollowUser, the same key SaveSettings writes
            // and AppTask reads, so the page reloads what it saved.
            var autoPost = Db.AutoPostMgr.GetAutoPost(currentBoard.Id, currentAccount.Id, TaskType.UnFollowUser);

            // Without a stored record the property defaults stay in place.
            if (autoPost != null)
            {
                IsAutoUnfollow = autoPost.IsAutomatically;
                StartingTime = autoPost.MinimumGap;
                EndingTime = autoPost.MaximumGap;
                CertainTime = autoPost.CertainTime;
            }

            // A value that is not among the preset values turns on the custom input; for example,
            // a stored StartingTime of 100 is not in the list, so the row shows "Other" with 100
            // in the number box.
            var minGapOptions = GetMinGapOptions().Select(g => g.Value);
            showCustomInput = !minGapOptions.Contains(StartingTime);

            var maxGapOptions = GetMaxGapOptions().Select(g => g.Value);
            showCustomMaxInput = !maxGapOptions.Contains(EndingTime);

            var unfollowGapOptions = GetUnfollowGapOptions().Select(g => g.Value);
            showCustomUnfollowInput = !unfollowGapOptions.Contains(CertainTime);
        }



       

        /// <summary>
        /// The checks run in this order: first a selected account and board, then start below end,
        /// then the feature allowance, and only then the write, so a rejected form never reaches
        /// the feature check or the database.
        /// </summary>
        private async Task SaveSettings()
        {
            
            var account =  AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("unfUser.alert-info"),
                    Lang.Term("unfUser.alert-pleaseSelectAccount"), "info");
                return;
            }

            // Equal values are rejected too; for example, start 120 and end 120 show the warning
            // and nothing is saved.
            if (StartingTime >= EndingTime)
            {
                await InvokeService.ShowAlert(Lang.Term("unfUser.alert-cannotSave"),
                    Lang.Term("unfUser.alert-minTimeLessThanMax"), "warning");
                return;
            }
            // When the feature is not allowed, the upgrade popup opens and the method returns
            // without saving.
            if (!await Globals.IsFeatureAllowed("unfollowBoard",1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Lang.Term("main.freeVersionLimitExe"));
                return;

            }

            // The fixed false and three empty strings fill parameters that this page has no
            // controls for.
            Db.AutoPostMgr.SaveForAutoPost(board.Id,account.Id,StartingTime,EndingTime,IsAutoUnfollow,false,"","","",CertainTime,TaskType.UnFollowUser);

            await InvokeService.ShowAlert(Lang.Term("unfUser.alert-saved"),
                Lang.Term("unfUser.alert-savedMessage"), "success");
        }

        /// <summary>
        /// Each entry pairs a label with its value in minutes; "Other" carries -1, which the
        /// handlers and AddGapRow treat as the custom-input choice. A new list is built on every
        /// call, including on every render.
        /// </summary>
        private List<(string Text, int Value)> GetMinGapOptions()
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
                ("Other", -1)
            };
        }

        /// <summary>
        /// An unparsable select value is ignored. Choosing -1 shows the custom input and leaves
        /// StartingTime as it was, so the box opens with the previous value; choosing "2 Hours"
        /// parses 120, sets StartingTime to 120 and hides the box.
        /// </summary>
        private void OnGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int selectedValue))
            {
                showCustomInput = selectedValue == -1;
                if (!showCustomInput)
                {
                    StartingTime = selectedValue;
                }
            }
        }


        /// <summary>
        /// Set on load from the stored value and afterwards only by OnGapChanged; read by
        /// BuildRenderTree.
        /// </summary>
        private bool showCustomInput;

        /// <summary>
        /// Holds the same entries as the minimum list, so equal or reversed pairs can be picked;
        /// the start-below-end rule is enforced only in SaveSettings.
        /// </summary>
        private List<(string Text, int Value)> GetMaxGapOptions()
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
                ("Other", -1)
            };
        }

        /// <summary>
        /// Follows OnGapChanged, but writes EndingTime and drives the end-time row's custom input.
        /// </summary>
        private void OnMaxGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int selectedValue))
            {
                showCustomMaxInput = selectedValue == -1;
                if (!showCustomMaxInput)
                {
                    EndingTime = selectedValue;
                }
            }
        }

        private bool showCustomMaxInput;


        /// <summary>
        /// Loaded from the record's IsAutomatically and bound two-way to the checkbox in
        /// BuildRenderTree.
        /// </summary>
        public bool IsAutoUnfollow { get; set; }
        /// <summary>
        /// The presets start at one day, so shorter unfollow delays can only be entered through
        /// "Other".
        /// </summary>
        private List<(string Text, int Value)> GetUnfollowGapOptions()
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
                ("Other", -1)  // Custom input option
            };
        }

        /// <summary>
        /// Follows OnGapChanged, but writes CertainTime and drives the unfollow-after row's custom
        /// input.
        /// </summary>
        private void OnUnfollowGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out int selectedValue))
            {
                showCustomUnfollowInput = selectedValue == -1;
                if (!showCustomUnfollowInput)
                {
                    CertainTime = selectedValue;
                }
            }
        }

        private bool showCustomUnfollowInput;





        public async ValueTask DisposeAsync()
        {
            // Ensure to hide all tooltips and clean up
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// The markup is built by hand, so sequence numbers are fixed constants. Each gap row
        /// starts at its own base value and opens a region, so numbering inside AddGapRow restarts
        /// without clashing with the numbers here.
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

            // Auto unfollow switch
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "form-int-con mb-3");
            builder.AddMarkupContent(12, "<label class=\"w-350\">Auto Unfollow</label>");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "form-int");
            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "checkbox");
            builder.AddAttribute(17, "class", "form-check-input cust-check-input ");
            builder.AddAttribute(18, "height", "2.5em");
            builder.AddAttribute(19, "width", "2.5em");
            // The bool is formatted for the checked attribute, and CreateBinder writes the
            // browser's new state back into IsAutoUnfollow.
            builder.AddAttribute(20, "checked", BindConverter.FormatValue(IsAutoUnfollow, null));
            builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, value => IsAutoUnfollow = value, IsAutoUnfollow, null));
            // This marks checked as changed by the browser itself, so render diffing keeps the box
            // in step with IsAutoUnfollow.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            AddHelpButton(builder, 22, "unfUser.unfUserTitle1");
            builder.CloseElement();
            builder.CloseElement();

            // Gap selections
            AddGapRow(builder, 30, "unfUser.startTime", GetMinGapOptions(), showCustomInput, StartingTime,
                OnGapChanged, value => StartingTime = value, "unfUser.unfUserTitle2");
            // Both time rows share the same help text; the base sequences 30, 40 and 50 leave room
            // for the region each row opens.
            AddGapRow(builder, 40, "unfUser.endTime", GetMaxGapOptions(), showCustomMaxInput, EndingTime,
                OnMaxGapChanged, value => EndingTime = value, "unfUser.unfUserTitle2");
            AddGapRow(builder, 50, "unfUser.unfollowAfter", GetUnfollowGapOptions(), showCustomUnfollowInput, CertainTime,
                OnUnfollowGapChanged, value => CertainTime = value, "unfUser.unfUserTitle3");

            // An empty row used only as vertical spacing before the save button.
            builder.AddMarkupContent(60, "<div class=\"form-int-con mb-4\"><label class=\"w-350\"></label><div class=\"form-int\"></div></div>");

            // Save button
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "form-int-con mb-4 flex-lg-row flex-column");
            builder.AddMarkupContent(63, "<label class=\"w-350\">&nbsp;</label>");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "form-int flex-wrap");
            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "class", "btn btn-theme-3 btn-width-200");
            // The async SaveSettings is wrapped as an event callback, so the component re-renders
            // after the save task completes.
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            builder.AddMarkupContent(69, "<img src=\"images/save-icon.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(70, Lang.Term("button.saveSettings"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one labelled dropdown row. When showCustom is set, a number input bound through
        /// setValue follows the dropdown, and a help button is added at the end.
        /// </summary>
        private void AddGapRow(RenderTreeBuilder builder, int sequence, string labelKey,
            List<(string Text, int Value)> options, bool showCustom, int currentValue,
            Action<ChangeEventArgs> onChanged, Action<int> setValue, string helpKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-int-con mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "w-350");
            builder.AddContent(4, Lang.Term(labelKey));
            builder.AddMarkupContent(5, " <br>");
            builder.AddContent(6, Lang.Term("unfUser.inMinutes"));
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-int");
            builder.OpenElement(9, "select");
            builder.AddAttribute(10, "class", "form-control cust-form");
            builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChanged));
            // The custom state forces "Other" (-1) to be selected; for example, showCustom with
            // currentValue 100 selects "Other", while a preset 120 without it selects "2 Hours".
            var selectedValue = showCustom ? -1 : currentValue;
            foreach (var option in options)
            {
                // Every option reuses sequence numbers 12 to 15, because inside a loop Blazor
                // matches repeated output by position.
                builder.OpenElement(12, "option");
                builder.AddAttribute(13, "value", option.Value);
                // A null value leaves the selected attribute out entirely, so only the matching
                // option carries it.
                builder.AddAttribute(14, "selected", option.Value == selectedValue ? "selected" : null);
                builder.AddContent(15, option.Text);
                builder.CloseElement();
            }
            builder.CloseElement();
            if (showCustom)
            {
                builder.OpenElement(16, "input");
                builder.AddAttribute(17, "type", "number");
                builder.AddAttribute(18, "class", "form-control cust-form");
                builder.AddAttribute(19, "placeholder", Lang.Term("unfUser.enterCustomTime"));
                // Invariant culture is used for both formatting and parsing, so the number
                // round-trips the same way whatever the user's locale.
                builder.AddAttribute(20, "value", BindConverter.FormatValue(currentValue, CultureInfo.InvariantCulture));
                builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, setValue, currentValue, CultureInfo.InvariantCulture));
                // As with the checkbox, this tells the renderer the browser edits value, keeping
                // the typed number and the bound property in sync.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            AddHelpButton(builder, 22, helpKey);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Static because it uses only its arguments; the data-bs-* attributes are what the tooltip
        /// setup run after the first render picks up, with the localized text as the tooltip title.
        /// </summary>
        private static void AddHelpButton(RenderTreeBuilder builder, int sequence, string titleKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-trasparent p-0");
            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "src", "images/help.png");
            builder.AddAttribute(4, "width", "35");
            builder.AddAttribute(5, "alt", "image");
            builder.AddAttribute(6, "data-bs-toggle", "tooltip");
            builder.AddAttribute(7, "data-bs-placement", "right");
            builder.AddAttribute(8, "data-bs-title", Lang.Term(titleKey));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

    }
}
