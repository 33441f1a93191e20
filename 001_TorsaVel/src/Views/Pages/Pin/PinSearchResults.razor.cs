/*
 * Lists the pins stored for the current board and account under the PinSearchBot task type, shows
 * them one page at a time, and lets the user post, queue, schedule, hide or edit them inline.
 * LoadPins is the hub: it re-reads Pins from the database, publishes the count, clamps the page
 * number and rebuilds PagedPinsList, and most actions call it after writing a change. Events from
 * the navigation and account services trigger reloads; they are subscribed in OnInitialized and
 * removed in Dispose. Posting runs through PinNow, which applies auto-post defaults and optional
 * AI rewrites before PostPin or PostAIGeneratedImage records the outcome. The schedule and delete
 * modals share _selectedPin, which the Show methods set and the confirm methods consume.
 */
using System.Diagnostics;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
namespace TorsaVel.Views.Pages.Pin;

    public partial class PinSearchResults : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Null means no inline edit is active; the row whose Id matches shows the input box, and
        /// Escape or SaveField set it back to null.
        /// </summary>
        private int? _editingPinId = null;
        /// <summary>
        /// Last board id that HandleBoardChanged loaded, so a repeated event for the same board
        /// does not reload.
        /// </summary>
        private int? currentBoardId = null; 
        /// <summary>
        /// Debounce token for HandleBoardChanged; each new board event cancels the delay still
        /// pending from the previous one.
        /// </summary>
        private CancellationTokenSource? refreshCancellation; 
        /// <summary>
        /// Focused about 50 ms after the delete modal is shown, so the modal's key handler can
        /// receive Enter and Escape.
        /// </summary>
        public ElementReference? _deleteSelectedPinModalRef;
        /// <summary>
        /// Focused about 50 ms after the schedule modal is shown, in the same way as the delete
        /// modal reference.
        /// </summary>
        public ElementReference? _scheduleSelectedPinModalRef;
        private ElementReference _editingInputRef; // Focus handle for this specific field
        #region Service Injection
        [Inject] Updater Updater { get; set; }
        [Inject] HttpClient HttpClient { get; set; }
        [Inject] VelvotiaAIApi VelvotiaAIApi { get; set; }
        [Inject] Pinterest Pinterest { get; set; }
        [Inject] LoginMgr LoginMgr { get; set; }
        [Inject] AppState AppState { get; set; }
        [Inject] LoadingService LoadService { get; set; }
        [Inject] TaskRunnerService TaskRunnerService { get; set; }
        [Inject] IFileSaver FileSaver { get; set; }
        [Inject] NavigationService NavService { get; set; }
        [Inject] AccountService AccService { get; set; }
        [Inject] NavigationManager Navigator { get; set; }
        [Inject] InvokeService InvokeService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; } 
        [Inject] DBManager Db { get; set; }
        #endregion
        #region Properties
        /// <summary>
        /// ShowScheduledModal resets this to tomorrow each time, and ValidateFutureDate may replace
        /// it with one minute from now.
        /// </summary>
        public DateTime ScheduledFor { get; set; } = DateTime.Now.AddDays(1); // Default: tomorrow
        public List<VelvotiaModels.PinManager.Pin> Pins { get; set; } = new List<VelvotiaModels.PinManager.Pin>();
        public List<VelvotiaModels.PinManager.Pin> PagedPinsList { get; set; } = new List<VelvotiaModels.PinManager.Pin>();
        /// <summary>
        /// Shared by the schedule and delete flows; it is set to null after a delete is confirmed
        /// or cancelled, and to a blank pin after scheduling.
        /// </summary>
        private VelvotiaModels.PinManager.Pin _selectedPin = new VelvotiaModels.PinManager.Pin();
        /// <summary>
        /// Only "Title", "Description" and "Link" are matched in SaveField's switch.
        /// </summary>
        private string _editingField = ""; // Tracks which column (e.g., "Title", "Desc")
        private string _editingFieldValue = "";
        /// <summary>
        /// One-based page index; LoadPins pulls it down to TotalPages when the list shrinks.
        /// </summary>
        private int CurrentPage = 1;
        private int _pageSize = 50; // Default size
        /// <summary>
        /// Round-robin position in the comma-separated auto-post links, kept across PinNow calls on
        /// this component.
        /// </summary>
        private int _index;

        /// <summary>
        /// Setting the size jumps back to page 1 and rebuilds the visible slice at once, so the
        /// page number never points past the new page count.
        /// </summary>
        private int PageSize
        {
            get => _pageSize;
            set
            {
                _pageSize = value;
                CurrentPage = 1; // Reset to first page when size changes
                UpdatePagedData();
            }
        }
        /// <summary>
        /// For example, 101 pins at 50 per page gives ceiling(2.02) = 3 pages, and an empty list
        /// gives 0.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling(Pins.Count / (double)PageSize);
        #endregion

        #region Lifecycle

        /// <summary>
        /// Runs LoadPins synchronously so the first render already has data; each handler
        /// subscribed here is removed again in Dispose.
        /// </summary>
        protected override void OnInitialized()
        {
            NavService.OnClearRecords += NavService_OnUpdatePage;
            AccService.OnClickMove += AccService_OnClickMove;
            AccService.OnBoardChanged += HandleBoardChanged;
            AccService.OnRefreshRecords += HandlePageRefresh;
            LoadPins();
        }

        /// <summary>
        /// The tooltip script runs only after the first render, because the elements it attaches to
        /// exist only once the markup is in the DOM.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        #endregion

        #region Event Handlers
        private void HandlePageRefresh()
        {
            LoadPins();
            StateHasChanged();
        }
        /// <summary>
        /// Acts only while this page is the selected page, so the shared event does not move
        /// records when another page is on screen.
        /// </summary>
        private void AccService_OnClickMove()
        {
            if (NavService.SelectedPage == typeof(PinSearchResults))
            {
                MoveCurrPageToQueue();
                LoadPins();
                this.StateHasChanged();
            }
        }
        /// <summary>
        /// Flags only the pins in the current page slice (at most PageSize of them) and saves each
        /// one individually; pins on other pages are untouched.
        /// </summary>
        private void MoveCurrPageToQueue()
        {
            foreach (var pin in PagedPinsList)
            {
                pin.IsQueued = true;
                Db.PinMgr.UpdatePin(pin);
            }
        }
        private void NavService_OnUpdatePage()
        {
            LoadPins();
            StateHasChanged();
        }
        /// <summary>
        /// Re-reads the whole list for the current board, account and task type, so every reload
        /// reflects changes made anywhere else.
        /// </summary>
        private void LoadPins()
        {
                Pins =  Db.PinMgr.GetPins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, DBGlobals.TaskType.PinSearchBot);
                Classes.Globals.TotalCounts = Pins.Count;
                NavService.NotifyPageChange();
                // For example, on page 3 of 3 with 101 pins, hiding one leaves 100 pins and 2
                // pages, so CurrentPage becomes 2; when no pins remain, the page number is left as
                // it is and the slice is empty.
                if (CurrentPage > TotalPages && TotalPages > 0)
                    CurrentPage = TotalPages;
                UpdatePagedData(); // IMPORTANT: Update pagination logic
        }

        /// <summary>
        /// Opens the pin's public page through the operating system's default handler; a blank id
        /// does nothing.
        /// </summary>
        public void OpenPinterestPin(string pinId)
        {
            if (string.IsNullOrWhiteSpace(pinId))
                return;

            var pinterestUrl = $"https://www.pinterest.com/pin/{pinId}/";
            Process.Start(new ProcessStartInfo(pinterestUrl) { UseShellExecute = true });
        }
        /// <summary>
        /// Flow: feature check, auto-post defaults, optional AI rewrites for PRO users, then one of
        /// the two post methods; the wait overlay is hidden in the finally block on every path.
        /// </summary>
        private async Task PinNow(VelvotiaModels.PinManager.Pin pin)
        {
            if (!await Classes.Globals.IsFeatureAllowed("PostPin", (int)DBGlobals.TaskType.PinSearchBot, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Classes.Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            LoadService.ShowWait(Classes.Globals.Lang.Term("pin.alert-postingPin"), Classes.Globals.Lang.Term("pin.pleaseWait"), false);
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;
          // Falls back to an empty AutoPost, so the reads below need no null check on the
          // auto-post itself.
          var autopost =  Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, DBGlobals.TaskType.PinSearchBot) ?? new VelvotiaModels.AutoPostManager.AutoPost();
            if (string.IsNullOrWhiteSpace(pin.Title))
            {
                pin.Title = autopost.Title ?? string.Empty;
            }
            var autoPostDescription = autopost.Description;
            // Trim removes the joining space when either part is empty; if the combined text
            // exceeds 500 characters, the pin's own description is dropped and only the auto-post
            // description is kept.
            var combinedDescription = (pin.Description + " " + autoPostDescription).Trim();
            if (combinedDescription.Length > 500)
            {
                pin.Description = autoPostDescription;
            }
            else
            {
                pin.Description = combinedDescription;
            }

            if (!string.IsNullOrWhiteSpace(autopost.Link))
            {
                // For example, "a,b,c" with _index 0 yields "a" and sets _index to 1, so the next
                // call yields "b"; taking the modulo of the current count keeps the index valid if
                // the list length changes.
                var links = autopost.Link.Split(',', StringSplitOptions.RemoveEmptyEntries);
                if (links.Length > 0)
                {
                    pin.Link = links[_index % links.Length];
                    _index = (_index + 1) % links.Length;
                }
                else
                {
                    pin.Link = string.Empty;
                }
            }
            else
            {
                pin.Link = string.Empty;
            }
            try
            {
                // Each AI step is independent, deducts credits and saves the pin only when it
                // succeeds, and leaves the previous value when it fails.
                if (AppState.UserLevel == AppState.MembershipLevel.PRO)
                {
                    var aiSettings = Db.AISettingsMgr.Get(account.Id, board.Id, DBGlobals.TaskType.AISettings);
                    if (aiSettings != null)
                    {

                        if (aiSettings.IsWriteTitle)
                        {
                            LoadService.ShowWait(Classes.Globals.Lang.Term("pin.alert-writingTitleUsingAi"), Classes.Globals.Lang.Term("pin.pleaseWait"), true);
                            var (Success, Title, CountedCredits) = await VelvotiaAIApi.ReWriteTitle(pin.Title, aiSettings.TextAIModel, LoadService.CancellationTokenSource.Token);
                            if (Success)
                            {
                                AppState.Credits -= CountedCredits;
                                pin.Title = Title;
                                Db.PinMgr.UpdatePin(pin);
                            }
                        }

                        if (aiSettings.IsWriteDes)
                        {
                            LoadService.ShowWait(Classes.Globals.Lang.Term("pin.alert-writingDescription"), Classes.Globals.Lang.Term("pin.pleaseWait"), true);
                            var (Success, Description, CountedCredits) = await VelvotiaAIApi.ReWriteDescription(pin.Description, aiSettings.TextAIModel, LoadService.CancellationTokenSource.Token);
                            if (Success)
                            {
                                AppState.Credits -= CountedCredits;
                                pin.Description = Description;
                                Db.PinMgr.UpdatePin(pin);
                            }
                        }

                        if (aiSettings.IsGenerateImg)
                        {
                            LoadService.ShowWait(Classes.Globals.Lang.Term("pin.alert-generatingUniqueImage"), Classes.Globals.Lang.Term("pin.pleaseWait"), true);
                            // A successful image goes to PostAIGeneratedImage and returns early,
                            // skipping PostPin; a failed one falls through to the normal post with
                            // the original image.
                            var (Success, ImageURL, CountedCredits) = await VelvotiaAIApi.AnalyzeAndCreateUniqueImage(pin.ImageUrl, aiSettings.ImageRatio, aiSettings.ImageStyle, aiSettings.ImageAIModel, LoadService.CancellationTokenSource.Token);
                            if (Success)
                            {
                                // Switches the overlay back to the posting message that has no
                                // cancel option, as in the first ShowWait call.
                                LoadService.ShowWait(Classes.Globals.Lang.Term("pin.alert-postingPin"), Classes.Globals.Lang.Term("pin.pleaseWait"), false);
                                AppState.Credits -= CountedCredits;
                                pin.ImageUrl = ImageURL;
                                Db.PinMgr.UpdatePin(pin);
                                await PostAIGeneratedImage(pin, account, board, aiSettings);
                                return;
                            }
                        }
                    }
                }

                await PostPin(pin, account, board);
            }
            finally
            {
                // Also runs on the early return after the image post and on exceptions, so the
                // overlay is not left open.
                LoadService.HideWait();
            }

        }
        /// <summary>
        /// Hides the pin before posting so it leaves the list whatever the outcome; on success it
        /// is marked posted, on failure it is marked as an error with the detail. Both paths save a
        /// report with the error flag set accordingly, alert the user and reload.
        /// </summary>
        private async Task PostPin(VelvotiaModels.PinManager.Pin pin, VelvotiaModels.AccountManager.Account account, VelvotiaModels.BoardManager.Board board)
        {
            pin.IsHide = true;
            var (Success, Detail) = await Pinterest.PostPin(pin, account, board);

            if (Success)
            {
                pin.PostedOn = DateTime.Now;
                pin.IsPosted = true;
                Db.PinMgr.UpdatePin(pin);
                Db.ReportMgr.SaveReport(Detail, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.PinSearchBot, false, pin.Id);
                await InvokeService.ShowAlert(Classes.Globals.Lang.Term("pin.alert-success"), Classes.Globals.Lang.Term("pin.alert-pinPosted"), "success");
                LoadPins();
            }
            else
            {
                pin.IsError = true;
                pin.ErrorName = Detail;
                Db.PinMgr.UpdatePin(pin);
                Db.ReportMgr.SaveReport(Detail, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.PinSearchBot, true, pin.Id);
                await InvokeService.ShowAlert(Classes.Globals.Lang.Term("pin.alert-error"), "Pin has not been posted due to " + Detail, "error");
                LoadPins();
            }
        }
        /// <summary>
        /// Mirrors PostPin, but uploads the generated image through PostImage using the pin's own
        /// fields, and files the report under the PostImage task type.
        /// </summary>
        private async Task PostAIGeneratedImage(VelvotiaModels.PinManager.Pin pin, VelvotiaModels.AccountManager.Account account,
            VelvotiaModels.BoardManager.Board board, VelvotiaModels.AISettingsManager.AISettings aiSettings)
        {
            pin.IsHide = true;
            var (Success, Detail) = await Pinterest.PostImage(pin.Title, pin.Description, pin.Link, pin.ImageUrl, account, board);
            if (Success)
            {
                pin.PostedOn = DateTime.Now;
                pin.IsPosted = true;
                Db.PinMgr.UpdatePin(pin);
                Db.ReportMgr.SaveReport(Detail, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.PostImage, false, pin.Id);
                await InvokeService.ShowAlert(Classes.Globals.Lang.Term("pin.alert-success"), Classes.Globals.Lang.Term("pin.alert-pinPosted"), "success");
                LoadPins();
            }
            else
            {
                pin.IsError = true;
                pin.ErrorName = Detail;
                Db.PinMgr.UpdatePin(pin);
                Db.ReportMgr.SaveReport(Detail, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.PostImage, true, pin.Id);
                await InvokeService.ShowAlert(Classes.Globals.Lang.Term("pin.alert-error"), "Pin has not been posted due to " + Detail, "error");
                LoadPins();
            }
        }
        /// <summary>
        /// Flags the pin as queued, saves it, reloads the list and alerts the user.
        /// </summary>
        private async Task AddToQueue(VelvotiaModels.PinManager.Pin pin)
        {
            //Code to move to Queue
            pin.IsQueued = true;
            Db.PinMgr.UpdatePin(pin);
            LoadPins();
            await InvokeService.ShowAlert("Moved", "Moved to Queue", "Success");
        }
        private async Task ShowScheduledModal(VelvotiaModels.PinManager.Pin pin)
        {
            _selectedPin = pin;
            ScheduledFor = DateTime.Now.AddDays(1);
            await InvokeService.ShowModal("scheduleModal");

            // Short pause so the modal's markup exists before focus is moved into it.
            await Task.Delay(50);
            if (_scheduleSelectedPinModalRef !=null)
            {
                await _scheduleSelectedPinModalRef.Value.FocusAsync();
            }
        }
        private void ValidateFutureDate(ChangeEventArgs e)
        {
            // Unparsable or past input resets ScheduledFor to one minute from now; a valid future
            // value is not assigned by this method.
            if (!DateTime.TryParse(e.Value?.ToString(), out DateTime enteredTime) || enteredTime <= DateTime.Now)
            {
                // If the date is in the past, reset it to 1 minute from now
                ScheduledFor = DateTime.Now.AddMinutes(1);
            }
        }
        private async Task SchedulePin()
        {
            // Checked again here because the chosen time may have passed while the modal was open;
            // on failure the modal stays open.
            if (ScheduledFor <= DateTime.Now)
            {
                await InvokeService.ShowAlert(Classes.Globals.Lang.Term("pin.alert-warning"), Classes.Globals.Lang.Term("pin.alert-selectFuturetime"), "info");
                return;
            }

            await InvokeService.HideModal("scheduleModal");

            _selectedPin.IsSchedule = true;
            _selectedPin.ScheduleFor = ScheduledFor;
            Db.PinMgr.UpdatePin(_selectedPin);
            LoadPins();
            // Replaced with a blank pin so that a later schedule cannot reuse this one by
            // accident.
            _selectedPin = new VelvotiaModels.PinManager.Pin();
        }
        private async Task cancelSchedulePin()
        {
            await InvokeService.HideModal("scheduleModal");
        }
        private async Task HandleScheduleModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await SchedulePin();
            }
            else if (e.Key == "Escape")
            {
                await cancelSchedulePin();
            }
        }

        /// <summary>
        /// Deletion is a soft hide through IsHide; the UpdatePin result is returned, and
        /// ConfirmDeletePin treats a value above 0 as success.
        /// </summary>
        private int DeletePin(VelvotiaModels.PinManager.Pin pin)
        {
            pin.IsHide = true;
            return Db.PinMgr.UpdatePin(pin);
        }
        public async Task  ShowDeletePinModal(VelvotiaModels.PinManager.Pin pin)
        {
            _selectedPin = pin;
            await InvokeService.ShowModal("deletePinModal");

            await Task.Delay(50);
            if (_deleteSelectedPinModalRef != null)
            {
                await _deleteSelectedPinModalRef.Value.FocusAsync();
            }
        }
        private async Task ConfirmDeletePin()
        {

            // The feature check runs before the modal is hidden, so a user who is refused sees the
            // alert with the modal still open.
            if (!await Classes.Globals.IsFeatureAllowed("DeletePin", (int)DBGlobals.TaskType.PinSearchBot, AppState, Db))
            {
                await InvokeService.ShowAlert(Classes.Globals.Lang.Term("pin.main-alert-warning"), Classes.Globals.Lang.Term("pin.main-alert-thisFeatureNotAllowed"), "info");
                return;
            }
            await InvokeService.HideModal("deletePinModal");
            if (_selectedPin == null)
                return;

            if (DeletePin(_selectedPin) > 0)
            {
                await InvokeService.ShowAlert(Classes.Globals.Lang.Term("pin.alert-success"), Classes.Globals.Lang.Term("pin.alert-pinDeleted"), "success");
                LoadPins();
            }
            else
            {
                await InvokeService.ShowAlert(Classes.Globals.Lang.Term("pin.alert-error"), Classes.Globals.Lang.Term("pin.alert-failedToDeletePin"), "error");
            }

            // Cleared so that a repeated Enter after completion hits the null guard above instead
            // of hiding the same pin again.
            _selectedPin = null;
        }
        private async Task CancelDeletePin()
        {
            await InvokeService.HideModal("deletePinModal");
            _selectedPin = null;
        }
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" )
            {
                await ConfirmDeletePin();
            }
            else if (e.Key == "Escape" )
            {
                await CancelDeletePin();
            }
        }
        /// <summary>
        /// Async void because it is an event handler. Each call cancels the previous 300 ms wait,
        /// so a burst of board changes reloads only once for the last id; ids of 0 or below and the
        /// board already loaded are ignored. LoadPins reads the board from AccService, not from
        /// newBoardId.
        /// </summary>
        private async void HandleBoardChanged(int newBoardId)
        {
            refreshCancellation?.Cancel();
            refreshCancellation = new CancellationTokenSource();

            try
            {
                // A newer event cancels this wait and ends up in the TaskCanceledException catch
                // below.
                await Task.Delay(300, refreshCancellation.Token);

                if (currentBoardId != newBoardId && newBoardId > 0)
                {
                    currentBoardId = newBoardId;
                    LoadPins();
                    StateHasChanged();
                }
            }
            catch (TaskCanceledException)
            {
                // Ignore cancelled events
            }
            catch (Exception ex)
            {
                await InvokeService.ShowAlert(Classes.Globals.Lang.Term("pin.alert-error"), $"Failed to load pins: {ex.Message}", "error");
            }
        }
        /// <summary>
        /// Removes the four subscriptions made in OnInitialized, so the services stop calling back
        /// into a removed component.
        /// </summary>
        public void Dispose()
        {
            NavService.OnClearRecords -= NavService_OnUpdatePage;
            AccService.OnClickMove -= this.AccService_OnClickMove;
            AccService.OnBoardChanged -= HandleBoardChanged;
            AccService.OnRefreshRecords -= HandlePageRefresh;
        }
        #endregion

        // 3. UI Trigger
        private async Task StartEditing(VelvotiaModels.PinManager.Pin pin, string fieldName, string currentValue)
        {
            // Set UI state
            _editingPinId = pin.Id;
            _editingField = fieldName;
            _editingFieldValue = currentValue ?? ""; // Handle nulls

            // Force render so the input box exists in the DOM
            StateHasChanged();

            // Give the browser 1 cycle to render the input, then focus it
            await Task.Yield();
            // Uses the element reference captured during the render forced above; focusing before
            // that render would target an input that does not exist yet.
            await InvokeService.EditingInputRef(_editingInputRef);
        }

        // 4. Key Handling (Enter to Save, Esc to Cancel)
        private void OnFieldKeyDown(KeyboardEventArgs e, VelvotiaModels.PinManager.Pin pin)
        {
            // Escape only clears _editingPinId; the stale _editingFieldValue is harmless because
            // StartEditing overwrites it.
            if (e.Key == "Enter")
            {
                SaveField(pin);
            }
            else if (e.Key == "Escape")
            {
                // Cancel edit without saving
                _editingPinId = null;
                StateHasChanged();
            }
        }

        // 5. Save Logic (Dynamic)
        private void SaveField(VelvotiaModels.PinManager.Pin pin)
        {
            // Saves only for the row being edited, so a key event from another row does nothing.
            if (_editingPinId != pin.Id) return;

            // The new value is compared with Title, Description and Link together, so a value
            // equal to any of them is treated as unchanged; empty or whitespace-only input is
            // never saved.
            var newValue = _editingFieldValue?.Trim();

            // Check if value actually changed
            if (!string.IsNullOrEmpty(newValue) &&
                (newValue != pin.Title && newValue != pin.Description && newValue != pin.Link))
            {
                // Dynamically assign the new value based on which field was being edited
                switch (_editingField)
                {
                    case "Title": pin.Title = newValue; break;
                    case "Description": pin.Description = newValue; break;
                    case "Link": pin.Link = newValue; break;
                }

                Db.PinMgr.UpdatePin(pin);
            }

            // Edit mode ends whether or not anything was saved.
            _editingPinId = null;
            StateHasChanged();
        }
        private void UpdatePagedData()
        {
            // For example, page 3 with 50 per page skips 100 pins and takes up to 50, so the last
            // page may hold fewer.
            PagedPinsList = Pins
                .Skip((CurrentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();
        }

        // Navigation Methods
        private void PreviousPage()
        {
            // Stops at page 1.
            if (CurrentPage > 1)
            {
                CurrentPage--;
                UpdatePagedData();
            }
        }

        private void NextPage()
        {
            // Stops at the last page; with an empty list TotalPages is 0, so this never advances.
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                UpdatePagedData();
            }
        }

        private void GoToPage(int page)
        {
            // Page numbers outside 1..TotalPages are ignored without an error.
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Unsubscribes through Dispose first, then asks the page script to hide any tooltips that
        /// are still visible.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            await JSRuntime.InvokeVoidAsync("hideAllTooltips"); // Clean up on exit
        }

        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

    }
