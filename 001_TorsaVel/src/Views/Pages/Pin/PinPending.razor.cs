/*
 * Lists the queued pins for the current board and selected account, pages them, lets the user edit
 * a pin's title, description or link inline, hide a pin through a confirmation modal, and post a
 * single pin. Loading always goes through LoadQueuedPins, which reads from Db.PinMgr, updates
 * Globals.TotalCounts, rebuilds the current page slice and notifies NavService. Posting starts in
 * PinNow, which fills the pin from auto-post settings and may run AI rewrites for PRO users. It
 * then hands off to PostPin or PostAIGeneratedImage, and both save the outcome, write a report,
 * show an alert and reload the list. The OnClearRecords subscription made in OnInitialized is
 * removed again in DisposeAsync.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json.Linq;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.AISettingsManager;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.BoardManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.PinManager;
using System.Diagnostics;
using System.Net.Http.Headers;
using static TorsaVel.Classes.AppState;


namespace TorsaVel.Views.Pages.Pin
{
    using Pin = VelvotiaModels.PinManager.Pin;

    public partial class PinPending : ComponentBase, IAsyncDisposable
    {
        [Inject] private Updater? Updater { get; set; }
        [Inject] private HttpClient HttpClient { get; set; } = default!;
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; } = default!;
        [Inject] private Pinterest Pinterest { get; set; } = default!;
        [Inject] private LoginMgr LoginMgr {  get; set; } = default!;
        [Inject] private AppState AppState { get; set; } = default!;
        [Inject] private LoadingService LoadService { get; set; } = default!;
        [Inject] private TaskRunnerService TaskRunnerService { get; set; } = default!;
        [Inject] private IFileSaver FileSaver { get; set; } = default!;
        [Inject] private NavigationService NavService { get; set; } = default!;
        [Inject] private AccountService AccService { get; set; } = default!;
        [Inject] private NavigationManager Navigator { get; set; } = default!;
        [Inject] private InvokeService InvokeService { get; set;} = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private DBManager Db { get; set; } = default!;


        /// <summary>
        /// QueuedPins holds every queued pin, while PagedPinsList is the slice shown on the current
        /// page; the two only agree after UpdatePagedData has run.
        /// </summary>
        public List<Pin> QueuedPins { get; set; } = new();
        public List<Pin> PagedPinsList { get; set; } = new();


        /// <summary>
        /// Loads the pins before the first render and subscribes to OnClearRecords; DisposeAsync
        /// must undo the subscription, or the event keeps calling into a disposed component.
        /// </summary>
        protected override void OnInitialized()
        {
            LoadQueuedPins();

            NavService.OnClearRecords += NavService_OnUpdatePage;
        }

        #region Tooltips
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Runs only on the first render, so elements that appear later, such as rows on
                // another page, are not covered by this call.
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }
        #endregion Tooltips

        /// <summary>
        /// Raised by NavService rather than by a UI event, so StateHasChanged is needed to make the
        /// reloaded list render.
        /// </summary>
        private void NavService_OnUpdatePage()
        {
            LoadQueuedPins();
            StateHasChanged();
        }


        /** Load  Queued Pins **/
        private void LoadQueuedPins()
        {
            // Reads pins for both the current board and the selected account, so both must be set
            // before this runs.
            this.QueuedPins = Db.PinMgr.GetQueuedPins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, DBGlobals.TaskType.MULTI_URLS);

            Globals.TotalCounts = QueuedPins.Count;
            // CurrentPage is kept across reloads, unless it is now past the last page.
            if (CurrentPage > TotalPages && TotalPages > 0)
                CurrentPage = TotalPages;
            // Runs after the clamp so the slice matches. Example: 120 pins at 50 per page while on
            // page 3; a delete leaves 100, so TotalPages becomes 2, CurrentPage becomes 2, and the
            // slice skips 50 and takes 50. With no pins TotalPages is 0, CurrentPage is left
            // alone, and the slice is empty.
            UpdatePagedData();
            NavService.NotifyPageChange();
        }


        /// <summary>
        /// To open PinterestPin on browser;
        /// </summary>
        /// <param name="pinId"></param>
        public void OpenPinterestPin(string pinId)
        {
            if (string.IsNullOrWhiteSpace(pinId))
                return;

            // UseShellExecute lets the operating system open the URL in the default browser
            // instead of treating it as an executable path.
            Process.Start(new ProcessStartInfo
            {
                FileName = $"https://www.pinterest.com/pin/{pinId}/",
                UseShellExecute = true
            });
        }

        /// <summary>
        /// A rotation cursor into the auto-post link list. It is a field, so the rotation carries
        /// over between PinNow calls for the lifetime of this component.
        /// </summary>
        int _index = 0;
        private async Task PinNow(Pin pin)
        {
            // The feature check runs before the wait overlay appears; if it fails, only the
            // upgrade popup is shown and the pin is left untouched.
            if (!await Globals.IsFeatureAllowed("PostPin", 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            LoadService.ShowWait(Globals.Lang.Term("pin.alert-postingPin"), Globals.Lang.Term("pin.alert-pleaseWaiting"), false);
            Account account = AccService.SelectedAccount;
            Board board = AccService.CurrentBoard;
            // When no auto-post record exists, a new AutoPost is used so that the fallbacks below
            // still run.
            AutoPost autoPost = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, DBGlobals.TaskType.MULTI_URLS) ?? new AutoPost();

            //if title is empty add autoPost title
            if (string.IsNullOrWhiteSpace(pin.Title))
            {
                pin.Title = autoPost.Title ?? string.Empty;
            }

            //if total length of added description and autopost description is less than 500 chars then add autopost description as well.
            var autoDesc = autoPost.Description;
            // A null autoDesc adds nothing, and Trim drops the joining space. Example: a
            // 5-character pin text plus a 498-character autoDesc gives 504, so the pin's own text
            // is replaced by autoDesc alone.
            var totalDesc = (pin.Description + " " + autoDesc).Trim();
            if (totalDesc.Length > 500)
                pin.Description = autoDesc;
            else 
                pin.Description = totalDesc;

            //if auto-post link is added then rotate links.
            if(!string.IsNullOrWhiteSpace(autoPost.Link))
            {
                // Entries are split on commas but not trimmed. Example: "a,b,c" with _index 0
                // gives a, then b, then c, then a again. The modulo keeps the cursor valid if the
                // list shrinks: _index 2 with two links picks index 0.
                var links = autoPost.Link.Split(',', StringSplitOptions.RemoveEmptyEntries);
                if(links.Length > 0)
                {
                    pin.Link = links[_index % links.Length];
                    _index = (_index + 1) % links.Length;
                }
                else
                    pin.Link = string.Empty;
            }
            else
                pin.Link = string.Empty;

            // The finally block hides the overlay on every exit, including the early return after
            // an AI image post and any exception or cancellation from the AI calls.
            try
            {
                // AI steps run only for PRO users and only when settings exist under the
                // PIN_PENDING task type, not MULTI_URLS.
                if (AppState.UserLevel == MembershipLevel.PRO)
                {
                    AISettings? aiSettings = Db.AISettingsMgr.Get(account.Id, board.Id, DBGlobals.TaskType.PIN_PENDING);

                    if (aiSettings != null)
                    {
                        if (aiSettings.IsWriteTitle)
                        {
                            LoadService.ShowWait(Globals.Lang.Term("pin.alert-writingTitleUsingAi"), Globals.Lang.Term("pin.alert-pleaseWait"), true);
                            // On success the credits are deducted locally and the pin is saved at
                            // once, so the rewrite survives even if a later step or the post
                            // fails. On failure the original title is kept and the step is skipped
                            // without an alert.
                            var result = await VelvotiaAIApi.ReWriteTitle(pin.Title, aiSettings.TextAIModel, LoadService.CancellationTokenSource.Token);
                            if (result.success)
                            {
                                AppState.Credits -= result.credits;
                                pin.Title = result.response;
                                Db.PinMgr.UpdatePin(pin);
                            }
                        }

                        if (aiSettings.IsWriteDes)
                        {
                            LoadService.ShowWait(Globals.Lang.Term("pin.alert-writingDescription"), Globals.Lang.Term("pin.alert-pleaseWait"), true);
                            // Rewrites the description after it has been merged with the auto-post
                            // text above.
                            var result = await VelvotiaAIApi.ReWriteDescription(pin.Description, aiSettings.TextAIModel, LoadService.CancellationTokenSource.Token);
                            if (result.success)
                            {
                                AppState.Credits -= result.credits;
                                pin.Description = result.response;
                                Db.PinMgr.UpdatePin(pin);
                            }
                        }

                        if (aiSettings.IsGenerateImg)
                        {
                            LoadService.ShowWait(Globals.Lang.Term("pin.alert-generatingUniqueImage"), Globals.Lang.Term("pin.alert-pleaseWait"), true);
                            // A successful image posts through PostAIGeneratedImage and returns
                            // without calling PostPin. A failed one falls through to PostPin with
                            // the original ImageUrl.
                            var result = await VelvotiaAIApi.AnalyzeAndCreateUniqueImage(pin.ImageUrl, aiSettings.ImageRatio, aiSettings.ImageStyle, aiSettings.ImageAIModel, LoadService.CancellationTokenSource.Token);
                            if (result.success)
                            {
                                AppState.Credits -= result.credits;
                                pin.ImageUrl = result.response;
                                Db.PinMgr.UpdatePin(pin);
                                await PostAIGeneratedImage(pin, account, board, aiSettings);
                                return;
                            }
                        }
                    }
                }
                // Reached for non-PRO users, when no AI settings exist, or when image generation
                // did not succeed.
                await PostPin(pin, account, board);
            }
            finally
            {
                LoadService.HideWait();
            }

        }

        private async Task PostPin(Pin pin, Account account, Board board)
        {
            // IsHide is set before the request and saved in both outcomes; DeletePin uses this
            // same flag to hide a pin.
            pin.IsHide = true;

            (bool success, string message) response = await Pinterest.PostPin(pin, account, board);
            if (response.success)
            {
                pin.PostedOn = DateTime.Now;
                pin.IsPosted = true;
                Db.PinMgr.UpdatePin(pin);
                // The report's error flag is false here and true in the failure branch. The
                // account name is built as "FirstName LastName".
                Db.ReportMgr.SaveReport(response.message, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.MULTI_URLS, false, pin.Id);
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinPosted"), "success");
                LoadQueuedPins();
            }
            else
            {
                pin.IsError = true;
                pin.ErrorName = response.message;
                Db.PinMgr.UpdatePin(pin);
                Db.ReportMgr.SaveReport(response.message, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.MULTI_URLS, true, pin.Id);
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), Globals.Lang.Term("pin.alert-pinNotPosted") + response.message, "error");
                // The list is reloaded after both outcomes, so the page reflects the saved flags.
                LoadQueuedPins();
            }
        }

        /// <summary>
        /// Follows the same flow as PostPin but sends title, description, link and image URL
        /// separately through PostImage, and reports under AI_GENERATED_IMAGE_POST.
        /// </summary>
        private async Task PostAIGeneratedImage(Pin pin, Account account, Board board, AISettings aiSettings)
        {
            pin.IsHide = true;
            (bool success, string message) response = await Pinterest.PostImage(pin.Title, pin.Description, pin.Link, pin.ImageUrl, account, board);
            if (response.success)
            {
                pin.PostedOn = DateTime.Now;
                pin.IsPosted = true;
                Db.PinMgr.UpdatePin(pin);
                Db.ReportMgr.SaveReport(response.message, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.AI_GENERATED_IMAGE_POST, false, pin.Id);

                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinPosted"), "success");
                LoadQueuedPins();
            }
            else
            {
                pin.IsError = true;
                pin.ErrorName = response.message;
                Db.PinMgr.UpdatePin(pin);
                Db.ReportMgr.SaveReport(response.message, account.Id, board.Id, account.FirstName + " " + account.LastName, board.BoardName, DBGlobals.TaskType.AI_GENERATED_IMAGE_POST, true, pin.Id);
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), Globals.Lang.Term("pin.alert-pinNotPosted") + response.message, "error");
                LoadQueuedPins();
            }
        }

        #region Variables
        /// <summary>
        /// Only one field of one pin is edited at a time; a null _editingPinId means no edit is in
        /// progress.
        /// </summary>
        private int? _editingPinId = null;
        private ElementReference _editingInputRef;
        private string _editingField = "";
        private string _editingFieldValue = "";
        #endregion Variables

        #region Functions
        /// <summary>
        /// StateHasChanged followed by Task.Yield gives the renderer a chance to draw the edit
        /// input, so _editingInputRef refers to it before it is handed to InvokeService.
        /// </summary>
        private async Task StartEditing(Pin pin, string fieldName, string? currentValue)
        {
            _editingPinId = pin.Id;
            _editingField = fieldName;
            _editingFieldValue = currentValue ?? "";
            StateHasChanged();

            await Task.Yield();
            await InvokeService.EditingInputRef(_editingInputRef);
        }
        
        /// <summary>
        /// Enter saves, Escape ends editing without touching the pin, and every other key is
        /// ignored.
        /// </summary>
        private void OnFieldKeyDown(KeyboardEventArgs e, Pin pin)
        {
            if (e.Key == "Enter")
                SaveField(pin);
            else if (e.Key == "Escape")
            {
                _editingPinId = null;
                StateHasChanged();
            }
        }
        private void SaveField(Pin pin)
        {
            // Ignores the save if no edit is open or a different pin is being edited.
            if (_editingPinId != pin.Id) return;

            var newVal = _editingFieldValue?.Trim();
            // Empty or whitespace-only values are not saved, so a field cannot be cleared here. A
            // value equal to any of the pin's current title, description or link is also not
            // saved, for example a link identical to the title. An unknown field name still leads
            // to UpdatePin.
            if (!string.IsNullOrEmpty(newVal) && newVal != pin.Title
                && newVal != pin.Description && newVal != pin.Link)
            {
                switch (_editingField)
                {
                    case "Title":
                        pin.Title = newVal;
                        break;
                    case "Description":
                        pin.Description = newVal;
                        break;
                    case "Link":
                        pin.Link = newVal;
                        break;
                }
                Db.PinMgr.UpdatePin(pin);
            }

            // Edit mode closes whether or not anything was written.
            _editingPinId = null;
            StateHasChanged();
        }

        /// <summary>
        /// Hides the pin instead of removing the row; ConfirmDeletePin treats a result greater than
        /// zero as success.
        /// </summary>
        private int DeletePin(Pin pin)
        {
            pin.IsHide = true;
            return Db.PinMgr.UpdatePin(pin);
        }
        #endregion Functions

        #region Modal
        public ElementReference? _deleteSelectedPinModalRef;
        private Pin _selectedPin = new();

        public async Task ShowDeletePinModal(Pin pin)
        {
            _selectedPin = pin;
            await InvokeService.ShowModal("deletePendingPinModal");

            // The 50 ms wait lets the modal appear before focusing it, so HandleDeleteModalKeyDown
            // receives Enter and Escape.
            await Task.Delay(50);
            if (_deleteSelectedPinModalRef != null)
                await _deleteSelectedPinModalRef.Value.FocusAsync();
        }

        private async Task ConfirmDeletePin()
        {
            await InvokeService.HideModal("deletePendingPinModal");

            // _selectedPin is set to null after every confirm or cancel, so a repeated confirm,
            // such as a second Enter, stops here.
            if (_selectedPin == null) return;

            if (DeletePin(_selectedPin) > 0)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinDeleted"), "success");

                LoadQueuedPins();
            }
            else
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), Globals.Lang.Term("pin.alert-failedToDeletePin"), "error");

            _selectedPin = null;
        }

        private async Task CancelDeletePin()
        {
            await InvokeService.HideModal("deletePendingPinModal");
            _selectedPin = null;
        }

        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
                await ConfirmDeletePin();
            else if (e.Key == "Escape")
                await CancelDeletePin();
        }
        #endregion Modal

        #region Pagination
        /// <summary>
        /// Pages are numbered from 1 and hold 50 pins by default.
        /// </summary>
        private int _pageSize = 50;
        private int CurrentPage = 1;
        private int PageSize
        {
            get => _pageSize;
            // Any change of page size returns to page 1 and rebuilds the slice.
            set
            {
                _pageSize = value;
                CurrentPage = 1;
                UpdatePagedData();
            }
        }
        /// <summary>
        /// Rounds up: 101 pins at 50 per page gives 3 pages, and 0 pins gives 0 pages.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)QueuedPins.Count / PageSize);
        private void UpdatePagedData()
        {
            // Example: page 3 at size 50 skips 100 and takes up to 50; a page past the end yields
            // an empty list.
            PagedPinsList = QueuedPins
                .Skip((CurrentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();
        }
        
        private void PreviousPage()
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Out-of-range moves are ignored; with 0 pages, neither NextPage nor GoToPage changes
        /// anything.
        /// </summary>
        private void NextPage()
        {
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                UpdatePagedData();
            }
        }

        private void GoToPage(int page)
        {
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                UpdatePagedData();
            }
        }

        #endregion pagination


        #region Tooltips
        /// <summary>
        /// Unsubscribes the handler added in OnInitialized and hides any open tooltips so none stay
        /// on screen after the page is left.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            NavService.OnClearRecords -= NavService_OnUpdatePage;
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Makes the same hideAllTooltips call on demand, without unsubscribing.
        /// </summary>
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }
        #endregion Tooltips
    }
}
