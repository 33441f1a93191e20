/*
 * Renders and drives a settings page for one account and board. It covers automatic pinning and
 * queueing, AI rewriting and image options, the time gap between pins, the default title,
 * description and link, and the keyword and board-URL lists used to search for pins. On init it
 * loads the auto-post record and the keyword and URL lists stored under TaskType.SelectBoard, and
 * the AI record stored under TaskType.AddPin, copying them into the page's properties, which the
 * hand-built render tree binds to inputs. Most edits stay in memory until Save writes the board
 * flags, the auto-post record and the AI record, in that order. Keyword and URL edits, the
 * auto-pin switch and board deletion write to the database at once. The current account and board
 * always come from AccountService, whose board collections the delete flow also rewrites.
 */
using System.Globalization;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.AISettingsManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.DBGlobals;
using static TorsaVel.Classes.AppState;
using static TorsaVel.Classes.Globals;

namespace TorsaVel.Views.Pages.Pin
{
    /// <summary>
    /// Implements IAsyncDisposable so tooltips shown through JavaScript are hidden when the page is
    /// torn down. The render tree is built by hand in BuildRenderTree instead of from markup.
    /// </summary>
    public class PinSettings : ComponentBase, IAsyncDisposable
    {
        #region Injections
        [Inject]
        private Updater Updater { get; set; }
        [Inject]
        HttpClient HttpClient { get; set; }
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
        /// <summary>
        /// Every read and write of settings, keywords, board URLs and boards in this page goes
        /// through this manager's sub-managers.
        /// </summary>
        [Inject]
        private DBManager Db { get; set; }

        #endregion

        #region Propertys
        /// <summary>
        /// Initial gaps, in minutes. LoadSettings overwrites both on init and falls back to 45 and
        /// 60 when no stored auto-post record exists, so 30 is only seen before that runs.
        /// </summary>
        public int MinimumGap { get; set; } = 30;
        public int MaximumGap { get; set; } = 60;
        /// <summary>
        /// Holds the text in the keyword box until AddKeyword appends it to Keywords and clears it.
        /// BoardURL below plays the same role for BoardUrls.
        /// </summary>
        public string Keyword { get; set; } = string.Empty;
        public List<string> Keywords { get; set; } = new List<string>();
        /// <summary>
        /// Title, Description and Link are saved into the auto-post record. Link is also copied
        /// into the AI record as WebsiteLink.
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Link { get; set; } = string.Empty;
        public string BoardURL { get; set; } = string.Empty;
        /// <summary>
        /// Model, ratio and style defaults match option values in the render tree's dropdowns.
        /// LoadAISettings replaces them when a stored AI record is found.
        /// </summary>
        public string TextAIModel { get; set; } = "gpt-4o-mini";
        public string ImageAIModel { get; set; } = "FluxSchnell";
        public string ImageRatio { get; set; } = "2:3";
        public string ImageStyle { get; set; } = "realistic";
        /// <summary>
        /// Board URLs are mirrored in the database, and each add or remove updates this list and
        /// the stored list together.
        /// </summary>
        public List<string> BoardUrls { get; set; } = new List<string>();
        /// <summary>
        /// SaveSettings writes both flags onto the Board and into the auto-post record. The
        /// auto-pin switch also saves IsAutoPin on its own through ToggleAutoPin.
        /// </summary>
        public bool IsAutoPin { get; set; }
        public bool IsAutoQueue { get; set; }
        /// <summary>
        /// These three AI switches are only stored when Save runs; nothing else in this page reads
        /// them.
        /// </summary>
        public bool IsGenerateImageAI { get; set; }
        public bool IsWriteTitleAI { get; set; }
        public bool IsWriteDescriptionAI { get; set; }

        /// <summary>
        /// True when the minimum gap is not one of the fixed options, which shows a number box next
        /// to the dropdown and selects its Other entry. The next field does the same for the
        /// maximum gap.
        /// </summary>
        bool showCustomInput;
        bool showCustomMaxInput;
        /// <summary>
        /// The AI record loaded for this account and board, or null when none exists.
        /// SaveAISettings fills and saves this same instance, and the rewrite methods read its text
        /// model.
        /// </summary>
        private AISettings _aiSettings;

        #endregion

        #region Onload
        /// <summary>
        /// Settings load synchronously before the first render, so every bound input starts with
        /// stored values. LoadAISettings runs second and only touches AI fields.
        /// </summary>
        protected override void OnInitialized()
        {
            LoadSettings();
            LoadAISettings();
        }

        /// <summary>
        /// Tooltips are set up once after the first render, when the elements carrying
        /// data-bs-toggle attributes exist in the page.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        #endregion

        #region AI Settings
        /// <summary>
        /// Copies the stored AI options into the bound properties. With no stored record, every
        /// property keeps its initializer default.
        /// </summary>
        private void LoadAISettings()
        {
            // Unlike LoadSettings, the lookup below is keyed by TaskType.AddPin, so the AI record
            // and the auto-post record for the same board are separate records.
            var selectedAccount = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            // The loaded instance is kept in _aiSettings so SaveAISettings updates it instead of
            // building a new one.
            _aiSettings = Db.AISettingsMgr.Get(selectedAccount.Id,
                                               board.Id,
                                               TaskType.AddPin);

            if (_aiSettings != null)
            {
                IsWriteTitleAI = _aiSettings.IsWriteTitle;
                IsWriteDescriptionAI = _aiSettings.IsWriteDes;
                IsGenerateImageAI = _aiSettings.IsGenerateImg;
                TextAIModel = _aiSettings.TextAIModel;
                ImageAIModel = _aiSettings.ImageAIModel;
                ImageRatio = _aiSettings.ImageRatio;
                ImageStyle = _aiSettings.ImageStyle;
            }
        }

        #endregion

        #region Load Settings
        /// <summary>
        /// Reads the auto-post record for the current board and account under TaskType.SelectBoard.
        /// Each missing value falls back to a default, giving false, false, 45, 60 and empty
        /// strings when no record exists.
        /// </summary>
        private void LoadSettings()
        {
            Board board = AccService.CurrentBoard;
            var account = AccService.SelectedAccount;
            var settings = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, TaskType.SelectBoard);
            IsAutoPin = settings?.IsAutomatically ?? false;
            IsAutoQueue = settings?.IsAutoQueue ?? false;
            MinimumGap = settings?.MinimumGap ?? 45;
            MaximumGap = settings?.MaximumGap ?? 60;
            Title = settings?.Title ?? string.Empty;
            Description = settings?.Description ?? string.Empty;
            Link = settings?.Link ?? string.Empty;

