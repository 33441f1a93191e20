/*
 * Renders and runs the repin settings page as a hand-built render tree. On initialization it reads
 * the stored AutoPost row, keywords and board URLs for the current board and selected account into
 * page properties. The controls built in BuildRenderTree edit those properties, and the button
 * handlers write them back through Db. Keyword and board-URL edits are stored as soon as they are
 * made. The gaps, queue toggle and description reach the store only when SaveSettings runs, while
 * ToggleAutoRepin updates an existing AutoPost row at once. Tooltips are started by JavaScript
 * after the first render and hidden on disposal.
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
using System.Globalization;
using System.Net.Http;
using static TorsaVel.Classes.Globals;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.DBGlobals;

namespace TorsaVel.Views.Pages.Repin
{
    /// <summary>
    /// Settings page for the repin task. Everything it reads or writes is keyed by the current
    /// board Id and the selected account Id; the AutoPost row and the pins it finds are of type
    /// Repin, the keywords and board URLs of type Pin, as RepinSubMenu reads them.
    /// </summary>
    public class RepinSettings : ComponentBase, IAsyncDisposable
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
        /// <summary>
        /// Db gives access to the managers for AutoPost rows, boards, keywords and board URLs.
        /// Every load, save and delete on this page goes through it.
        /// </summary>
        [Inject] private VelvotiaModels.DBManager Db { get; set; }

        /// <summary>
        /// Gaps are in minutes and match the option values of GetMinGapOptions and
        /// GetMaxGapOptions. LoadSettings always overwrites these initial values, falling back to
        /// 45 and 60 when no AutoPost row exists.
        /// </summary>
        public int MinimumGap { get; set; } = 30;
        public int MaximumGap { get; set; } = 60;
        /// <summary>
        /// True while the minimum-gap dropdown is on Other. That happens when the user picks Other
        /// or when the loaded gap is not a preset value. While true, the number input bound to
        /// MinimumGap is rendered below the dropdown.
        /// </summary>
        private bool showCustomInput = false;
        /// <summary>
        /// Same role as showCustomInput, but for the maximum-gap dropdown and MaximumGap.
        /// </summary>
        private bool showCustomMaxInput = false;
        /// <summary>
        /// Mirrors the AutoPost row's IsAutomatically flag. The auto-repin checkbox sets it before
        /// calling ToggleAutoRepin, and SaveSettings writes it onto both the board and the AutoPost
        /// row.
        /// </summary>
        public bool IsAutoPin { get; set; }
        public bool IsAutoQueue { get; set; } = false;
        /// <summary>
        /// Text of the keyword input, updated on the input's change event. AddKeyword appends it to
        /// Keywords and then empties it.
        /// </summary>
        public string Keyword { get; set; } = string.Empty;
        /// <summary>
        /// Keywords stored for this board and account, rendered as removable items. The add, remove
        /// and clear handlers change this list and the store together.
        /// </summary>
        public List<string> Keywords { get; set; } = new();
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Text of the board URL input. AddBoardUrl validates it against BoardUrls before appending
        /// it.
        /// </summary>
        public string BoardURL { get; set; } = string.Empty;
        public List<string> BoardUrls { get; set; } = new();

        /// <summary>
        /// Runs before the first render, so the controls are built from stored values rather than
        /// from the property initializers.
        /// </summary>
        protected override void OnInitialized()
        {
            LoadSettings();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Tooltip setup runs once, after the first render has put the elements carrying
            // data-bs-toggle into the DOM. Later renders do not call it again.
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }


        /// <summary>
        /// Fills every page property from the store for the current board and account. In this
        /// class it is called only from OnInitialized.
        /// </summary>
        private void LoadSettings()
        {
            // With no account or board selected, new objects stand in, so their zero ids load the
            // defaults below.
            var currentBoard = AccService.CurrentBoard ?? new();
            var account = AccService.SelectedAccount ?? new();
            // Returns null when no row exists for this board, account and Repin type. Every read
            // below then takes its fallback value.
            var autoPost = Db.AutoPostMgr.GetAutoPost(currentBoard.Id, account.Id, TaskType.Repin);
            IsAutoPin = autoPost?.IsAutomatically == true;
            IsAutoQueue = autoPost?.IsAutoQueue == true;

            MinimumGap = autoPost?.MinimumGap ?? 45;
            var minGapValues = GetMinGapOptions().Select(g => g.Value);
            // Example: a stored gap of 75 is not among the presets, so showCustomInput becomes
            // true. The dropdown then selects Other and the number input shows 75. A stored 45
            // matches a preset and selects that option instead.
            showCustomInput = !minGapValues.Contains(MinimumGap);

            MaximumGap = autoPost?.MaximumGap ?? 60;
            var maxGapValues = GetMaxGapOptions().Select(g => g.Value);
            // The maximum list starts at 60. So a stored maximum of 45 counts as custom here,
            // although 45 is a preset for the minimum.
            showCustomMaxInput = !maxGapValues.Contains(MaximumGap);

            Description = autoPost?.Description ?? string.Empty;

            // The lists are loaded only for a positive board id and account id; otherwise they
            // keep their empty initial values. When loaded, both lists are replaced by the objects
            // the managers return.
            if (currentBoard.Id > 0 && account.Id > 0)
            {
                Keywords = Db.KeywordMgr.GetKeywords(currentBoard.Id, account.Id, TaskType.Pin);
                BoardUrls = Db.RepinUrlMgr.GetBoardUrls(currentBoard.Id, account.Id, TaskType.Pin);
            }
        }

        /// <summary>
        /// Validates the selection and the gap order, then saves in two steps. It writes the two
        /// toggles onto the board record, then writes all page settings into the Repin AutoPost
        /// row. The saved alert appears only after both writes.
        /// </summary>
        private async Task SaveSettings()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-info"), Lang.Term("pin.alert-pleaseSelectAccountOrBoard"), "info");
                return;
            }
            // Equal gaps are refused too: 60 and 60 fails, 45 and 60 passes. Nothing is written
            // when either check returns early.
            if (MinimumGap >= MaximumGap)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-cannotSave"), Lang.Term("pin.alert-minTimeLessThanMax"), "warning");
                return;
            }

            // The board's automatic and queue flags are set from the page before SaveBoard. This
            // makes the board record carry the same two values as the AutoPost row written next.
            var updatedBoard = board;
            updatedBoard.IsAutomaticallyPin = IsAutoPin;
            updatedBoard.IsAutoQueue = IsAutoQueue;
            Db.BoardMgr.SaveBoard(updatedBoard);

            // Stores the gaps, both toggles and Description under TaskType.Repin. The empty
            // strings and the 100 are passed as they stand.
            Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, MinimumGap, MaximumGap, IsAutoPin, IsAutoQueue, "", Description, "", 100, TaskType.Repin);

            await InvokeService.ShowAlert(Lang.Term("pin.alert-saved"), Lang.Term("pin.alert-savedMessage"), "success");
        }

        /// <summary>
        /// Fetches repin candidates for the selected account and board. Three guards come first: an
        /// account and board must be selected, and at least one keyword or board URL must exist. A
        /// feature allowance check must also pass.
        /// </summary>
        private async Task SearchRepins()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-info"), Lang.Term("pin.alert-pleaseSelectAccountOrBoard"), "info");
                return;
            }

            // Either list alone is enough. One keyword with no URLs passes, as does one URL with
            // no keywords.
            if (Keywords.Count <= 0 && BoardUrls.Count <= 0)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-cannotSave"), Lang.Term("pin.alert-addKeywordOrBoardUrl"), "warning");
                return;
            }

            // When the allowance check fails, the upgrade popup opens instead of an alert, and no
            // fetch starts.
            if (!await Globals.IsFeatureAllowed("SaveRein", 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            try
            {
                // The wait overlay owns the CancellationTokenSource whose token both fetches
                // share. Cancelling from the overlay stops whichever call is running and lands in
                // the catch below.
                LoadService.ShowWait(Lang.Term("pin.alert-fetchingRepins"), Lang.Term("main.alert-fatchingdata"), true);
                await Pinterest.GetPinFromWeb(account, board, IsAutoQueue, TaskType.Repin, Db, LoadService.CancellationTokenSource.Token);
                // Starts only after the web fetch has finished. Both fetches receive IsAutoQueue
                // as it currently shows on the page, whether or not it has been saved.
                await Pinterest.GetPinsFromBoardUrls(account, board, IsAutoQueue, BoardUrls, TaskType.Repin, Db, LoadService.CancellationTokenSource.Token);
                await InvokeService.ShowAlert(Lang.Term("pin.alert-searchCoplete"), Lang.Term("pin.alert-pinsLoaded"), "success");
            }
            catch (OperationCanceledException)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-cancelled"), Lang.Term("pin.alert-cancelledMessage"), "info");
            }
            finally
            {
                // Hides the overlay on success, on cancellation and on any other exception.
                // Exceptions other than cancellation still propagate after this block runs.
                LoadService.HideWait();
            }
        }

        /// <summary>
        /// Stores the auto-repin flag at once, without waiting for Save. It writes only into an
        /// existing Repin AutoPost row, and only when both the board and the account have positive
        /// ids.
        /// </summary>
        private async Task ToggleAutoRepin(bool isAutoPin)
        {
            var currentBoard = AccService.CurrentBoard;
            var account = AccService.SelectedAccount;

            if (currentBoard?.Id > 0 && account?.Id > 0)
            {
                var autoPost = Db.AutoPostMgr.GetAutoPost(currentBoard.Id, account.Id, TaskType.Repin);
                if (autoPost != null)
                {
                    autoPost.IsAutomatically = isAutoPin;
                    Db.AutoPostMgr.UpdateAutoPost(autoPost);
                }
                else
                {
                    // With no stored row, nothing is updated and no alert is shown. The checkbox
                    // handler has already set IsAutoPin, so the new value stays on the page until
                    // SaveSettings writes it.
                    return;
                }

                IsAutoPin = isAutoPin;
                // Re-renders so the checkbox reflects the stored state before the alert is
                // awaited.
                StateHasChanged();

                if (isAutoPin)
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-autoPinActivated"), Lang.Term("pin.alert-autoPinActivatedMessage"), "success");
                else
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-autoPinDeactivated"), Lang.Term("pin.alert-autoPinDeactivatedMessage"), "info");
            }
        }

        /// <summary>
        /// Appends the typed keyword and saves the whole list for this board and account under
        /// TaskType.Pin, not just the new entry.
        /// </summary>
        private async Task AddKeyword()
        {
            var currentBoard = AccService.CurrentBoard;
            var account = AccService.SelectedAccount;

            // Only null or empty text is refused. Whitespace-only text and repeats of an existing
            // keyword are added as typed.
            if (string.IsNullOrEmpty(Keyword))
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-canNotEmpty"),Lang.Term("pin.alert-emptyKeywordMessage"), "info");
                return;
            }

            Keywords.Add(Keyword);
            Db.KeywordMgr.SaveKeywords(Keywords, currentBoard.Id, account.Id, TaskType.Pin);
            // Emptying the bound property clears the input on the next render.
            Keyword = string.Empty;
        }

        private async Task AddBoardUrl()
        {
            if (string.IsNullOrEmpty(BoardURL))
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-canNotEmpty"), Lang.Term("pin.alert-emptyPinterestUrlMessage"), "info");
                return;
            }

            var currentBoard = AccService.CurrentBoard;
            var account = AccService.SelectedAccount;
            // ValidatePinterestUrl is given the current list, so it can check the new URL against
            // entries already added. A non-null result is a message to show, and null means the
            // URL is accepted. The 5 and false are passed as they stand.
            var result = Globals.ValidatePinterestUrl(BoardURL, BoardUrls, 5, false);
            if (result != null)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-info"), result, "info");
                return;
            }

            BoardUrls.Add(BoardURL);
            // As with keywords, the full list is saved each time, with 100 and TaskType.Pin passed
            // as they stand.
            Db.RepinUrlMgr.SaveBoardUrl(BoardUrls, currentBoard.Id, account.Id, 100, TaskType.Pin);
            BoardURL = string.Empty;
        }

        /// <summary>
        /// Removes the keyword from the page list first and then from the store. A keyword that is
        /// not in the list does nothing.
        /// </summary>
        private async void RemoveKeyword(string keyword)
        {
            var removed = Keywords.Remove(keyword);
            if (removed)
            {
                var account = AccService.SelectedAccount;
                var board = AccService.CurrentBoard;

                if (account == null || board == null)
                {
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-info"), Lang.Term("pin.alert-failedToRemoveKeyword"), "error");
                    // Puts the keyword back when no account or board is selected. It returns at
                    // the end of the list rather than at its old position.
                    Keywords.Add(keyword);
                    return;
                }

                // Deletes only this keyword for the board, account and TaskType.Pin. The page list
                // was already updated above, whatever the store returns.
                var deleted = Db.KeywordMgr.DeleteSingleKeyword(board.Id, account.Id, TaskType.Pin, keyword);
            }
        }

        /// <summary>
        /// Follows the same steps as RemoveKeyword, but for board URLs. The entry leaves BoardUrls
        /// first and is re-added at the end if no account or board is selected; otherwise that
        /// single URL is deleted from the store.
        /// </summary>
        private async void RemoveBoardUrl(string urlToDelete)
        {
            var removed = BoardUrls.Remove(urlToDelete);
            if (removed)
            {
                var account = AccService.SelectedAccount;
                var board = AccService.CurrentBoard;

                if (account == null || board == null)
                {
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-info"), Lang.Term("pin.alert-failedToRemoveBoard"), "error");
                    BoardUrls.Add(urlToDelete);
                    return;
                }

                var deleted = Db.RepinUrlMgr.DeleteSingleBoardUrl(urlToDelete, board.Id, account.Id, TaskType.Pin);
            }
        }

        /// <summary>
        /// Deletes every stored keyword for this board and account. The page list is cleared and
        /// the alert shown only when the store reports more than zero deleted rows. So with nothing
        /// stored, nothing on the page changes.
        /// </summary>
        private async void ClearKeywordsForCurrentBoard()
        {
            var account = AccService.SelectedAccount;
            var currentBoard = AccService.CurrentBoard;

            if (account == null || currentBoard == null)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-error"),Lang.Term("pin.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }

            var deleted = Db.KeywordMgr.ClearAllKeywords(currentBoard.Id, account.Id, TaskType.Pin);
            if (deleted > 0)
            {
                Keywords.Clear();
                await InvokeService.ShowAlert(Lang.Term("pin.alert-success"), Lang.Term("pin.alert-clearedKeywords"), "success");
            }
        }

        /// <summary>
        /// Same pattern for board URLs: BoardUrls is emptied only if ClearAllBoardUrls returns a
        /// count above zero.
        /// </summary>
        private async void ClearBoardUrlsForCurrentBoard()
        {
            var account = AccService.SelectedAccount;
            var currentBoard = AccService.CurrentBoard;

            if (account == null || currentBoard == null)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }

            var deleted = Db.RepinUrlMgr.ClearAllBoardUrls(currentBoard.Id, account.Id, TaskType.Pin);
            if (deleted > 0)
            {
                BoardUrls.Clear();
                await InvokeService.ShowAlert(Lang.Term("pin.alert-success"), Lang.Term("pin.alert-clearedBoardUrl"), "success");
            }
        }

        // Options for gap dropdowns
        private List<(string Text, int Value)> GetMinGapOptions()
        {
            // Each entry pairs a label with its value in minutes, and the Other entry uses -1.
            // OnGapChanged and the render's selection test both treat -1 as the request for the
            // custom number input. LoadSettings uses the same values to decide whether a stored
            // gap is custom.
            return new()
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
        /// Choosing -1 shows the custom input and leaves MinimumGap unchanged, so the input starts
        /// from the last gap. Any other option hides the input and takes its value. Example:
        /// picking 120 sets MinimumGap to 120, and picking Other afterwards shows 120 in the number
        /// input. Values that do not parse are ignored.
        /// </summary>
        private void OnGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out var value))
            {
                showCustomInput = value == -1;
                if (!showCustomInput) MinimumGap = value;
            }
        }

        private List<(string Text, int Value)> GetMaxGapOptions()
        {
            // Starts at 60 rather than 45; from 60 onward the entries match the minimum list,
            // including Other as -1.
            return new()
            {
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
        /// Applies the OnGapChanged logic to MaximumGap and showCustomMaxInput.
        /// </summary>
        private void OnMaxGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out var value))
            {
                showCustomMaxInput = value == -1;
                if (!showCustomMaxInput)
                    MaximumGap = value;
            }
        }


        // Cleanup when component is disposed
        public async ValueTask DisposeAsync()
        {
            // Hides any open tooltip through the same JavaScript function that HideTooltips calls.
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        private async Task HideTooltips()
        {
            // Called from the remove buttons just before an item is removed from its list.
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Emits a help button holding an image whose Bootstrap tooltip text is title. It uses
        /// sequence numbers sequence through sequence+8. Each caller therefore leaves those nine
        /// numbers free: the call at 26 uses 26 to 34, and the next element starts at 36.
        /// </summary>
        private static void AddHelpButton(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "class", "btn btn-trasparent p-0");
            builder.OpenElement(sequence + 2, "img");
            builder.AddAttribute(sequence + 3, "src", "images/help.png");
            builder.AddAttribute(sequence + 4, "width", "35");
            builder.AddAttribute(sequence + 5, "alt", "image");
            builder.AddAttribute(sequence + 6, "data-bs-toggle", "tooltip");
            builder.AddAttribute(sequence + 7, "data-bs-placement", "right");
            builder.AddAttribute(sequence + 8, "data-bs-title", title);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the whole page by hand with fixed sequence numbers. The renderer's diff matches
        /// frames by these numbers, so each must stay constant for its position and must not be
        /// reused by a sibling element. Sections run in this order: the two toggles, the two gap
        /// selectors, the description, save, keyword input and list, board URL input and list, and
        /// search.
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

            // Auto repin toggle
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "form-int-con mb-3");
            builder.OpenElement(12, "label");
            builder.AddAttribute(13, "class", "w-350");
            builder.AddContent(14, Lang.Term("pin.autoRepinToBoard"));
            builder.CloseElement();
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "form-int");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "type", "checkbox");
            builder.AddAttribute(20, "class", "form-check-input cust-check-input");
            builder.AddAttribute(21, "height", "2.5em");
            builder.AddAttribute(22, "width", "2.5em");
            builder.AddAttribute(23, "checked", IsAutoPin);
            // The new state is read from the event and stored through ToggleAutoRepin at once. The
            // auto-queue checkbox below, by contrast, only changes its property.
            builder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async (ChangeEventArgs e) =>
            {
                IsAutoPin = (bool)e.Value;
                await ToggleAutoRepin(IsAutoPin);
            }));
            builder.CloseElement();
            AddHelpButton(builder, 26, Lang.Term("pin.repinTitle1"));
            builder.CloseElement();
            builder.CloseElement();

            // Auto queue toggle
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "form-int-con mb-3");
            builder.OpenElement(38, "label");
            builder.AddAttribute(39, "class", "w-350");
            builder.AddContent(40, Lang.Term("pin.queueRepinOnAuto"));
            builder.CloseElement();
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "form-int");
            builder.OpenElement(44, "input");
            builder.AddAttribute(45, "type", "checkbox");
            builder.AddAttribute(46, "class", "form-check-input cust-check-input");
            builder.AddAttribute(47, "height", "2.5em");
            builder.AddAttribute(48, "width", "2.5em");
            builder.AddAttribute(49, "checked", BindConverter.FormatValue(IsAutoQueue));
            builder.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => IsAutoQueue = value, IsAutoQueue));
            // Declares that this onchange updates checked, so the renderer's diff treats the
            // browser's state as current. The value lives only in IsAutoQueue until SaveSettings
            // or SearchRepins uses it.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            AddHelpButton(builder, 52, Lang.Term("pin.repinTitle2"));
            builder.CloseElement();
            builder.CloseElement();

            // Minimum gap
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "form-int-con mb-3");
            builder.OpenElement(64, "label");
            builder.AddAttribute(65, "class", "w-350");
            builder.AddContent(66, Lang.Term("pin.minGapBetweenRepins"));
            builder.AddMarkupContent(67, "<br>");
            builder.AddContent(68, Lang.Term("pin.inMinutes"));
            builder.CloseElement();
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "form-int");
            builder.OpenElement(72, "select");
            builder.AddAttribute(73, "class", "form-control cust-form");
            builder.AddAttribute(74, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGapChanged));
            foreach (var option in GetMinGapOptions())
            {
                // The same sequence numbers repeat for every option; the renderer tells the
                // options apart by their order.
                builder.OpenElement(75, "option");
                builder.AddAttribute(76, "value", option.Value);
                // While the custom input is shown the Other option (-1) is selected; otherwise the
                // option equal to MinimumGap is. Null omits the attribute for every other option.
                builder.AddAttribute(77, "selected", option.Value == (showCustomInput ? -1 : MinimumGap) ? "selected" : null);
                builder.AddContent(78, option.Text);
                builder.CloseElement();
            }
            builder.CloseElement();
            if (showCustomInput)
            {
                builder.OpenElement(79, "input");
                builder.AddAttribute(80, "type", "number");
                builder.AddAttribute(81, "class", "form-control cust-form");
                builder.AddAttribute(82, "placeholder", Lang.Term("pin.enterCustomTime"));
                builder.AddAttribute(83, "value", BindConverter.FormatValue(MinimumGap, CultureInfo.InvariantCulture));
                // Parsing and formatting use the invariant culture, so the number reads the same
                // under any device locale. The order against MaximumGap is checked only when
                // saving.
                builder.AddAttribute(84, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => MinimumGap = value, MinimumGap, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            AddHelpButton(builder, 85, Lang.Term("pin.pinTitle3"));
            builder.CloseElement();
            builder.CloseElement();

            // Maximum gap
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "form-int-con mb-3");
            builder.OpenElement(97, "label");
            builder.AddAttribute(98, "class", "w-350");
            builder.AddContent(99, Lang.Term("pin.maxGapBetweenRepins"));
            builder.AddMarkupContent(100, " <br>");
            builder.AddContent(101, Lang.Term("pin.inMinutes"));
            builder.CloseElement();
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "form-int");
            builder.OpenElement(105, "select");
            builder.AddAttribute(106, "class", "form-control cust-form");
            builder.AddAttribute(107, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMaxGapChanged));
            foreach (var option in GetMaxGapOptions())
            {
                builder.OpenElement(108, "option");
                builder.AddAttribute(109, "value", option.Value);
                // Same selection rule as the minimum dropdown, using showCustomMaxInput and
                // MaximumGap.
                builder.AddAttribute(110, "selected", option.Value == (showCustomMaxInput ? -1 : MaximumGap) ? "selected" : null);
                builder.AddContent(111, option.Text);
                builder.CloseElement();
            }
            builder.CloseElement();
            if (showCustomMaxInput)
            {
                builder.OpenElement(112, "input");
                builder.AddAttribute(113, "type", "number");
                builder.AddAttribute(114, "class", "form-control cust-form");
                builder.AddAttribute(115, "placeholder", Lang.Term("pin.enterCustomTime"));
                builder.AddAttribute(116, "value", BindConverter.FormatValue(MaximumGap, CultureInfo.InvariantCulture));
                builder.AddAttribute(117, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => MaximumGap = value, MaximumGap, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            AddHelpButton(builder, 118, Lang.Term("pin.pinTitle3"));
            builder.CloseElement();
            builder.CloseElement();

            // Description addition
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "form-int-con mb-3");
            builder.AddMarkupContent(130, "<label class=\"w-350\">Add Content Below Description </label>");
            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "form-int");
            builder.OpenElement(133, "textarea");
            builder.AddAttribute(134, "class", "form-control cust-textarea");
            builder.AddAttribute(135, "rows", "5");
            builder.AddAttribute(136, "placeholder", Lang.Term("pin.enterDescription"));
            builder.AddAttribute(137, "value", BindConverter.FormatValue(Description));
            builder.AddAttribute(138, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Description = value, Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(140, "<button class=\"btn btn-trasparent p-0\"><img src=\"images/help.png\" width=\"35\" alt=\"image\"></button>");
            builder.CloseElement();
            builder.CloseElement();

            // Save button
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "form-int-con mb-4 flex-lg-row flex-column");
            builder.AddMarkupContent(144, "<label class=\"w-350\">&nbsp;</label>");
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "form-int flex-wrap");
            builder.OpenElement(147, "button");
            builder.AddAttribute(148, "class", "btn btn-theme-3 btn-width-200");
            // SaveSettings runs as an async event callback, and the component re-renders after it
            // completes.
            builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            builder.AddMarkupContent(150, "<img src=\"images/save-icon.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(151, Lang.Term("pin.saveSetting"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(153, "h5");
            builder.AddAttribute(154, "class", "line-content");
            builder.OpenElement(155, "span");
            builder.AddContent(156, Lang.Term("pin.searchRepins"));
            builder.CloseElement();
            builder.CloseElement();

            // Keyword input
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "form-int-con mb-3");
            builder.OpenElement(160, "label");
            builder.AddAttribute(161, "class", "w-350");
            builder.AddContent(162, Lang.Term("pin.keywords"));
            builder.CloseElement();
            builder.OpenElement(164, "div");
            builder.AddAttribute(165, "class", "form-int");
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "int-wbtn");
            builder.OpenElement(168, "input");
            builder.AddAttribute(169, "type", "text");
            builder.AddAttribute(170, "class", "form-control cust-form");
            builder.AddAttribute(171, "placeholder", Lang.Term("pin.enterKeyword"));
            builder.AddAttribute(172, "value", BindConverter.FormatValue(Keyword));
            builder.AddAttribute(173, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Keyword = value, Keyword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(175, "button");
            builder.AddAttribute(176, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            // Keyword comes from the bound property, which updates on the input's change event.
            // That event fires when the input loses focus as the add button is clicked.
            builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddKeyword()));
            builder.AddMarkupContent(178, "<img src=\"images/addicon.png\" width=\"25\" alt=\"image\">");
            builder.CloseElement();
            builder.CloseElement();
            AddHelpButton(builder, 180, Lang.Term("pin.pinTitle4"));
            builder.CloseElement();
            builder.CloseElement();

            // Keyword list
            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "form-int-con mb-3");
            builder.AddMarkupContent(192, "<label class=\"w-350\"></label>");
            builder.OpenElement(193, "div");
            builder.AddAttribute(194, "class", "form-int");
            builder.OpenElement(195, "div");
            builder.AddAttribute(196, "class", "url-con-sec");
            if (Keywords != null && Keywords.Any())
            {
                foreach (var keyword in Keywords)
                {
                    builder.OpenElement(197, "div");
                    builder.AddAttribute(198, "class", "url-item-con");
                    builder.OpenElement(199, "div");
                    builder.AddAttribute(200, "class", "url-title");
                    builder.AddContent(201, keyword);
                    builder.CloseElement();
                    builder.OpenElement(203, "button");
                    builder.AddAttribute(204, "class", "btn btn-transparent btn-url-cross");
                    builder.AddAttribute(205, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Both calls are started without being awaited. The callback then
                        // completes and re-renders right after the synchronous part of
                        // RemoveKeyword, which has already taken the item out of Keywords.
                        HideTooltips();
                        RemoveKeyword(keyword);
                    }));
                    builder.OpenElement(206, "img");
                    builder.AddAttribute(207, "src", "images/remove.png");
                    builder.AddAttribute(208, "width", "24");
                    builder.AddAttribute(209, "alt", "image");
                    builder.AddAttribute(210, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(211, "data-bs-placement", "right");
                    builder.AddAttribute(212, "data-bs-title", Lang.Term("button.clickheretoRemove"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.OpenElement(214, "button");
            builder.AddAttribute(215, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            builder.AddAttribute(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // With a selection present, the store deletion and Keywords.Clear happen before
                // the method's first await. The re-render after this callback therefore already
                // shows the emptied list.
                ClearKeywordsForCurrentBoard();
            }));
            builder.AddMarkupContent(217, "<img src=\"images/clear-icon.png\" width=\"25\" class=\"me-0\" alt=\"image\">");
            builder.CloseElement();
            AddHelpButton(builder, 219, Lang.Term("pin.pinTitle4"));
            builder.CloseElement();
            builder.CloseElement();

            // Board URL input
            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "form-int-con mb-3");
            builder.OpenElement(231, "label");
            builder.AddAttribute(232, "class", "w-350");
            builder.AddContent(233, Lang.Term("pin.pintrestBoardUrl"));
            builder.CloseElement();
            builder.OpenElement(235, "div");
            builder.AddAttribute(236, "class", "form-int");
            builder.OpenElement(237, "div");
            builder.AddAttribute(238, "class", "int-wbtn");
            builder.OpenElement(239, "input");
            builder.AddAttribute(240, "type", "text");
            builder.AddAttribute(241, "class", "form-control cust-form");
            builder.AddAttribute(242, "placeholder", Lang.Term("pin.enterBoardUrl"));
            builder.AddAttribute(243, "value", BindConverter.FormatValue(BoardURL));
            builder.AddAttribute(244, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => BoardURL = value, BoardURL));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(246, "button");
            builder.AddAttribute(247, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            builder.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddBoardUrl));
            builder.AddMarkupContent(249, "<img src=\"images/addicon.png\" width=\"25\" class=\"me-0\" alt=\"image\">");
            builder.CloseElement();
            AddHelpButton(builder, 251, Lang.Term("pin.pinTitle6"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Board URL list
            builder.OpenElement(261, "div");
            builder.AddAttribute(262, "class", "form-int-con mb-4");
            builder.AddMarkupContent(263, "<label class=\"w-350\"></label>");
            builder.OpenElement(264, "div");
            builder.AddAttribute(265, "class", "form-int");
            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "url-con-sec");
            if (BoardUrls != null && BoardUrls.Any())
            {
                foreach (var url in BoardUrls)
                {
                    // Example: a 40-character URL shows its first 15 characters, three dots and
                    // its last 15, 33 characters in all. A URL of 30 characters or fewer is shown
                    // whole. The full URL stays in the title attribute.
                    var shortUrl = url.Length > 30 ? url.Substring(0, 15) + "..." + url.Substring(url.Length - 15) : url;
                    builder.OpenElement(268, "div");
                    builder.AddAttribute(269, "class", "url-item-con");
                    builder.OpenElement(270, "div");
                    builder.AddAttribute(271, "class", "url-title");
                    builder.AddAttribute(272, "title", url);
                    builder.AddContent(273, shortUrl);
                    builder.CloseElement();
                    builder.OpenElement(275, "button");
                    builder.AddAttribute(276, "class", "btn btn-transparent btn-url-cross");
                    builder.AddAttribute(277, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        HideTooltips();
                        // As with keywords, the URL leaves BoardUrls before this callback's
                        // re-render runs.
                        RemoveBoardUrl(url);
                    }));
                    builder.OpenElement(278, "img");
                    builder.AddAttribute(279, "src", "images/remove.png");
                    builder.AddAttribute(280, "width", "24");
                    builder.AddAttribute(281, "alt", "image");
                    builder.AddAttribute(282, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(283, "data-bs-placement", "right");
                    builder.AddAttribute(284, "data-bs-title", Lang.Term("button.clickheretoRemove"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.OpenElement(286, "button");
            builder.AddAttribute(287, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            builder.AddAttribute(288, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // As with keywords, a successful clear empties BoardUrls before the method's first
                // await, so the following re-render shows no items.
                ClearBoardUrlsForCurrentBoard();
            }));
            builder.AddMarkupContent(289, "<img src=\"images/clear-icon.png\" width=\"25\" class=\"me-0\" alt=\"image\">");
            builder.CloseElement();
            AddHelpButton(builder, 291, Lang.Term("pin.pinTitle6"));
            builder.CloseElement();
            builder.CloseElement();

            // Search button
            builder.OpenElement(301, "div");
            builder.AddAttribute(302, "class", "form-int-con mb-4 flex-lg-row flex-column");
            builder.AddMarkupContent(303, "<label class=\"w-350\">&nbsp;</label>");
            builder.OpenElement(304, "div");
            builder.AddAttribute(305, "class", "form-int flex-wrap");
            builder.OpenElement(306, "button");
            builder.AddAttribute(307, "class", "btn btn-theme-3 btn-width-200");
            // SearchRepins shows its own wait overlay and alerts. The page re-renders once the
            // search completes, is cancelled or returns at a guard.
            builder.AddAttribute(308, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchRepins));
            builder.AddMarkupContent(309, "<img src=\"images/search.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(310, Lang.Term("pin.searchRepins"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
