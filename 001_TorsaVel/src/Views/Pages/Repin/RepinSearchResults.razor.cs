/*
 * Shows the repin pins stored for the selected account and board as a paged list, with inline
 * description editing and per-pin actions to post now, queue or hide. LoadPins pulls the full list
 * from Db.PinMgr into Pins, and UpdatePagedData slices the current page into PagedPinsList, which
 * BuildRenderTree draws. Every action that writes a pin then reloads, so the list, totals and page
 * number stay in step. Service events subscribed in OnInitialized trigger reloads from outside and
 * are removed again in Dispose. Bootstrap tooltips and modals are driven through JavaScript
 * interop and InvokeService, and the render tree is built by hand, with one region per helper.
 */
using FocusEventArgs = Microsoft.AspNetCore.Components.Web.FocusEventArgs;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using VelvotiaModels;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.DBGlobals;
using static VelvotiaModels.PinManager;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorsaVel.Views.Pages.Repin
{
    using Pin = VelvotiaModels.PinManager.Pin;

    /// <summary>
    /// Implements both IDisposable and IAsyncDisposable. DisposeAsync calls Dispose, so event
    /// unsubscription happens on either path, and the async path also hides open tooltips.
    /// </summary>
    public class RepinSearchResults : ComponentBase, IDisposable, IAsyncDisposable
    {
        [Inject] private TorsaVel.Update.Updater Updater { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; }
        [Inject] private Pinterest Pinterest { get; set; }
        [Inject] private LoginMgr LoginMgr { get; set; }
        [Inject] private AppState AppState { get; set; } = null!;
        [Inject] private LoadingService LoadService { get; set; }
        [Inject] private TaskRunnerService TaskRunnerService { get; set; }
        [Inject] private IFileSaver FileSaver {  get; set; }
        [Inject] private NavigationService NavService { get; set; }
        [Inject] private AccountService AccService { get; set; }
        [Inject] private NavigationManager Navigator { get; set; }
        [Inject] private InvokeService InvokeService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] DBManager Db { get; set; }
        /// <summary>
        /// Full list for the current account, board and Repin task type, as last loaded. Its Count
        /// drives TotalPages and the pager totals.
        /// </summary>
        public List<Pin>? Pins { get; set; } = new List<Pin>();
        /// <summary>
        /// The slice of Pins shown on CurrentPage. Only UpdatePagedData rebuilds it, so it goes
        /// stale if Pins changes without that call.
        /// </summary>
        public List<Pin>? PagedPinsList { get; set; } = new List<Pin>();
        /// <summary>
        /// The pin targeted by the delete confirmation modal. It is set when the modal opens and
        /// cleared once the delete is confirmed or cancelled.
        /// </summary>
        private Pin _selectedRepin = new();
        // Pagination Parameters
        private string _editingField = "";
        /// <summary>
        /// _editingField names the pin field being edited ("Title", "Description" or "Link").
        /// _editingFieldValue holds the text bound to the edit box until SaveField writes it.
        /// </summary>
        private string _editingFieldValue = "";
        /// <summary>
        /// 1-based index of the page shown. The navigation methods keep it within 1..TotalPages,
        /// and LoadPins clamps it when the list shrinks.
        /// </summary>
        private int CurrentPage = 1;
        private int _pageSize = 50;

        /// <summary>
        /// Captured reference to the delete modal's root div, used to move keyboard focus into the
        /// modal once it opens.
        /// </summary>
        public ElementReference? _deletePinModalRef;
        /// <summary>
        /// Changing the page size returns to page 1 and re-slices at once, since the old page
        /// number may not exist under the new size.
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
        /// Rounds up so a partial last page counts: 120 pins at 50 per page gives Ceiling(2.4) = 3
        /// pages, and an empty list gives 0.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)Pins.Count / PageSize);


        /// <summary>
        /// Subscribes to the service events before the first load. Each handler is removed again in
        /// Dispose, so the services stop calling into this component once it is gone.
        /// </summary>
        protected override void OnInitialized()
        {
            NavService.OnClearRecords += NavService_OnUpdatePage;
            AccService.OnClickMove += AccService_OnClickMove;
            AccService.OnRefreshRecords += HandlePageRefresh;

            LoadPins();
        }
        /// <summary>
        /// Tooltip markup only exists after the first render, so the JavaScript initializer runs
        /// once then; later renders don't reinitialize.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }
        /// <summary>
        /// Reloads on an outside refresh request. StateHasChanged is needed because the call comes
        /// from a service event, not from a UI event of this component.
        /// </summary>
        private void HandlePageRefresh()
        {
            LoadPins();
            StateHasChanged();
        }
        /// <summary>
        /// The move event is shared by several pages, so it only acts when this page is the one
        /// selected. It queues just the pins on the visible page, not all of Pins, and then
        /// reloads.
        /// </summary>
        private void AccService_OnClickMove()
        {
            if (NavService.SelectedPage == typeof(RepinSearchResults))
            {
                MoveCurrPageToQueue();
                LoadPins();
                StateHasChanged();
            }
        }
        /// <summary>
        /// Marks and persists each pin of the current page one at a time. The caller must reload
        /// afterwards, because this loop does not change PagedPinsList.
        /// </summary>
        private void MoveCurrPageToQueue()
        {
            foreach (var item in PagedPinsList)
            {
                item.IsQueued = true;
                Db.PinMgr.UpdatePin(item);
            }
        }

        /// <summary>
        /// Reloads after the navigation service clears records, so the page reflects what is now
        /// stored.
        /// </summary>
        private void NavService_OnUpdatePage()
        {
            LoadPins();
            StateHasChanged();
        }

        /// <summary>
        /// Requires AccService.CurrentBoard and SelectedAccount to be set, since both are
        /// dereferenced. After replacing Pins, it publishes the count to Globals.TotalCounts and
        /// pulls CurrentPage back if the list shrank below it. For example, 101 pins on page 3 of 3
        /// minus one deleted pin leaves 2 pages, so the page becomes 2. With zero pins, CurrentPage
        /// is left as is. It then re-slices and notifies the navigation service.
        /// </summary>
        private void LoadPins()
        {
            Pins = Db.PinMgr.GetPins(AccService.CurrentBoard!.Id, AccService.SelectedAccount!.Id, TaskType.Repin);
            Globals.TotalCounts = Pins.Count;
            if (CurrentPage > TotalPages && TotalPages > 0)
                CurrentPage = TotalPages;
            UpdatePagedData();
            NavService.NotifyPageChange();
        }

        /// <summary>
        /// Opens the pin's page in the system's default browser through shell execute. Blank ids
        /// are ignored.
        /// </summary>
        public void OpenPinterestPin(string pinId)
        {
            if (string.IsNullOrWhiteSpace(pinId)) return;

            var url = $"https://www.pinterest.com/pin/{pinId}/";
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// Posts one pin immediately. It first checks the SavePin feature allowance for one use and
        /// shows the upgrade popup instead when refused. The auto-post settings for the current
        /// board and account supply an attribution text, appended to the description, and a
        /// comma-separated list of links that rotates across calls.
        /// </summary>
        private async Task RepinNow(Pin pin)
        {
            bool isAllowed = await Globals.IsFeatureAllowed(
                "SavePin",
                1,
                AppState,
                Db
            );
            if (!isAllowed)
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }
            LoadService.ShowWait(Globals.Lang.Term("pin.alert-postingPin"), Globals.Lang.Term("pin.pleaseWait"), false);
            // When no auto-post settings are stored, a default AutoPost is used, so the code below
            // can still read its Description and Link.
            var autoPost = Db.AutoPostMgr.GetAutoPost(AccService.CurrentBoard!.Id, AccService.SelectedAccount!.Id, TaskType.Repin) ?? new AutoPost();
            string repinnedAttribution = autoPost.Description;
            // Appends the attribution after the existing description. If the joined text exceeds
            // 500 characters, the description is replaced by the attribution alone rather than
            // cut. For example, a 480-character description plus a 30-character attribution gives
            // 511 characters, so only the attribution is kept.
            string combinedText = (pin.Description + " " + repinnedAttribution).Trim();
            if (combinedText.Length > 500)
            {
                pin.Description = repinnedAttribution;
            }
            else
            {
                pin.Description = combinedText;
            }

            if (!string.IsNullOrWhiteSpace(autoPost.Link))
            {
                // Links rotate round-robin through _index, which lives on the component and so
                // advances across repins: with "a,b,c", successive repins get a, b, c, a. Taking
                // the index modulo the current count keeps it in range if the list got shorter
                // since the last call. Empty entries are dropped, so a value of only commas clears
                // the link.
                var links = autoPost.Link.Split([','], StringSplitOptions.RemoveEmptyEntries);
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
                // The pin is marked posted, hidden and typed as a repin before the call, so the
                // same object is both posted and then saved. On failure only IsPosted is reverted;
                // PostedOn, IsHide and Type keep these values.
                pin.PostedOn = DateTime.Now;
                pin.IsPosted = true;
                pin.IsHide = true;
                pin.Type = TaskType.Repin;
                // Item1 reports success. Item2 carries the message used for the report entry and,
                // on failure, for the pin's error name.
                var res = await Pinterest!.PostRepin(pin, AccService.SelectedAccount!, AccService.CurrentBoard!);
                if (res.Item1)
                {
                    Db.PinMgr.UpdatePin(pin);
                    LoadPins();
                    // The boolean after the task type is passed as false here and as true on the
                    // failure path below.
                    Db.ReportMgr.SaveReport(res.Item2, AccService.SelectedAccount!.Id, AccService.CurrentBoard!.Id, AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount!.LastName, AccService.CurrentBoard.BoardName, TaskType.Repin, false, pin.Id);
                    await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinPosted"), "success");
                }
                else
                {
                    // Failure records the error on the pin, persists it and writes a report before
                    // reloading, so the stored error is in place when the list is refreshed.
                    pin.IsError = true;
                    pin.ErrorName = res.Item2;
                    pin.IsPosted = false;
                    Db.PinMgr.UpdatePin(pin);
                    Db.ReportMgr.SaveReport(res.Item2, AccService.SelectedAccount!.Id, AccService.CurrentBoard!.Id, AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount!.LastName, AccService.CurrentBoard.BoardName, TaskType.Repin, true, pin.Id);
                    LoadPins();

                    await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), Globals.Lang.Term("pin.alert-pinNotPosted")+ res.Item2, "error");
                }
            }
            finally
            {
                // Hides the wait overlay whether posting succeeded, failed or threw.
                LoadService.HideWait();
            }
        }
        /// <summary>
        /// Queues a single pin, persists it and reloads so the list and totals reflect the change.
        /// </summary>
        private async Task AddToQueue(Pin pin)
        {
            pin.IsQueued = true;
            Db.PinMgr.UpdatePin(pin);
            LoadPins();
            await InvokeService.ShowAlert("Moved", "Moved to Queue", "Success");
        }
        /// <summary>
        /// Remembers the pin, opens the modal, waits briefly and then focuses the modal element so
        /// that Enter and Escape reach HandleDeleteModalKeyDown. The focus step is skipped if the
        /// reference has not been captured yet.
        /// </summary>
        public async Task ShowDeleteRepinModal(Pin pin)
        {
            _selectedRepin = pin;
            await InvokeService.ShowModal("deleteRepinModal");
            await Task.Delay(50);
            if (_deletePinModalRef.HasValue)
                await _deletePinModalRef.Value.FocusAsync();
        }

        /// <summary>
        /// Deletion is a soft delete: the pin is flagged hidden and saved, and UpdatePin's return
        /// value is passed back. ConfirmDeleteRepin treats any value above zero as success.
        /// </summary>
        private int DeletePin(Pin pin)
        {
            pin.IsHide = true;
            return Db.PinMgr.UpdatePin(pin);
        }

        /// <summary>
        /// Hides the modal first, then deletes the remembered pin and reports the result, reloading
        /// only on success. The selection is cleared either way, so a later confirm has nothing to
        /// act on.
        /// </summary>
        private async Task ConfirmDeleteRepin()
        {
            await InvokeService.HideModal("deleteRepinModal");
            if (_selectedRepin == null)
                return;
            if (DeletePin(_selectedRepin) > 0)
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinDeleted"), "success");
                LoadPins();
            }
            else
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), Globals.Lang.Term("pin.alert-failedToDeletePin"), "error");
            }

            _selectedRepin = null;
        }

        /// <summary>
        /// Closes the modal and drops the selection without touching the pin. Used by the close
        /// button, the No button and Escape.
        /// </summary>
        private async Task CancelDeleteRepin()
        {
            await InvokeService.HideModal("deleteRepinModal");
            _selectedRepin = null;
        }

        /// <summary>
        /// Keyboard shortcuts for the delete modal: Enter confirms and Escape cancels. Other keys
        /// are ignored.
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

        // --- Inline edit tracking ---
        private int? _editingPinId = null;
        /// <summary>
        /// _editingPinId, declared above, marks the pin whose field is being edited and is null
        /// when none is. _index is the rotation position in the auto-post link list used by
        /// RepinNow and is not tied to any one pin.
        /// </summary>
        private int _index = 0;
        /// <summary>
        /// Reference to the textarea rendered while editing. It is captured during rendering and
        /// handed to InvokeService to focus it.
        /// </summary>
        private ElementReference _editingInputRef;

        /// <summary>
        /// Switches a pin into edit mode, then yields so the renderer can draw the textarea and
        /// capture _editingInputRef before it is passed to InvokeService. Without the yield, the
        /// reference might not yet point at the new element. A null current value starts as an
        /// empty string.
        /// </summary>
        private async Task StartEditing(Pin pin, string fieldName, string currentValue)
        {
            _editingPinId = pin.Id;
            _editingField = fieldName;
            _editingFieldValue = currentValue ?? "";
            StateHasChanged();
            await Task.Yield();
            await InvokeService.EditingInputRef(_editingInputRef);
        }

        /// <summary>
        /// Enter commits through SaveField. Escape leaves edit mode without saving, so the typed
        /// text is discarded.
        /// </summary>
        private void OnFieldKeyDown(KeyboardEventArgs e, Pin pin)
        {
            if (e.Key == "Enter") { SaveField(pin); return; }
            if (e.Key == "Escape") { _editingPinId = null; StateHasChanged(); }
        }

        /// <summary>
        /// Ignores calls for any pin other than the one being edited, which also stops a blur after
        /// Enter from saving twice. The trimmed value is written to the field named by
        /// _editingField and persisted only when it is non-empty and differs from the pin's current
        /// Title, Description and Link; otherwise nothing is stored. Edit mode ends in every case.
        /// </summary>
        private void SaveField(Pin pin)
        {
            if (_editingPinId != pin.Id) return;
            var newValue = _editingFieldValue?.Trim();
            if (!string.IsNullOrEmpty(newValue)
                && newValue != pin.Title
                && newValue != pin.Description
                && newValue != pin.Link)
            {
                switch (_editingField)
                {
                    case "Title": pin.Title = newValue; break;
                    case "Description": pin.Description = newValue; break;
                    case "Link": pin.Link = newValue; break;
                }
                Db.PinMgr.UpdatePin(pin);
            }
            _editingPinId = null;
            StateHasChanged();
        }

        /// <summary>
        /// Skips the earlier pages and takes up to PageSize items. On page 3 at size 50 it skips
        /// 100, so 120 pins yield items 101 to 120.
        /// </summary>
        private void UpdatePagedData()
        {
            PagedPinsList = Pins.Skip((CurrentPage - 1) * PageSize)
                .Take(PageSize)
                .ToList();
        }

        #region Navigation

        /// <summary>
        /// The navigation methods change CurrentPage only within 1..TotalPages and re-slice after
        /// each change. Out-of-range requests do nothing.
        /// </summary>
        private void PreviousPage()
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                UpdatePagedData();
            }
        }

        private void NextPage()
        {
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Used by the numbered pager buttons. A page outside 1..TotalPages is ignored, which
        /// includes every page when the list is empty.
        /// </summary>
        private void GoToPage(int page)
        {
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                UpdatePagedData();
            }
        }

        #endregion



        /// <summary>
        /// Removes the same three handlers that OnInitialized added.
        /// </summary>
        public void Dispose()
        {
            NavService.OnClearRecords -= NavService_OnUpdatePage;
            AccService.OnClickMove -= AccService_OnClickMove;
            AccService.OnRefreshRecords -= HandlePageRefresh;
        }

        /// <summary>
        /// Unsubscribes, then hides any tooltip still shown so none remains on screen after the
        /// page is removed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Called before each pin action so open tooltips don't linger over elements about to be
        /// re-rendered; callers fire it without awaiting.
        /// </summary>
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        #region Rendering

        /// <summary>
        /// Whether pins exist is judged on the full Pins list, while the items drawn come from
        /// PagedPinsList. The pager appears only when there are pins. The delete modal is always
        /// emitted, so InvokeService can open it by id.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            bool hasPins = Pins != null && Pins.Any();

            // Sequence numbers are fixed literals per source position, which the renderer's
            // diffing relies on. Each helper wraps its output in a region, so it can number from 0
            // without clashing with these.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "middle-sec middle-sec-main scrollable");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row justify-content-between");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md-12");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "scroll-sec");
            if (hasPins)
            {
                foreach (var pin in PagedPinsList)
                {
                    RenderPinItem(builder, pin);
                }
            }
            else
            {
                RenderEmptyState(builder);
            }
            builder.CloseElement();

            if (hasPins)
            {
                RenderPager(builder);
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(10, "\r\n");
            RenderDeleteModal(builder);
        }

        /// <summary>
        /// Renders one pin card: the image opens the pin page, and the description switches between
        /// plain text and an edit textarea. Below come the added-on date, the link and three action
        /// buttons. Each lambda captures its own pin, so the handlers act on that card's pin.
        /// </summary>
        private void RenderPinItem(RenderTreeBuilder builder, Pin pin)
        {
            builder.OpenRegion(11);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");

            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "src", pin.ImageUrl);
            builder.AddAttribute(4, "class", "search-img mx-auto");
            builder.AddAttribute(5, "alt", "image");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPinterestPin(pin.PinId)));
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "search-result-sec w-100");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "search-result-con");

            // Description
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "mb-2 search-con");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "search-title");
            builder.AddContent(15, Globals.Lang.Term("pin.description"));
            builder.CloseElement();

            // Only the pin and field under edit get the textarea; every other card shows plain
            // text.
            if (_editingPinId == pin.Id && _editingField == "Description")
            {
                builder.OpenElement(16, "textarea");
                builder.AddAttribute(17, "class", "form-control search-con");
                builder.AddAttribute(18, "rows", "5");
                builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnFieldKeyDown(e, pin)));
                // Leaving the textarea saves, the same as pressing Enter.
                builder.AddAttribute(20, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => SaveField(pin)));
                // Value and oninput form a manual two-way binding to _editingFieldValue.
                // SetUpdatesAttributeName tells the renderer that the input event updates value,
                // so typed text is not overwritten while typing.
                builder.AddAttribute(21, "value", BindConverter.FormatValue(_editingFieldValue));
                builder.AddAttribute(22, "oninput", EventCallback.Factory.CreateBinder(this, value => _editingFieldValue = value, _editingFieldValue));
                builder.SetUpdatesAttributeName("value");
                builder.AddElementReferenceCapture(23, element => _editingInputRef = element);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "search-con");
                builder.AddAttribute(26, "style", "cursor:pointer;");
                // Clicking the text hides tooltips and starts editing; both tasks are started
                // without awaiting.
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _ = HideTooltips();
                    _ = StartEditing(pin, "Description", pin.Description);
                }));
                builder.AddAttribute(28, "data-bs-toggle", "tooltip");
                builder.AddAttribute(29, "data-bs-placement", "right");
                builder.AddAttribute(30, "data-bs-title", Globals.Lang.Term("main.clickToEdit"));
                // An empty description shows the click-to-edit prompt, so there is still something
                // to click.
                builder.AddContent(31, string.IsNullOrEmpty(pin.Description) ? Globals.Lang.Term("main.clickToEdit") : pin.Description);
                builder.AddMarkupContent(32, " <img src=\"images/edit.png\" width=\"25\">");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Added on
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "mb-0 search-con");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "search-title");
            builder.AddContent(37, Globals.Lang.Term("pin.addedon"));
            builder.CloseElement();
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "search-con");
            builder.AddContent(40, pin.CollectedOn.ToString("MMM dd, yyyy"));
            builder.CloseElement();
            builder.CloseElement();

            // Link
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "mb-0 search-con");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "search-con");
            builder.AddAttribute(45, "style", "cursor:pointer;");
            builder.OpenElement(46, "a");
            builder.AddAttribute(47, "href", "#");
            builder.AddContent(48, pin.Link);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Actions
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "d-flex gap-1 mt-2 align-items-center flex-wrap");

            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "btn btn-theme-3 btn-width-200");
            // This handler awaits RepinNow, so the event completes only after posting. The queue
            // and delete handlers below start their tasks without awaiting.
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                _ = HideTooltips();
                await RepinNow(pin);
            }));
            builder.AddAttribute(54, "data-bs-toggle", "tooltip");
            builder.AddAttribute(55, "data-bs-placement", "right");
            builder.AddAttribute(56, "data-bs-title", Globals.Lang.Term("pin.repinNow"));
            builder.AddMarkupContent(57, "<img src=\"images/pinicon.png\" width=\"22\" alt=\"image\">  ");
            builder.AddContent(58, Globals.Lang.Term("pin.repinNow"));
            builder.CloseElement();

            builder.OpenElement(59, "button");
            builder.AddAttribute(60, "class", "btn btn-theme-3 btn-width-200");
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _ = HideTooltips();
                _ = AddToQueue(pin);
            }));
            builder.AddAttribute(62, "data-bs-toggle", "tooltip");
            builder.AddAttribute(63, "data-bs-placement", "right");
            builder.AddAttribute(64, "data-bs-title", Globals.Lang.Term("pin.addToQueue"));
            builder.AddMarkupContent(65, "<img src=\"images/addicon.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(66, Globals.Lang.Term("pin.addToQueue"));
            builder.CloseElement();

            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "class", "btn btn-theme-2 btn-width-200");
            builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _ = HideTooltips();
                _ = ShowDeleteRepinModal(pin);
            }));
            builder.AddAttribute(70, "data-bs-toggle", "tooltip");
            builder.AddAttribute(71, "data-bs-placement", "right");
            builder.AddAttribute(72, "data-bs-title", Globals.Lang.Term("pin.delete"));
            builder.AddMarkupContent(73, "<img src=\"images/bin.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(74, Globals.Lang.Term("pin.delete"));
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Shown in place of the cards when the full list is empty.
        /// </summary>
        private void RenderEmptyState(RenderTreeBuilder builder)
        {
            builder.OpenRegion(12);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row justify-content-between");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-12 text-center my-5");
            builder.AddMarkupContent(6, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\">\r\n");
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "text-muted");
            builder.AddAttribute(9, "style", "font-size: 24px;");
            builder.AddContent(10, Globals.Lang.Term("pin.noResultRepin"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the entry-range label, the previous and next buttons, and the numbered page
        /// buttons.
        /// </summary>
        private void RenderPager(RenderTreeBuilder builder)
        {
            builder.OpenRegion(13);

            // Range for the label: page 3 at size 50 with 120 pins shows 101 to 120, with the last
            // entry capped by Pins.Count.
            int firstEntry = (CurrentPage - 1) * PageSize + 1;
            int lastEntry = Math.Min(CurrentPage * PageSize, Pins.Count);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");

            builder.OpenElement(2, "div");
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "showing-tb-no fw-500");
            builder.AddContent(5, $"Showing {firstEntry} to {lastEntry} of {Pins.Count} entries");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "paging-sec");

            builder.OpenElement(8, "button");
            // The disabled class only styles the button; PreviousPage itself refuses to go below
            // page 1.
            builder.AddAttribute(9, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
            builder.AddContent(11, Globals.Lang.Term("button.previous"));
            builder.CloseElement();

            // Up to three pages, every number is shown. Beyond that the pager shows the first
            // page, a window of the current page and its neighbours clipped to 2..TotalPages-1,
            // and the last page, with a non-clickable ellipsis on either side where needed. With
            // 10 pages, page 5 gives 1 … 4 5 6 … 10, page 2 gives 1 2 3 … 10, and page 10 gives 1
            // … 9 10.
            if (TotalPages <= 3)
            {
                for (int i = 1; i <= TotalPages; i++)
                {
                    // Copies the loop variable so each button's lambda keeps its own page number.
                    int pageNumber = i;
                    builder.OpenElement(12, "button");
                    builder.AddAttribute(13, "class", "btn " + (CurrentPage == pageNumber ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNumber)));
                    builder.AddContent(15, pageNumber);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(1)));
                builder.AddContent(19, "1");
                builder.CloseElement();

                if (CurrentPage > 2)
                {
                    builder.AddMarkupContent(20, "<button class=\"btn btn-page-dis\">...</button>");
                }

                for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                {
                    int pageNumber = i;
                    builder.OpenElement(21, "button");
                    builder.AddAttribute(22, "class", "btn " + (CurrentPage == pageNumber ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNumber)));
                    builder.AddContent(24, pageNumber);
                    builder.CloseElement();
                }

                if (CurrentPage < TotalPages - 1)
                {
                    builder.AddMarkupContent(25, "<button class=\"btn btn-page-dis\">...</button>");
                }

                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                builder.AddContent(29, TotalPages);
                builder.CloseElement();
            }

            builder.OpenElement(30, "button");
            // As with the previous button, the disabled class is only styling; NextPage itself
            // stops at TotalPages.
            builder.AddAttribute(31, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            builder.AddContent(33, Globals.Lang.Term("button.next"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// The modal's id is the one passed to ShowModal and HideModal. Its tabindex of -1 lets the
        /// div take the focus that ShowDeleteRepinModal moves to it, so the key handler fires.
        /// </summary>
        private void RenderDeleteModal(RenderTreeBuilder builder)
        {
            builder.OpenRegion(14);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "deleteRepinModal");
            builder.AddAttribute(2, "class", "modal fade");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "role", "dialog");
            builder.AddAttribute(5, "aria-hidden", "true");
            builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            builder.AddElementReferenceCapture(7, element => _deletePinModalRef = element);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-content");

            // Header
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "modal-header py-1");
            builder.AddMarkupContent(14, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">\r\n");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "data-bs-dismiss", "modal");
            builder.AddAttribute(19, "aria-label", "Close");
            // Close and No both cancel through CancelDeleteRepin as well as Bootstrap's own
            // data-bs-dismiss; only Yes deletes.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteRepin));
            builder.AddMarkupContent(21, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();

            // Body
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "modal-body");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(26, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">\r\n");
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "mb-0 modal-para");
            builder.AddContent(29, Globals.Lang.Term("pin.doYouWantToDeleteThisRepin"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Footer
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "modal-footer text-end");
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(35, "data-bs-dismiss", "modal");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteRepin));
            builder.AddContent(37, Globals.Lang.Term("pin.no"));
            builder.CloseElement();
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "class", "btn btn-yes m-0");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteRepin));
            builder.AddContent(42, Globals.Lang.Term("pin.yes"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        #endregion
    }
}