            // Decides whether each gap needs the custom number box. A stored minimum of 75 is not
            // in the minimum list, so showCustomInput turns true, while a stored maximum of 60
            // matches an option and leaves showCustomMaxInput false.
            var minGapOptions = GetMinGapOptions().Select(g => g.Value);
            showCustomInput = !minGapOptions.Contains(MinimumGap);
            var maxGapOptions = GetMaxGapOptions().Select(g => g.Value);
            showCustomMaxInput = !maxGapOptions.Contains(MaximumGap);

            // Load Keywords
            if (account.Id > 0 && board.Id > 0)
            {
                // Both lists are loaded only when the account and board ids are positive;
                // otherwise they keep the empty lists from their initializers, and SearchPins will
                // then refuse to run.
                Keywords = Db.KeywordMgr.GetKeywords(board.Id, account.Id, TaskType.SelectBoard);
                BoardUrls = Db.RepinUrlMgr.GetBoardUrls(board.Id, account.Id, TaskType.SelectBoard);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Validates, then saves in three steps (board flags, auto-post record, AI record) before
        /// reporting success. Each step writes straight through Db, so an exception partway leaves
        /// the earlier steps already saved.
        /// </summary>
        private async Task SaveSettings()
        {
            // Validate account and board
            Account account = AccService.SelectedAccount;
            Board board = AccService.CurrentBoard;
            // Both an account and a board are required; the alert is informational and nothing is
            // written.
            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(
                    Lang.Term("pin.alert-info"),
                    Lang.Term("pin.alert-pleaseSelectAccountOrBoard"),
                    "info"
                );
                return;
            }

            // Validate gap settings
            if (MinimumGap >= MaximumGap)
            {
                // Equal gaps also count as invalid: a minimum of 60 with a maximum of 60 stops
                // here, so any range saved by this method has the minimum strictly below the
                // maximum.
                await InvokeService.ShowAlert(
                    Lang.Term("pin.alert-cannotSave"),
                    Lang.Term("pin.alert-minTimeLessThanMax"),
                    "warning"
                );
                return;
            }

            // Update board settings
            Board updatedBoard = board;
            // Only the two automation flags are changed on the board before it is saved back
            // through the board manager.
            updatedBoard.IsAutomaticallyPin = IsAutoPin;
            updatedBoard.IsAutoQueue = IsAutoQueue;
            Db.BoardMgr.SaveBoard(updatedBoard);

            // Save auto-post settings
            Db.AutoPostMgr.SaveForAutoPost(
                boardID: board.Id,
                accountID: account.Id,
                minimumGap: MinimumGap,
                maximumGap: MaximumGap,
                automatically: IsAutoPin,
                autoqueue: IsAutoQueue,
                title: Title,
                description: Description,
                link: Link,
                certaintime: 100,
                TaskType.SelectBoard
            );
            // Save AI settings
            SaveAISettings(account, board);

            // The success alert appears only after all three writes have returned.
            await InvokeService.ShowAlert(
                Lang.Term("pin.alert-saved"),
                Lang.Term("pin.alert-savedMessage"),
                "success"
            );
        }

        /// <summary>
        /// Runs a pin search for the current board. It checks the selection, requires at least one
        /// keyword or board URL and checks the feature limit, then fetches pins in two passes under
        /// one cancellable wait overlay.
        /// </summary>
        private async Task SearchPins()
        {
            Account account = AccService.SelectedAccount;
            Board board = AccService.CurrentBoard;
            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(
                    Lang.Term("pin.alert-info"),
                    Lang.Term("pin.alert-pleaseSelectAccountOrBoard"),
                    "info"
                );
                return;
            }

            // Either list is enough: no keywords but one board URL passes, while both lists empty
            // stops with a warning.
            if (Keywords.Count() <= 0 && BoardUrls.Count() <= 0)
            {
                await InvokeService.ShowAlert(
                    Lang.Term("pin.alert-cannotSave"),
                    Lang.Term("pin.alert-addKeywordOrBoardUrl"),
                    "warning"
                );
                return;
            }

            // The feature check is given "SavePin" and 1. When it returns false, the upgrade popup
            // opens instead of searching.
            if (!await Globals.IsFeatureAllowed("SavePin", 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            try
            {
                // The wait overlay owns the CancellationTokenSource whose token is passed to both
                // fetches, so cancelling it stops whichever pass is running.
                LoadService.ShowWait(Lang.Term("pin.alert-fetchingPins"),
                                     Lang.Term("main.alert-fatchingdata"),
                                     true);

                // The first pass is not handed Keywords or BoardUrls; the second pass is given the
                // BoardUrls list. Both use TaskType.SelectBoard and the IsAutoQueue value
                // currently on the page, whether saved or not.
                await Pinterest.GetPinFromWeb(account,
                                              board,
                                              IsAutoQueue,
                                              TaskType.SelectBoard,
                                              Db,
                                              LoadService.CancellationTokenSource.Token);

                await Pinterest.GetPinsFromBoardUrls(account,
                                                     board,
                                                     IsAutoQueue,
                                                     BoardUrls,
                                                     TaskType.SelectBoard,
                                                     Db,
                                                     LoadService.CancellationTokenSource.Token);

                // Reached only if both passes complete without throwing.
                await InvokeService.ShowAlert(
                    Lang.Term("pin.alert-searchCoplete"),
                    Lang.Term("pin.alert-pinsLoaded"),
                    "success"
                );
            }
            catch (OperationCanceledException ex)
            {
                // Only cancellation is caught here, and its message is appended to the localized
                // text. Any other exception leaves the method after the finally block has run.
                await InvokeService.ShowAlert(
                    Lang.Term("pin.alert-cancelled"),
                    $"{Lang.Term("pin.alert-cancelledMessage")}{ex.Message}",
                    "info"
                );
            }
            finally
            {
                // Runs on success, on cancellation and on any other exception, so the overlay is
                // hidden whenever this method ends.
                LoadService.HideWait();
            }
        }

        /// <summary>
        /// Saves only the IsAutomatically flag of the existing auto-post record. It does not touch
        /// the Board's own IsAutomaticallyPin flag, which only SaveSettings writes.
        /// </summary>
        private async Task ToggleAutoPin(bool isAutoPin)
        {
            var board = AccService.CurrentBoard;
            var account = AccService.SelectedAccount;

            // The null-conditional checks make a missing board or account behave like an id of
            // zero, and in that case the method does nothing.
            if (board?.Id > 0 && account?.Id > 0)
            {
                var settings = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, TaskType.SelectBoard);
                // With no stored record yet, the method returns quietly: no record is created and
                // no alert appears.
                if (settings != null)
                {
                    settings.IsAutomatically = isAutoPin;
                    Db.AutoPostMgr.UpdateAutoPost(settings);
                }
                else
                {
                    return;
                }

                // Sets the field and calls StateHasChanged so the checkbox shows the stored value
                // before the alert is awaited.
                IsAutoPin = isAutoPin;
                StateHasChanged();

                if (isAutoPin)
                {
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-autoPinActivated"), Lang.Term("pin.alert-autoPinActivatedMessage"), "success");
                }
                else
                {
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-autoPinDeactivated"), Lang.Term("pin.alert-autoPinDeactivatedMessage"), "info");
                }
            }
        }

