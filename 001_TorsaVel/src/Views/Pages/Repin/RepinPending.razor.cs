/*
 * Runs the page listing queued repin tasks for the current board and account: the user can post a
 * pin at once, edit its title, description or link inline, hide it after a confirmation modal, and
 * page through the list. LoadQueuedPins is the shared refresh path. It reads the queue from Db,
 * clamps the current page, rebuilds the visible slice and notifies NavService. It runs on init, on
 * NavService's OnClearRecords event, and after each post or delete. QueuedPins holds the whole
 * queue, and PagedPinsList holds the slice selected by CurrentPage and PageSize.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.PinManager;
using System.Diagnostics;

namespace TorsaVel.Views.Pages.Repin
{
    public partial class RepinPending : IAsyncDisposable
    {
        #region Injections
        [Inject] private Updater Updater { get; set; } = default!;
        [Inject] private HttpClient HttpClient { get; set; } = default!;
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; } = default!;
        [Inject] private Pinterest Pinterest { get; set; } = default!;
        [Inject] private LoginMgr LoginMgr { get; set; } = default!;
        [Inject] private AppState AppState { get; set; } = default!;
        [Inject] private LoadingService LoadService { get; set; } = default!;
        [Inject] private TaskRunnerService TaskRunnerService { get; set; } = default!;
        [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; } = default!;
        [Inject] private NavigationService NavService { get; set; } = default!;
        [Inject] private AccountService AccService { get; set; } = default!;
        [Inject] private NavigationManager Navigator { get; set; } = default!;
        [Inject] private InvokeService InvokeService { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private DBManager Db { get; set; } = default!;
        #endregion

        #region Public Variables
        /// <summary>
        /// Full queue from the database; the rendered rows come from PagedPinsList, which
        /// UpdatePagedData rebuilds from this list.
        /// </summary>
        public List<PinManager.Pin> QueuedPins { get; set; } = new();
        public List<PinManager.Pin> PagedPinsList { get; set; } = new();
        #endregion

        #region Private Variables
        /// <summary>
        /// Inline edit state: a non-null _editingPinId means an edit is open, and _editingField
        /// selects which property SaveField writes.
        /// </summary>
        private string _editingField = "";
        private string _editingFieldValue = "";
        private PinManager.Pin _selectedRepin = new PinManager.Pin();
        private int? _editingPinId;
        #endregion

        private PinManager.Pin _rePinToDelete = null;
        /// <summary>
        /// When set, this element gets focus shortly after the delete modal opens.
        /// </summary>
        public ElementReference? _deletePinModalRef;
        /// <summary>
        /// Position in the autopost link rotation; it persists across RepinNow calls for the life
        /// of this page instance.
        /// </summary>
        private int _index = 0;
        private int CurrentPage = 1;
        private int _pageSize = 50;
        /// <summary>
        /// Changing the page size jumps back to page 1 and rebuilds the slice, so the old page
        /// number can't point past the end.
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
        /// Rounds up, so 101 pins at 50 per page gives 3 pages; an empty queue gives 0.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)QueuedPins.Count / PageSize);
        private ElementReference _editingInputRef;

        protected override void OnInitialized()
        {
            // This subscription is removed in DisposeAsync; without that, the service would keep
            // calling into a disposed page.
            NavService.OnClearRecords += NavService_OnUpdatePage;
            LoadQueuedPins();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Tooltips are wired only once, after the first render, when the DOM elements
                // exist.
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }
        private void NavService_OnUpdatePage()
        {
            LoadQueuedPins();
            StateHasChanged();
        }

        private void LoadQueuedPins()
        {
            QueuedPins = Db.PinMgr.GetQueuedPins(
                    AccService.CurrentBoard.Id,
                    AccService.SelectedAccount.Id,
                    DBGlobals.TaskType.Repin
                );
            // Publishes the queue size through the shared Globals.TotalCounts.
            Globals.TotalCounts = QueuedPins.Count;

            // If the queue shrank, for example from 3 pages to 2 while on page 3, this moves to
            // the last page; with 0 pages CurrentPage is kept and the slice is empty.
            if (CurrentPage > TotalPages && TotalPages > 0)
                CurrentPage = TotalPages;
            UpdatePagedData();
            NavService.NotifyPageChange();
        }

        public void OpenPinterestPin(string pinId)
        {
            // A blank ID opens nothing; otherwise the pin's web page opens with the OS default
            // handler via shell execute.
            if (string.IsNullOrWhiteSpace(pinId)) return;

            var url = $"https://www.pinterest.com/pin/{pinId}/";

            var psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };

            Process.Start(psi);
        }

        private async Task RepinNow(PinManager.Pin pin)
        {
            // The feature gate runs before the wait overlay is shown, so a blocked user sees only
            // the upgrade popup.
            if (!await Globals.IsFeatureAllowed("SavePin", 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }
            LoadService.ShowWait(Globals.Lang.Term("pin.alert-postingPin"), Globals.Lang.Term("pin.pleaseWait"));

            // Uses the board and account's autopost settings, or an empty object when none exist.
            var autoPost = Db.AutoPostMgr.GetAutoPost(
                    AccService.CurrentBoard.Id,
                    AccService.SelectedAccount.Id,
                    DBGlobals.TaskType.Repin
                ) ?? new();
            string description = autoPost.Description;

            // Appends the autopost text to the pin's own description; for example, 480 plus 30
            // characters gives 511, which is over 500, so only the autopost text is kept.
            var finalDescription = $"{pin.Description} {description}".Trim();

            if (finalDescription.Length > 500)
            {
                // Too long → use only autopost description
                pin.Description = description;
            }
            else
            {
                // Fits → combine both
                pin.Description = finalDescription;
            }

            // Links are comma-separated and used round-robin: with "a,b,c", successive posts get
            // a, b, c, a. If the link count changes, the index is reduced modulo the new length,
            // so index 2 with two links picks the first link.
            if (!string.IsNullOrWhiteSpace(autoPost.Link))
            {
                var links = autoPost.Link
                                .Split(',', StringSplitOptions.RemoveEmptyEntries);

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

                // These flags are set on the object before posting. On failure only IsPosted is
                // reverted, so the pin stays hidden and gains the error details.
                pin.PostedOn = DateTime.Now;
                pin.IsPosted = true;
                pin.IsHide = true;
                pin.Type = DBGlobals.TaskType.Repin;
                var (success, res) = await Pinterest.PostRepin(pin, AccService.SelectedAccount, AccService.CurrentBoard);

                if (success)
                {
                    // Success persists the pin, refreshes the list and writes a report with its
                    // error flag false.
                    Db.PinMgr.UpdatePin(pin);
                    LoadQueuedPins();
                    Db.ReportMgr.SaveReport(
                            res,
                            AccService.SelectedAccount.Id,
                            AccService.CurrentBoard.Id,
                            $"{AccService.SelectedAccount.FirstName} {AccService.SelectedAccount.LastName}",
                            AccService.CurrentBoard.BoardName, DBGlobals.TaskType.Repin, false,
                            pin.Id
                        );
                    await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinPosted"), "success");
                }
                else
                {
                    // Failure stores the returned message as ErrorName and writes a report with
                    // its error flag true.
                    pin.IsError = true;
                    pin.ErrorName = res;
                    pin.IsPosted = false;
                    Db.PinMgr.UpdatePin(pin);
                    Db.ReportMgr.SaveReport(
                            res,
                            AccService.SelectedAccount.Id,
                            AccService.CurrentBoard.Id,
                            $"{AccService.SelectedAccount.FirstName} {AccService.SelectedAccount.LastName}",
                            AccService.CurrentBoard.BoardName, DBGlobals.TaskType.Repin, true,
                            pin.Id
                        );
                    LoadQueuedPins();
                    await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), Globals.Lang.Term("pin.alert-pinNotPosted") + res, "error");
                }
            }
            finally
            {
                // The overlay is hidden even if posting throws; the exception itself still
                // propagates.
                LoadService.HideWait();
            }
        }

        /// <summary>
        /// Deletion is a soft hide through UpdatePin; ConfirmDeleteRepin treats a result above 0 as
        /// success.
        /// </summary>
        private int DeletePin(PinManager.Pin pin)
        {
            pin.IsHide = true;
            return Db.PinMgr.UpdatePin(pin);
        }


        // ===========================================================
        // EDITING
        // ===========================================================

        private async Task StartEditing(PinManager.Pin pin, string fieldName, string currentValue)
        {
            _editingPinId = pin.Id;
            _editingField = fieldName;
            _editingFieldValue = currentValue ?? "";
            // Re-renders and yields so the input exists before InvokeService is asked to focus it.
            StateHasChanged();
            await Task.Yield();
            await InvokeService.EditingInputRef(_editingInputRef);
        }

        private void OnFieldKeyDown(KeyboardEventArgs e, PinManager.Pin pin)
        {
            // Enter saves the edit; Escape closes it without writing anything.
            if (e.Key == "Enter")
                SaveField(pin);
            else if (e.Key == "Escape")
            {
                _editingPinId = null;
                StateHasChanged();
            }
        }

        private void SaveField(PinManager.Pin pin)
        {
            // Ignores saves for a pin other than the one currently being edited.
            if (_editingPinId != pin.Id) return;

            var newValue = _editingFieldValue?.Trim();
            // A blank value is not saved, and neither is a value equal to the pin's current title,
            // description or link.
            if (!string.IsNullOrEmpty(newValue) && newValue != pin.Title && newValue != pin.Description && newValue != pin.Link)
            {
                switch (_editingField)
                {
                    case "Title": pin.Title = newValue; break;
                    case "Description": pin.Description = newValue; break;
                    case "Link": pin.Link = newValue; break;
                }

                Db.PinMgr.UpdatePin(pin);
            }

            // The edit closes whether or not anything was saved.
            _editingPinId = null;
            StateHasChanged();
        }

        // DELETION

        public async Task ShowDeleteRepinModal(PinManager.Pin pin)
        {
            // Remembers the pin for ConfirmDeleteRepin, then waits 50 ms after showing the modal
            // before moving focus into it.
            _selectedRepin = pin;
            await InvokeService.ShowModal("deletePendingRepinModal");

            await Task.Delay(50);

            if (_deletePinModalRef != null)
                await _deletePinModalRef.Value.FocusAsync();
        }

        private async Task ConfirmDeleteRepin()
        {
            await InvokeService.HideModal("deletePendingRepinModal");
            // Returns when no pin is selected, such as after a cancel has cleared the selection.
            if (_selectedRepin == null) return;

            if (DeletePin(_selectedRepin) > 0)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinDeleted"), "success");
                LoadQueuedPins();
            }
            else
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), Globals.Lang.Term("pin.alert-failedToDeletePin"), "error");
            }
            // The selection is cleared after either outcome, so a repeated Enter does nothing.
            _selectedRepin = null;
        }

        private async Task CancelDeleteRepin()
        {
            await InvokeService.HideModal("deletePendingRepinModal");
            _selectedRepin = null;
        }

        /// <summary>
        /// Enter confirms the delete and Escape cancels it.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await ConfirmDeleteRepin();
            }
            else if (e.Key == "Escape")
            {
                await CancelDeleteRepin();
            }
        }

        // PAGINATION -----------------------------

        private void UpdatePagedData()
        {
            // Page 2 at size 50 skips 50 pins and takes the next 50; a partial last page returns
            // fewer.
            PagedPinsList = QueuedPins
                            .Skip((CurrentPage - 1) * PageSize)
                            .Take(PageSize)
                            .ToList();

        }

        private void PreviousPage()
        {
            // Stays on page 1 rather than going below it.
            if (CurrentPage > 1)
            {
                CurrentPage--;
                UpdatePagedData();
            }
        }

        private void NextPage()
        {
            // Won't move past the last page; with an empty queue TotalPages is 0, so nothing
            // happens.
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                UpdatePagedData();
            }
        }

        private void GoToPage(int page)
        {
            // Page numbers outside 1..TotalPages are ignored and the current slice is kept.
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                UpdatePagedData();
            }
        }


        public async ValueTask DisposeAsync()
        {
            // Unsubscribes first, then closes any tooltips still showing.
            NavService.OnClearRecords -= NavService_OnUpdatePage;
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }
    }
}