        /// <summary>
        /// Writes every AI field from the page's current values onto the kept record, creating the
        /// record on first save, then saves it. ImageTopics is reset to empty and Type is fixed to
        /// AddPin, the same key LoadAISettings reads.
        /// </summary>
        private void SaveAISettings(Account account, Board board)
        {
            if (_aiSettings == null)
                _aiSettings = new AISettings();

            _aiSettings.AccountId = account.Id;
            _aiSettings.BoardId = board.Id;
            _aiSettings.IsWriteTitle = IsWriteTitleAI;
            _aiSettings.IsWriteDes = IsWriteDescriptionAI;
            _aiSettings.IsGenerateImg = IsGenerateImageAI;
            _aiSettings.IsAutoPost = IsAutoPin;
            // The gaps, the auto-pin flag and the link are copied into the AI record from the same
            // values used for the auto-post record.
            _aiSettings.MinGap = MinimumGap;
            _aiSettings.MaxGap = MaximumGap;
            _aiSettings.TextAIModel = TextAIModel;
            _aiSettings.ImageAIModel = ImageAIModel;
            _aiSettings.ImageRatio = ImageRatio;
            _aiSettings.ImageStyle = ImageStyle;
            _aiSettings.WebsiteLink = Link;
            _aiSettings.ImageTopics = "";
            _aiSettings.Type = TaskType.AddPin;

            Db.AISettingsMgr.SaveSettings(_aiSettings);
        }

        /// <summary>
        /// Clears all stored keywords for this board and account. The in-memory list and the alert
        /// change only when the database reports at least one row removed, so when nothing was
        /// stored the user gets no feedback.
        /// </summary>
        private async void ClearKeywordsForCurrentBoard()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }

            int rowsAffected = Db.KeywordMgr.ClearAllKeywords(board.Id, account.Id, TaskType.SelectBoard);
            if (rowsAffected > 0)
            {
                Keywords.Clear();
                await InvokeService.ShowAlert(Lang.Term("pin.alert-success"), Lang.Term("pin.alert-clearedKeywords"), "success");
            }
        }

        /// <summary>
        /// Same flow as the keyword clear, applied to the stored board URLs.
        /// </summary>
        private async void ClearBoardUrlsForCurrentBoard()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.alert-pleaseSelectAccountOrBoard"), "error");
                return;
            }

            int rowsAffected = Db.RepinUrlMgr.ClearAllBoardUrls(board.Id, account.Id, TaskType.SelectBoard);
            if (rowsAffected > 0)
            {
                BoardUrls.Clear();
                await InvokeService.ShowAlert(Lang.Term("pin.alert-success"), Lang.Term("pin.alert-clearedBoardUrl"), "success");
            }
        }

        /// <summary>
        /// Appends the typed keyword and rewrites the whole stored keyword list for the board. Only
        /// null or empty text is rejected, so a space-only keyword is added, and this method does
        /// not check for repeats.
        /// </summary>
        private async Task AddKeyword()
        {
            Board board = AccService.CurrentBoard;
            Account account = AccService.SelectedAccount;

            if (string.IsNullOrEmpty(Keyword))
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-canNotEmpty"), Lang.Term("pin.alert-emptyKeywordMessage"), "info");
                return;
            }

            Keywords.Add(Keyword);
            Db.KeywordMgr.SaveKeywords(Keywords, board.Id, account.Id, TaskType.SelectBoard);
            // The input box is cleared only after the save call returns.
            Keyword = string.Empty;
        }

        /// <summary>
        /// Adds a board URL after validation, then saves the whole list, as AddKeyword does for
        /// keywords.
        /// </summary>
        private async Task AddBoardUrl()
        {
            if (string.IsNullOrEmpty(BoardURL))
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-canNotEmpty"), Lang.Term("pin.alert-emptyPinterestUrlMessage"), "info");
                return;
            }

            Board board = AccService.CurrentBoard;
            Account account = AccService.SelectedAccount;

            // Urls validation
            string msg = Globals.ValidatePinterestUrl(BoardURL, BoardUrls, 5, false);
            // The validator returns null for an acceptable URL and a message otherwise; it is
            // given the current list and the values 5 and false. Any message is shown as is, and
            // the URL is not added.
            if (msg != null)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-info") , msg, "info");
                return;
            }
            else
                BoardUrls.Add(BoardURL);

            Db.RepinUrlMgr.SaveBoardUrl(BoardUrls, board.Id, account.Id, 100, TaskType.SelectBoard);
            // Clearing the bound field empties the input box on the next render.
            BoardURL = string.Empty;
        }

        /// <summary>
        /// Removes the keyword from the list first and touches the database only if it was present.
        /// When no account or board is selected, the keyword is put back at the end of the list
        /// rather than in its old place.
        /// </summary>
        private async void RemoveKeyword(string keyword)
        {
            var removed = Keywords.Remove(keyword);
            if (removed)
            {
                Account account = AccService.SelectedAccount;
                Board board = AccService.CurrentBoard;
                if (account == null || board == null)
                {
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-info"), Lang.Term("pin.alert-failedToRemoveKeyword"), "error");
                    Keywords.Add(keyword);
                    return;
                }
                // Deletes that one stored keyword by value for this board and account.
                Db.KeywordMgr.DeleteSingleKeyword(board.Id, account.Id, TaskType.SelectBoard, keyword);
            }
        }

        /// <summary>
        /// Mirrors RemoveKeyword for board URLs, including putting the URL back when no account or
        /// board is selected.
        /// </summary>
        private async void RemoveBoardUrl(string urlToDelete)
        {
            var removed = BoardUrls.Remove(urlToDelete);
            if (removed)
            {
                Account account = AccService.SelectedAccount;
                Board board = AccService.CurrentBoard;
                if (account == null || board == null)
                {
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-info"), Lang.Term("pin.alert-failedToRemoveBoard"), "error");
                    BoardUrls.Add(urlToDelete);
                    return;
                }
                Db.RepinUrlMgr.DeleteSingleBoardUrl(urlToDelete, board.Id, account.Id, TaskType.SelectBoard);
            }
        }

        /// <summary>
        /// Opens the confirmation dialog, pauses 50 ms, then focuses the dialog element captured
        /// during render, so its keydown handler receives Enter and Escape without a click first.
        /// </summary>
        public async Task ShowDeleteBoardModal()
        {
            await InvokeService.ShowModal("deleteBoardModal");
            await Task.Delay(50);
            // The reference is set only once the dialog element has rendered; when it is absent,
            // focusing is skipped.
            if (AccService._deleteBoardModalRef.HasValue)
            {
                await AccService._deleteBoardModalRef.Value.FocusAsync();
            }
        }

        /// <summary>
        /// Deletes the current board from the database, then from AccountService's in-memory
        /// collections, and chooses a new current board. Any exception is shown as an error alert
        /// with its message.
        /// </summary>
        private async Task ConfirmDeleteBoard()
        {
            try
            {
                if (AccService?.CurrentBoard == null)
                {
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.alert-noBoardSelectedMessage"), "error");
                    return;
                }

                // Store the board before deletion for UI updates
                Board boardToDelete = AccService.CurrentBoard;

                // Perform database deletion
                int deleted = Db.BoardMgr.DeleteBoard(boardToDelete.BoardId, boardToDelete.AccountId);
                // The delete is keyed by BoardId and AccountId, not by the Id used elsewhere on
                // this page. A count of zero or less means nothing was removed, and the
                // collections are left unchanged.
                if (deleted <= 0)
                {
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.alert-boardDeleteFailedMessage"), "error");
                    return;
                }

                // Remove from AccountService collections
                AccService.Boards?.RemoveAll(b => b.BoardId == boardToDelete.BoardId);

                // Update selected boards if current board was selected
                AccService.SelectedBoards = AccService.Boards?.Where(b => b.IsSelectedBoard).ToList();

                // Set new current board
                AccService.CurrentBoard = AccService.SelectedBoards?.FirstOrDefault() ?? AccService.Boards?.FirstOrDefault();

                // By this point the new current board is the first board still marked
                // IsSelectedBoard, else the first remaining board, else null when none are left.
                // The dialog is hidden only after that choice is made.
                await InvokeService.HideModal("deleteBoardModal");

                await InvokeService.ShowAlert(Lang.Term("pin.alert-boardDeleted"), Lang.Term("pin.alert-boardDeletedMessage"), "success");

                // Re-renders so the page reflects the new current board. The page's settings
                // properties themselves are not reloaded here.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), $"{Lang.Term("pin.alert-failedTodeleteBoard")}{ex.Message}", "error");
            }
        }

        /// <summary>
        /// Hides the dialog without changing anything.
        /// </summary>
        private async Task CancelDeleteBoard()
        {
            await InvokeService.HideModal("deleteBoardModal");
        }

        /// <summary>
        /// Handles keys pressed while the focused dialog is open: Enter confirms the delete, Escape
        /// cancels, and every other key is ignored.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await ConfirmDeleteBoard();
            }
            else if (e.Key == "Escape")
            {
                await CancelDeleteBoard();
            }
        }

        // Min and Max Gap Options and Event Handlers
        private List<(string Label, int Value)> GetMinGapOptions()
        {
            // Values are minutes, and -1 marks the Other entry that switches to a custom number
            // box. A new list is built on each call, and both LoadSettings and each render read
            // it.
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
                ("Other", -1),
            };
        }

        /// <summary>
        /// Handles the minimum dropdown. Choosing Other (-1) shows the custom box and keeps the
        /// current MinimumGap, which prefills that box; any other number becomes the gap and hides
        /// the box. Text that does not parse changes nothing.
        /// </summary>
        private void OnGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out var value))
            {
                showCustomInput = value == -1;
                if (!showCustomInput)
                    MinimumGap = value;
            }
        }

        /// <summary>
        /// The maximum list starts at 60 and has no 45-minute entry, so 45 and 60 is the smallest
        /// pair the fixed options offer.
        /// </summary>
        private List<(string Label, int Value)> GetMaxGapOptions()
        {
            return new List<(string, int)>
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
                ("Other", -1),
            };
        }

        /// <summary>
        /// Same handling as OnGapChanged, applied to the maximum gap and its custom box.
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

        /// <summary>
        /// Rewrites Title through the AI API. ELITE and FREE levels get the upgrade popup, fewer
        /// than 50 credits opens the credit popup, and an empty title shows an error; only after
        /// those checks does the call run under the wait overlay.
        /// </summary>
        private async Task GenerateTitle()
        {
            if (AppState.UserLevel == MembershipLevel.ELITE)
            {
                AppState.ToggleUpgradePopup(true, "AI features are not available in the Elite version");
                return;
            }
            else if (AppState.UserLevel == MembershipLevel.FREE)
            {
                AppState.ToggleUpgradePopup(true, "AI features are not available in the Free version.");
                return;
            }

            if (AppState.Credits < 50)
            {
                AppState.ShowCreditPopup("You do not have enough credits to perform this action. Please purchase more credits to continue.");
                return;
            }

            if (string.IsNullOrEmpty(Title))
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.alert-pleaseEnterTitleToImprove"), "error");
                return;
            }
            try
            {
                LoadService.ShowWait(Lang.Term("pin.reWritingTitle"), Lang.Term("pin.pleaseWait"), true);

                // The model comes from the loaded or last saved AI record, not from the dropdown's
                // unsaved TextAIModel. It falls back to gpt-4o-mini when there is no record or the
                // record's model is null.
                string model = _aiSettings?.TextAIModel ?? "gpt-4o-mini";
                var (success, newTitle, characterLength) = await VelvotiaAIApi.ReWriteTitle(Title, model, LoadService.CancellationTokenSource.Token);
                // On failure, the returned text is appended to the error message and Title is left
                // unchanged.
                if (success)
                {
                    // Credits drop by the returned character length, and only on success: 120
                    // credits and a 70-character result leave 50.
                    AppState.Credits -= characterLength;
                    Title = newTitle;
                }
                else
                    await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.alert-titleIsFaildToGenrete") + newTitle, "error");
            }
            catch (Exception e)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.alert-titleIsFaildToGenrete") + e.Message, "error");
            }
            finally
            {
                // Always removes the overlay, whether the rewrite succeeded, failed or threw.
                LoadService.HideWait();
            }
        }

        /// <summary>
        /// Applies the same level gates, credit check, model choice and credit charge as
        /// GenerateTitle to Description.
        /// </summary>
        private async Task GenerateDescription()
        {
            if (AppState.UserLevel == MembershipLevel.ELITE)
            {
                AppState.ToggleUpgradePopup(true, "AI features are not available in the Elite version");
                return;
            }
            else if (AppState.UserLevel == MembershipLevel.FREE)
            {
                AppState.ToggleUpgradePopup(true, "AI features are not available in the Free version.");
                return;
            }

            if (AppState.Credits < 50)
            {
                AppState.ShowCreditPopup("You do not have enough credits to perform this action. Please purchase more credits to continue.");
                return;
            }

            if (string.IsNullOrEmpty(Description))
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.alert-pleaseEnterDescriptionToImprove"), "error");
                return;
            }
            try
            {
                LoadService.ShowWait(Lang.Term("pin.reWritingDescription"), Lang.Term("pin.pleaseWait"), true);

                string model = _aiSettings?.TextAIModel ?? "gpt-4o-mini";
                var (success, newDescription, characterLength) = await VelvotiaAIApi.ReWriteDescription(Description,
                                                                   model,
                                                                   LoadService.CancellationTokenSource.Token);
                if (success)
                {
                    AppState.Credits -= characterLength;
                    Description = newDescription;
                }
                else
                    await InvokeService.ShowAlert(Lang.Term("upload.alert-cannotSave"), Lang.Term("pin.discriptionIsFaildToGenrete ") + newDescription, "error");
            }
            catch (Exception e)
            {
                await InvokeService.ShowAlert(Lang.Term("pin.alert-error"), Lang.Term("pin.discriptionIsFaildToGenrete ") + e.Message, "error");
            }
            finally
            {
                LoadService.HideWait();
            }
        }

        /// <summary>
        /// Hides any open tooltips when the component is disposed, so none stay on screen after
        /// leaving the page.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Wrapped in a method so the remove buttons can start it without awaiting before they
        /// remove the item.
        /// </summary>
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }
        #endregion

        #region Layout
        /// <summary>
        /// Builds the page by hand: a settings column with switches, dropdowns, gap selectors, text
        /// areas and buttons, then the search section, then a Bootstrap delete confirmation dialog.
        /// Sequence numbers are fixed per call site, and the renderer's diffing relies on them to
        /// match output between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Opens the five nested wrapper divs that are closed together just before the dialog.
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

            // Automation and AI switches
            builder.AddContent(10, CheckboxRow(Lang.Term("pin.autoPinToBoard"), IsAutoPin,
                EventCallback.Factory.Create<ChangeEventArgs>(this, async e =>
                {
                    // Unlike the other switches, the auto-pin switch saves at once. It casts the
                    // change value to bool, sets IsAutoPin, and calls ToggleAutoPin, which writes
                    // only when a stored auto-post record exists.
                    IsAutoPin = (bool)e.Value;
                    await ToggleAutoPin(IsAutoPin);
                }),
                Lang.Term("pin.pinTitle1")));
            // The remaining switches only update their property through a binder and are stored
            // when Save runs.
            builder.AddContent(11, CheckboxRow(Lang.Term("pin.queuePinOnAuto"), IsAutoQueue,
                EventCallback.Factory.CreateBinder(this, (bool value) => IsAutoQueue = value, IsAutoQueue),
                Lang.Term("pin.pinTitle2")));
            builder.AddContent(12, CheckboxRow(Lang.Term("pin.generateImageUsingAi"), IsGenerateImageAI,
                EventCallback.Factory.CreateBinder(this, (bool value) => IsGenerateImageAI = value, IsGenerateImageAI),
                Lang.Term("pin.generateImageUsingAiTitle")));
            builder.AddContent(13, CheckboxRow(Lang.Term("pin.reWriteTitleUsingAl"), IsWriteTitleAI,
                EventCallback.Factory.CreateBinder(this, (bool value) => IsWriteTitleAI = value, IsWriteTitleAI),
                Lang.Term("pin.reWriteTitleUsingAlTitle")));
            builder.AddContent(14, CheckboxRow(Lang.Term("pin.reWriteDescriptionUsingAi"), IsWriteDescriptionAI,
                EventCallback.Factory.CreateBinder(this, (bool value) => IsWriteDescriptionAI = value, IsWriteDescriptionAI),
                Lang.Term("pin.reWriteDescriptionUsingAiTitle")));

            // AI model choices
            builder.AddContent(15, SelectRow(Lang.Term("pin.aiModel"), TextAIModel, value => TextAIModel = value,
                new[]
                {
                    ("gpt-4o-mini", "pin.gpt4oMini"),
                    ("gpt-4o", "pin.gpt4o"),
                },
                Lang.Term("pin.chooseTextAiModel")));
            // The image model, ratio and style values are the strings stored in the AI record;
            // only the visible labels come from language terms.
            builder.AddContent(16, SelectRow(Lang.Term("pin.imageAlModel"), ImageAIModel, value => ImageAIModel = value,
                new[]
                {
                    ("IdeogramV2a", "pin.ideogram"),
                    ("FluxSchnell", "pin.flux"),
                    ("GPT_Image_1", "pin.gptImage"),
                },
                Lang.Term("pin.chooseImageAiModel")));
            builder.AddContent(17, SelectRow(Lang.Term("pin.imageRatio"), ImageRatio, value => ImageRatio = value,
                new[]
                {
                    ("2:3", "pin.ratioPortrait"),
                    ("3:2", "pin.ratioLandscape"),
                    ("1:1", "pin.ratioSquare"),
                },
                Lang.Term("pin.chooseImageRatioModel")));
            // Each style value is stored exactly as written here, and LoadAISettings restores it
            // into this same dropdown, so stored strings and these values must stay equal for a
            // saved choice to show as selected.
            builder.AddContent(18, SelectRow(Lang.Term("pin.imageStyle"), ImageStyle, value => ImageStyle = value,
                new[]
                {
                    ("realistic", "pin.styleRealistic"),
                    ("cartoon", "pin.styleCartoon"),
                    ("abstract", "pin.styleAbstract"),
                    ("minimalistic", "pin.styleMinimalistic"),
                    ("real photograph", "pin.styleRealPhotograph"),
                    ("hyper realistic", "pin.styleHyperRealistic"),
                    ("painting", "pin.stylePainting"),
                    ("renaissance", "pin.styleRenaissance"),
                    ("surreal", "pin.styleSurreal"),
                    ("drawing", "pin.styleDrawing"),
                    ("oil pain", "pin.styleOilPaint"),
                    ("wax crayon", "pin.styleWaxCrayon"),
                    ("comic book", "pin.styleComicBook"),
                    ("anime", "pin.styleAnime"),
                    ("pixal art", "pin.stylePixelArt"),
                    ("pixar cartoon", "pin.stylePixarCartoon"),
                    ("90s cartoon", "pin.style90sCartoon"),
                    ("water colour", "pin.styleWaterColour"),
                    ("3D character", "pin.style3DCharacter"),
                    ("manga", "pin.styleManga"),
                    ("steampunk", "pin.styleSteampunk"),
                    ("black and white photography", "pin.styleBlackWhitePhoto"),
                    ("black and white sketch", "pin.styleBlackWhiteSketch"),
                },
                Lang.Term("pin.chooseImageStyle")));

            // Gaps between pins
            builder.AddContent(19, GapRow(Lang.Term("pin.minGapBetweenPins"), GetMinGapOptions(), showCustomInput, MinimumGap,
                OnGapChanged, value => MinimumGap = value));
            // Each gap row receives its show flag, its current gap, the dropdown handler, and a
            // setter used by the custom number box.
            builder.AddContent(20, GapRow(Lang.Term("pin.maxGapBetweenPins"), GetMaxGapOptions(), showCustomMaxInput, MaximumGap,
                OnMaxGapChanged, value => MaximumGap = value));

            // Title and description
            builder.AddContent(21, AiTextRow(Lang.Term("pin.addTitle"), Lang.Term("pin.enterTitle"), "1", Title,
                value => Title = value, GenerateTitle, Lang.Term("pin.reWriteTitleUsingAl")));
            // Description uses five text rows against the title's one; the AI buttons run
            // GenerateTitle and GenerateDescription.
            builder.AddContent(22, AiTextRow(Lang.Term("pin.addContentBelowDes"), Lang.Term("pin.enterDescription"), "5", Description,
                value => Description = value, GenerateDescription, Lang.Term("pin.reWriteDescriptionUsingAi")));

            // Link
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "form-int-con mb-3");
            builder.OpenElement(25, "label");
            builder.AddAttribute(26, "class", "w-350");
            builder.AddContent(27, Lang.Term("pin.link"));
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "form-int");
            builder.OpenElement(31, "input");
            builder.AddAttribute(32, "type", "text");
            builder.AddAttribute(33, "class", "form-control cust-form");
            builder.AddAttribute(34, "placeholder", Lang.Term("pin.enterUrl"));
            // BindConverter and SetUpdatesAttributeName together form a manual two-way binding:
            // the value renders from Link, and onchange writes back through the binder.
            builder.AddAttribute(35, "value", BindConverter.FormatValue(Link));
            builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Link = value, Link));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n");
            builder.AddContent(38, HelpButton(Lang.Term("pin.pinTitleLink")));
            builder.CloseElement();
            builder.CloseElement();

            // Save and delete buttons
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "form-int-con mb-4 flex-lg-row flex-column");
            builder.AddMarkupContent(41, "<label class=\"w-350\">&nbsp;</label>\n");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "form-int flex-wrap");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "btn btn-theme-3 btn-width-200");
            // Save stores the settings, while the delete button only opens the confirmation
            // dialog. The deletion itself runs from the dialog's Yes button or the Enter key.
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            builder.AddMarkupContent(47, "<img src=\"images/save-icon.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(48, Lang.Term("pin.saveSetting"));
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n");
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "class", "btn btn-theme-2 btn-width-200 clear-btn");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDeleteBoardModal));
            builder.AddMarkupContent(53, "<img src=\"images/bin.png\" width=\"22\" alt=\"image\">\n");
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "clear-txt");
            builder.AddContent(56, Lang.Term("pin.deleteBoard"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(57, "h5");
            builder.AddAttribute(58, "class", "line-content");
            builder.OpenElement(59, "span");
            builder.AddContent(60, Lang.Term("pin.searchPins"));
            builder.CloseElement();
            builder.CloseElement();

            // Keyword input
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "form-int-con mb-3");
            builder.OpenElement(63, "label");
            builder.AddAttribute(64, "class", "w-350");
            builder.AddContent(65, Lang.Term("pin.keywords"));
            builder.CloseElement();
            builder.AddMarkupContent(66, "\n");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "form-int");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "int-wbtn");
            builder.OpenElement(71, "input");
            builder.AddAttribute(72, "type", "text");
            builder.AddAttribute(73, "class", "form-control cust-form");
            builder.AddAttribute(74, "placeholder", Lang.Term("pin.enterKeyword"));
            builder.AddAttribute(75, "value", BindConverter.FormatValue(Keyword));
            builder.AddAttribute(76, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Keyword = value, Keyword));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(77, "\n");
            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddKeyword));
            builder.AddMarkupContent(81, "<img src=\"images/addicon.png\" class=\"me-0\" width=\"25\" alt=\"image\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, "\n");
            builder.AddContent(83, HelpButton(Lang.Term("pin.pinTitle4")));
            builder.CloseElement();
            builder.CloseElement();

            // Keyword list
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "form-int-con mb-3");
            builder.AddMarkupContent(86, "<label class=\"w-350\"></label>\n");
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "form-int");
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "url-con-sec");
            // Each keyword reuses sequence number 91, so the renderer matches items by their
            // position in the list.
            if (Keywords != null && Keywords.Any())
            {
                foreach (var keyword in Keywords)
                {
                    // Keywords get no hover title. The remove handler starts hiding tooltips
                    // without awaiting, then removes the keyword.
                    builder.AddContent(91, RemovableItem(keyword, null, () =>
                    {
                        _ = HideTooltips();
                        RemoveKeyword(keyword);
                    }));
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(92, "\n");
            builder.OpenElement(93, "button");
            builder.AddAttribute(94, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            // The clear button empties both the stored and the shown keywords for this board in
            // one step.
            builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearKeywordsForCurrentBoard));
            builder.AddMarkupContent(96, "<img src=\"images/clear-icon.png\" class=\"me-0\" width=\"25\" alt=\"image\">");
            builder.CloseElement();
            builder.AddMarkupContent(97, "\n");
            builder.AddContent(98, HelpButton(Lang.Term("pin.pinTitle4")));
            builder.CloseElement();
            builder.CloseElement();

            // Board URL input
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "form-int-con mb-3");
            builder.OpenElement(101, "label");
            builder.AddAttribute(102, "class", "w-350");
            builder.AddContent(103, Lang.Term("pin.pintrestBoardUrl"));
            builder.CloseElement();
            builder.AddMarkupContent(104, "\n");
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "form-int");
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "int-wbtn");
            builder.OpenElement(109, "input");
            builder.AddAttribute(110, "type", "text");
            builder.AddAttribute(111, "class", "form-control cust-form");
            builder.AddAttribute(112, "placeholder", Lang.Term("pin.enterBoardUrl"));
            builder.AddAttribute(113, "value", BindConverter.FormatValue(BoardURL));
            builder.AddAttribute(114, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => BoardURL = value, BoardURL));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(115, "\n");
            builder.OpenElement(116, "button");
            builder.AddAttribute(117, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddBoardUrl));
            builder.AddMarkupContent(119, "<img src=\"images/addicon.png\" class=\"me-0\" width=\"25\" alt=\"image\">");
            builder.CloseElement();
            builder.AddMarkupContent(120, "\n");
            builder.AddContent(121, HelpButton(Lang.Term("pin.pinTitle6")));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Board URL list
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "form-int-con mb-3");
            builder.AddMarkupContent(124, "<label class=\"w-350\"></label>\n");
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "form-int");
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "int-wbtn");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "url-con-sec");
            if (BoardUrls != null && BoardUrls.Any())
            {
                foreach (var url in BoardUrls)
                {
                    // Long URLs are shortened for display: a 40-character URL shows its first 15
                    // characters, three dots and its last 15, 33 characters in all, while a URL of
                    // 30 characters or fewer is shown whole. The full URL becomes the item's hover
                    // title.
                    string shortUrl = url.Length > 30 ? url.Substring(0, 15) + "..." + url.Substring(url.Length - 15) : url;
                    builder.AddContent(131, RemovableItem(shortUrl, url, () =>
                    {
                        _ = HideTooltips();
                        // The full URL, not the shortened text, is what gets removed.
                        RemoveBoardUrl(url);
                    }));
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(132, "\n");
            builder.OpenElement(133, "button");
            builder.AddAttribute(134, "class", "btn btn-theme-2 btn-width-50 clear-btn");
            builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearBoardUrlsForCurrentBoard));
            builder.AddMarkupContent(136, "<img src=\"images/clear-icon.png\" class=\"me-0\" width=\"25\" alt=\"image\">");
            builder.CloseElement();
            builder.AddMarkupContent(137, "\n");
            builder.AddContent(138, HelpButton(Lang.Term("pin.pinTitle6")));
            builder.CloseElement();
            builder.CloseElement();

            // Search button
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "form-int-con mb-4 flex-lg-row flex-column");
            builder.AddMarkupContent(141, "<label class=\"w-350\">&nbsp;</label>\n");
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "form-int flex-wrap");
            builder.OpenElement(144, "button");
            builder.AddAttribute(145, "class", "btn btn-theme-3 btn-width-200");
            // The search button runs SearchPins, which uses the lists as currently shown.
            builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchPins));
            builder.AddMarkupContent(147, "<img src=\"images/search.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(148, Lang.Term("pin.searchPins"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the five wrapper divs opened at the top, so the dialog below sits beside the
            // page content rather than inside it.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(149, "\n\n\n");

            // Delete board confirmation
            builder.OpenElement(150, "div");
            // ShowModal and HideModal are given this id, so renaming it breaks opening and closing
            // the dialog.
            builder.AddAttribute(151, "id", "deleteBoardModal");
            builder.AddAttribute(152, "class", "modal fade");
            builder.AddAttribute(153, "tabindex", "-1");
            builder.AddAttribute(154, "role", "dialog");
            builder.AddAttribute(155, "aria-hidden", "true");
            // Keydown on the dialog sends Enter and Escape to confirm and cancel.
            builder.AddAttribute(156, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            // Stores the dialog's element reference on AccountService, where ShowDeleteBoardModal
            // reads it to focus the dialog.
            builder.AddElementReferenceCapture(157, element => AccService._deleteBoardModalRef = element);
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "modal-content");
            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "modal-header py-1");
            builder.AddMarkupContent(164, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">\n");
            builder.OpenElement(165, "button");
            builder.AddAttribute(166, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(167, "type", "button");
            builder.AddAttribute(168, "data-bs-dismiss", "modal");
            builder.AddAttribute(169, "aria-label", "Close");
            // The close button and the No button both dismiss the dialog through Bootstrap's data
            // attribute and also call CancelDeleteBoard.
            builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteBoard));
            builder.AddMarkupContent(171, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(172, "\n");
            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "modal-body");
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(177, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">\n");
            builder.OpenElement(178, "p");
            builder.AddAttribute(179, "class", "mb-0 modal-para");
            builder.AddContent(180, Lang.Term("pin.areyouSureDeleteThisBoard"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(181, "\n");
            builder.OpenElement(182, "div");
            builder.AddAttribute(183, "class", "modal-footer text-end");
            builder.OpenElement(184, "button");
            builder.AddAttribute(185, "type", "button");
            builder.AddAttribute(186, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(187, "data-bs-dismiss", "modal");
            builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteBoard));
            builder.AddContent(189, Lang.Term("button.no"));
            builder.CloseElement();
            builder.AddMarkupContent(190, "\n");
            builder.OpenElement(191, "button");
            builder.AddAttribute(192, "type", "button");
            builder.AddAttribute(193, "class", "btn btn-yes m-0");
            // Yes has no dismiss attribute; ConfirmDeleteBoard hides the dialog itself, and only
            // after a successful delete.
            builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteBoard));
            builder.AddContent(195, Lang.Term("button.yes"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a help icon whose Bootstrap tooltip text is the given title. It is static
        /// because it uses no instance state, and each row embeds it as content.
        /// </summary>
        private static RenderFragment HelpButton(string title) => builder =>
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-trasparent p-0");
            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "src", "images/help.png");
            builder.AddAttribute(4, "width", "35");
            builder.AddAttribute(5, "alt", "image");
            builder.AddAttribute(6, "data-bs-toggle", "tooltip");
            builder.AddAttribute(7, "data-bs-placement", "right");
            builder.AddAttribute(8, "data-bs-title", title);
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Renders a labelled checkbox row with a help icon. The caller supplies the change
        /// callback, which lets the auto-pin row behave differently from the plain binders.
        /// </summary>
        private RenderFragment CheckboxRow(string label, bool isChecked, EventCallback<ChangeEventArgs> onChange, string help) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-int-con mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "w-350");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "form-int");
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "checkbox");
            builder.AddAttribute(10, "class", "form-check-input cust-check-input");
            builder.AddAttribute(11, "height", "2.5em");
            builder.AddAttribute(12, "width", "2.5em");
            // checked is set from the passed value, and SetUpdatesAttributeName marks onchange as
            // updating it, so the renderer keeps the box in step with the property.
            builder.AddAttribute(13, "checked", isChecked);
            builder.AddAttribute(14, "onchange", onChange);
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n");
            builder.AddContent(16, HelpButton(help));
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Renders a labelled dropdown bound to a string through setValue. Option values are sent
        /// as is, and their visible text is looked up by term key.
        /// </summary>
        private RenderFragment SelectRow(string label, string value, Action<string> setValue,
                                         (string Value, string TermKey)[] options, string help) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-int-con mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "w-350");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "form-int");
            builder.OpenElement(8, "select");
            builder.AddAttribute(9, "class", "form-control cust-form");
            builder.AddAttribute(10, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            // All options share sequence numbers 12 to 14 and are matched by position between
            // renders.
            foreach (var option in options)
            {
                builder.OpenElement(12, "option");
                builder.AddAttribute(13, "value", option.Value);
                builder.AddContent(14, Lang.Term(option.TermKey));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n");
            builder.AddContent(16, HelpButton(help));
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Renders a gap dropdown with an optional custom number box. The dropdown is not bound:
        /// each option's selected attribute is set from the gap, and changes go through onSelect,
        /// while the number box binds to setGap using the invariant culture.
        /// </summary>
        private RenderFragment GapRow(string label, List<(string Label, int Value)> options, bool showCustom, int gap,
                                      Action<ChangeEventArgs> onSelect, Action<int> setGap) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-int-con mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "w-350");
            builder.AddContent(4, label);
            builder.AddMarkupContent(5, " <br>");
            builder.AddContent(6, Lang.Term("pin.inMinutes"));
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "form-int");
            builder.OpenElement(10, "select");
            builder.AddAttribute(11, "class", "form-control cust-form");
            builder.AddAttribute(12, "onchange", EventCallback.Factory.Create(this, onSelect));
            // When the custom box is shown, the Other entry (-1) is the selected one; otherwise
            // the entry equal to the gap is.
            int selectedValue = showCustom ? -1 : gap;
            foreach (var option in options)
            {
                builder.OpenElement(13, "option");
                builder.AddAttribute(14, "value", option.Value);
                // A null value leaves the selected attribute off that option, and since the option
                // values differ, at most one option carries it.
                builder.AddAttribute(15, "selected", option.Value == selectedValue ? "selected" : null);
                builder.AddContent(16, option.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            if (showCustom)
            {
                builder.OpenElement(17, "input");
                builder.AddAttribute(18, "type", "number");
                builder.AddAttribute(19, "class", "form-control cust-form");
                builder.AddAttribute(20, "placeholder", Lang.Term("pin.enterCustomTime"));
                builder.AddAttribute(21, "value", BindConverter.FormatValue(gap, CultureInfo.InvariantCulture));
                // Typing a number sets the gap directly but leaves the custom flag on, so the box
                // stays visible, even for a listed value, until the dropdown changes.
                builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, setGap, gap, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            builder.AddContent(23, HelpButton(Lang.Term("pin.pinTitle3")));
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Renders a labelled text area bound through setValue, with an AI button beside it that
        /// runs onGenerate. rows is passed straight to the element's rows attribute.
        /// </summary>
        private RenderFragment AiTextRow(string label, string placeholder, string rows, string value,
                                         Action<string> setValue, Func<Task> onGenerate, string tooltip) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-int-con mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "w-350");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "form-int");
            builder.OpenElement(8, "textarea");
            builder.AddAttribute(9, "class", "form-control cust-textarea");
            builder.AddAttribute(10, "placeholder", placeholder);
            builder.AddAttribute(11, "rows", rows);
            builder.AddAttribute(12, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "btn btn-trasparent  btn-width-55 p-0");
            // Creating the callback with this page as receiver re-renders the page after the
            // generate task finishes, so the rewritten text appears.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onGenerate));
            builder.OpenElement(18, "img");
            builder.AddAttribute(19, "src", "images/ai-icon-red.png");
            builder.AddAttribute(20, "width", "55");
            builder.AddAttribute(21, "class", "me-0");
            builder.AddAttribute(22, "alt", "image");
            builder.AddAttribute(23, "data-bs-toggle", "tooltip");
            builder.AddAttribute(24, "data-bs-placement", "right");
            builder.AddAttribute(25, "data-bs-title", tooltip);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Renders one list entry with a remove button. text is what shows, and title is the hover
        /// text, which is left off when null, as it is for keywords.
        /// </summary>
        private RenderFragment RemovableItem(string text, string title, Action onRemove) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "url-item-con");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "url-title");
            builder.AddAttribute(4, "title", title);
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.AddMarkupContent(6, "\n");
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "btn btn-transparent btn-url-cross");
            // The Action is wrapped in an EventCallback on this page, so the page re-renders after
            // removal and the item disappears.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onRemove));
            builder.OpenElement(10, "img");
            builder.AddAttribute(11, "src", "images/remove.png");
            builder.AddAttribute(12, "width", "24");
            builder.AddAttribute(13, "alt", "image");
            builder.AddAttribute(14, "data-bs-toggle", "tooltip");
            builder.AddAttribute(15, "data-bs-placement", "right");
            builder.AddAttribute(16, "data-bs-title", Lang.Term("button.clickheretoRemove"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };
        #endregion
    }
}
