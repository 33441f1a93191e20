/*
 * Shows the selected account and board's scheduled pins one page at a time, with inline editing of
 * the title, description and link, a post-now action and a delete confirmation dialog.
 * LoadScheduledPins reads the list from the database, publishes its count, keeps the current page
 * in range and slices it into PagedPinsList, which BuildRenderTree draws. The editing fields are
 * shared by StartEditing, OnFieldKeyDown, SaveField and the render code, so only one field of one
 * pin is in edit mode at a time. Posting goes through PinNowSchedule, which fills the pin from the
 * auto-post settings, may rewrite it with AI for PRO users, then hands off to PostPin or
 * PostAIGeneratedImage. Both record a report and reload the list. The page subscribes to
 * NavService.OnClearRecords in OnInitialized and unsubscribes in Dispose.
 */
using FocusEventArgs = Microsoft.AspNetCore.Components.Web.FocusEventArgs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static VelvotiaModels.DBGlobals;

namespace TorsaVel.Views.Pages.Pin;

/// <summary>
/// Implements both IDisposable and IAsyncDisposable; DisposeAsync calls Dispose and then closes
/// tooltips through JavaScript, so the event unsubscription also happens on the async disposal
/// path.
/// </summary>
public class PinSchedule : ComponentBase, IDisposable, IAsyncDisposable
{

    #region "Inject Services"
    /// <summary>
    /// Set by the dependency-injection container before OnInitialized runs, so the lifecycle and
    /// handler methods below can use these properties without null checks.
    /// </summary>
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
    #endregion

    /// <summary>
    /// Full result of the last load and the source for TotalPages, the pager and the "of N entries"
    /// label; PagedPinsList is only a slice of it.
    /// </summary>
    public List<PinManager.Pin> ScheduledPins { get; set; } = new List<PinManager.Pin>();
    /// <summary>
    /// Rebuilt only by UpdatePagedData; the render loop iterates this list, not ScheduledPins.
    /// </summary>
    public List<PinManager.Pin> PagedPinsList { get; set; } = new();

    /// <summary>
    /// Id of the pin whose field is in edit mode, or null when nothing is being edited; IsEditing
    /// pairs it with _editingField to pick the one field that renders as an input.
    /// </summary>
    private int? _editingPinId = null;
    /// <summary>
    /// Must match the strings passed to StartEditing and IsEditing and the case labels in SaveField
    /// exactly; any other value makes SaveField write nothing for that field.
    /// </summary>
    private string _editingField = ""; // "Title" | "Description" | "Link" | "SchduleFor"
    /// <summary>
    /// Holds the text typed into the open editor, updated on every input event by the binder in
    /// BuildRenderTree; SaveField trims it before writing.
    /// </summary>
    private string _editingFieldValue = "";
    /// <summary>
    /// Captured from the modal's root div during rendering and stays null until then;
    /// ShowDeleteSchedulePinModal focuses it so the modal's key handler receives Enter and Escape.
    /// </summary>
    public ElementReference? _deleteSelectedPinModalRef;
    /// <summary>
    /// Recaptured whenever an editor input or textarea is rendered; StartEditing passes it on only
    /// after yielding, so it refers to the newly rendered element.
    /// </summary>
    private ElementReference _editingInputRef;
    /// <summary>
    /// Round-robin cursor into the auto-post link list, kept for the life of this page instance;
    /// each Pin Now with links advances it by one, wrapping at the list length.
    /// </summary>
    private int _index;


    /// <summary>
    /// The pin awaiting delete confirmation; ShowDeleteSchedulePinModal sets it, and
    /// ConfirmDeleteSchedulePin and CancelDeleteSchedulePin set it back to null.
    /// </summary>
    PinManager.Pin _selectedPin = new PinManager.Pin();

    /// <summary>
    /// One-based page number; LoadScheduledPins and the paging methods keep it within 1..TotalPages
    /// whenever pins exist.
    /// </summary>
    private int CurrentPage = 1;
    private int _pageSize = 50;
    /// <summary>
    /// Changing the size sends the user back to page 1 and re-slices at once, because the old page
    /// number may be out of range for the new size.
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
    /// Rounds up so a partial last page counts: 120 pins at 50 per page gives 2.4, so 3 pages; an
    /// empty list gives 0.
    /// </summary>
    private int TotalPages => (int)Math.Ceiling((double)ScheduledPins.Count / PageSize);
    
    /// <summary>
    /// The subscription is paired with the unsubscribe in Dispose; the first load runs
    /// synchronously, so the first render already has pins to show.
    /// </summary>
    protected override void OnInitialized()
    {
        NavService.OnClearRecords += NavService_OnUpdatePage;
        LoadScheduledPins();
    }
   
    /// <summary>
    /// Tooltips are set up only after the first render, because the elements carrying
    /// data-bs-toggle exist in the DOM only from then on.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }

    /// <summary>
    /// Runs when NavService raises OnClearRecords, outside a normal render cycle, so
    /// StateHasChanged is needed to redraw with the reloaded list.
    /// </summary>
    private void NavService_OnUpdatePage()
    {
        LoadScheduledPins();
        StateHasChanged();
    }
    /// <summary>
    /// Called after every change that can alter the set of scheduled pins, so the count, page
    /// number and visible slice stay in step.
    /// </summary>
    private void LoadScheduledPins()
    {
        ScheduledPins =  Db.PinMgr.GetScheduledPins(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, TaskType.Pin);
        // Globals.TotalCounts is updated before NotifyPageChange below, so it already holds the
        // new count when that notification goes out.
        Globals.TotalCounts = ScheduledPins.Count;
        // Pulls the page back when the list shrinks: 101 pins on page 3 of 50, then one deletion
        // leaves 100 pins and 2 pages, so CurrentPage becomes 2; an empty list leaves the page
        // unchanged because TotalPages is 0.
        if (CurrentPage > TotalPages && TotalPages > 0)
            CurrentPage = TotalPages;
        UpdatePagedData();
        NavService.NotifyPageChange();
    }
    /// <summary>
    /// Marks the pin hidden, saves and reloads right away, without the confirmation dialog or the
    /// return-value check that ConfirmDeleteSchedulePin uses.
    /// </summary>
    private  void DeleteScheduledPin(PinManager.Pin pin)
    {
        pin.IsHide = true;
        Db.PinMgr.UpdatePin(pin);
        LoadScheduledPins();
    }

    /// <summary>
    /// Blank ids are ignored. UseShellExecute must be true for Process.Start to hand a URL to the
    /// system's default browser instead of trying to run it as a program.
    /// </summary>
    public void OpenPinterestPin(String pinId)
    {
        if (string.IsNullOrWhiteSpace(pinId))
            return;
        var url = $"https://www.pinterest.com/pin/{pinId}/";
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
    /// <summary>
    /// Checks the plan limit, fills the pin's title, description and link from the board's
    /// auto-post settings, optionally rewrites them with AI, then posts. The wait overlay stays up
    /// until the finally block hides it.
    /// </summary>
    private async Task PinNowSchedule(PinManager.Pin pin)
    {
        // Asks whether one more PostPin use is allowed; on refusal it shows the upgrade popup and
        // returns before the wait overlay is shown, so nothing needs hiding.
        bool canPost = await Globals.IsFeatureAllowed("PostPin", 1, AppState, Db);
        if (!canPost)
        {
            AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
            return;
        }
        LoadService.ShowWait(Globals.Lang.Term("pin.alert-postingPin"), Globals.Lang.Term("pin.pleaseWait"));
        var account = AccService.SelectedAccount;
        var board = AccService.CurrentBoard;
        // Falls back to an empty AutoPost so the Title, Description and Link reads below need no
        // null check on the object itself.
        var autopost = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, TaskType.Pin) ?? new AutoPostManager.AutoPost();
        // Only an empty or whitespace title is filled; a title the user already set is kept.
        if (string.IsNullOrWhiteSpace(pin.Title))
            pin.Title = autopost.Title ?? string.Empty;

        var autoDescription = autopost.Description;
        var pinDescriptionRaw = (pin.Description ?? string.Empty);
        // Joins the pin's own text and the auto-post text with a space and trims. Over 500
        // characters, only the auto-post text is kept: 480 + 1 + 30 = 511 characters, so the
        // description becomes just the 30-character auto-post text.
        var combinedDescription = $"{pinDescriptionRaw} {autoDescription}".Trim();
        if (combinedDescription.Length > 500)
            pin.Description = autoDescription;
        else
            pin.Description = combinedDescription;


        // The pin's own link is always replaced here, either by the next entry of the
        // comma-separated auto-post list or by an empty string.
        if (!string.IsNullOrWhiteSpace(autopost.Link))
        {
            // RemoveEmptyEntries drops blank items, and the modulo guards against a cursor left
            // over from a longer list. Example: "a,,b,c" with _index 4 gives [a,b,c], so 4 % 3 = 1
            // picks b and _index becomes 2.
            var links = autopost.Link.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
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
        // The finally block hides the wait overlay on every path out of the try, including the
        // early return after an AI image post and any exception from the AI or posting calls.
        try
        {
            // AI steps run only for PRO users who have AI settings for this account and board.
            // Each step is independent: when a call reports failure, the pin keeps its previous
            // value and the flow moves on.
            if (AppState.UserLevel == AppState.MembershipLevel.PRO)
            {
                var aiSettings = Db.AISettingsMgr.Get(account.Id, board.Id, TaskType.PinAi);
                if (aiSettings != null)
                {
                    if (aiSettings.IsWriteTitle)
                    {
                        LoadService.ShowWait(Globals.Lang.Term("pin.alert-writingTitleUsingAi"), Globals.Lang.Term("pin.pleaseWait"), true);
                        // Uses the token of LoadService's CancellationTokenSource, so cancelling
                        // that source can abort the call. Credits are deducted locally by the
                        // amount the call reports.
                        var (success, newTitle, creditsUsed) = await VelvotiaAIApi.ReWriteTitle(pin.Title, aiSettings.TextAIModel, LoadService.CancellationTokenSource.Token);
                        if (success)
                        {
                            AppState.Credits = AppState.Credits - creditsUsed;
                            pin.Title = newTitle;
                            // Saved right away, so the rewritten title stays stored even if a
                            // later step or the post fails.
                            Db.PinMgr.UpdatePin(pin);
                        }
                    }
                    if (aiSettings.IsWriteDes)
                    {
                        LoadService.ShowWait(Globals.Lang.Term("pin.alert-writingDescription"), Globals.Lang.Term("pin.pleaseWait"), true);
                        // Rewrites the description built above from the pin's text and the
                        // auto-post text, not the pin's original description.
                        var (success, newDescription, creditsUsed) = await VelvotiaAIApi.ReWriteDescription(pin.Description, aiSettings.TextAIModel, LoadService.CancellationTokenSource.Token);
                        if (success)
                        {
                            AppState.Credits = AppState.Credits - creditsUsed;
                            pin.Description = newDescription;
                            Db.PinMgr.UpdatePin(pin);
                        }
                    }
                    // On success the pin's ImageUrl is replaced by the generated image path and
                    // the pin is posted through PostAIGeneratedImage, which skips PostPin. On
                    // failure the flow falls through to PostPin with the original image.
                    if (aiSettings.IsGenerateImg)
                    {
                        LoadService.ShowWait(Globals.Lang.Term("pin.alert-generatingUniqueImage"), Globals.Lang.Term("pin.pleaseWait"), true);
                        var (success, imgPath, creditsUsed) = await VelvotiaAIApi.AnalyzeAndCreateUniqueImage(pin.ImageUrl, aiSettings.ImageRatio, aiSettings.ImageStyle, aiSettings.ImageAIModel, LoadService.CancellationTokenSource.Token);
                        if (success)
                        {
                            // Switches the overlay back to the posting message, without the extra
                            // flag the AI steps pass, before the upload starts.
                            LoadService.ShowWait(Globals.Lang.Term("pin.alert-postingPin"), Globals.Lang.Term("pin.pleaseWait"));
                            AppState.Credits = AppState.Credits - creditsUsed;
                            pin.ImageUrl = imgPath;
                            Db.PinMgr.UpdatePin(pin);
                            await PostAIGeneratedImage(pin, account, board,aiSettings);
                            return;
                        }
                    }
                }
            }
            // Reached for non-PRO users, when no AI settings exist, or when image generation is
            // off or fails.
            await PostPin(pin, account, board);
        }
        finally
        {
            LoadService.HideWait();
        }
    }
    /// <summary>
    /// IsHide is set before the post starts but saved only by one of the UpdatePin calls below.
    /// Success stamps local time, sets IsPosted and logs a report with the error flag false.
    /// Failure sets IsError and ErrorName and logs with the flag true. Both paths alert the user
    /// and reload.
    /// </summary>
    private async Task PostPin(PinManager.Pin pin, AccountManager.Account account, BoardManager.Board board)
    {
        pin.IsHide = true;
        var (success, message) = await Pinterest.PostPin(pin, account, board);
        if (success)
        {
            pin.PostedOn = DateTime.Now;
            pin.IsPosted = true;
            Db.PinMgr.UpdatePin(pin);
            Db.ReportMgr.SaveReport(message, account.Id, board.Id, $"{account.FirstName} {account.LastName}", board.BoardName, TaskType.Pin, false, pin.Id);
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinPosted"), "success");
            LoadScheduledPins();
        }
        else
        {
            pin.IsError = true;
            pin.ErrorName = message;
            Db.PinMgr.UpdatePin(pin);
            Db.ReportMgr.SaveReport(message, account.Id, board.Id, $"{account.FirstName} {account.LastName}", board.BoardName, TaskType.Pin, true, pin.Id);
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), $"Pin has not been posted due to {message}", "error");
            LoadScheduledPins();
        }
    }

    /// <summary>
    /// Same success and failure handling as PostPin. The differences are that it posts through
    /// Pinterest.PostImage using the pin's fields, where ImageUrl now holds the generated image
    /// path, and that it files reports as TaskType.AiImage.
    /// </summary>
    private async Task PostAIGeneratedImage(PinManager.Pin pin, AccountManager.Account account, BoardManager.Board board,AISettingsManager.AISettings aiSettings)
    {
        pin.IsHide = true;
        var (success, message) = await Pinterest.PostImage(pin.Title, pin.Description, pin.Link, pin.ImageUrl, account, board);
        if (success)
        {
            pin.PostedOn = DateTime.Now;
            pin.IsPosted = true;
            Db.PinMgr.UpdatePin(pin);
            Db.ReportMgr.SaveReport(message, account.Id, board.Id, $"{account.FirstName} {account.LastName}", board.BoardName, TaskType.AiImage, false, pin.Id);
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinPosted"), "success");
            LoadScheduledPins();
        }
        else
        {
            pin.IsError = true;
            pin.ErrorName = message;
            Db.PinMgr.UpdatePin(pin);
            Db.ReportMgr.SaveReport(message, account.Id, board.Id, $"{account.FirstName} {account.LastName}", board.BoardName, TaskType.AiImage, true, pin.Id);
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), $"Pin has not been posted due to {message}", "error");
            LoadScheduledPins();
        }
    }
    /// <summary>
    /// Removes the handler so NavService stops calling back into, and holding a reference to, this
    /// page after it is disposed.
    /// </summary>
    public void Dispose()
    {
        NavService.OnClearRecords -= NavService_OnUpdatePage;
    }
    /// <summary>
    /// Soft delete: sets IsHide and saves. The result of UpdatePin is returned unchanged, and
    /// ConfirmDeleteSchedulePin treats a value above zero as success.
    /// </summary>
    private int DeletePin(PinManager.Pin pin)
    {
        pin.IsHide = true;
        return Db.PinMgr.UpdatePin(pin);
    }
    /// <summary>
    /// Switches one field of one pin into edit mode, turning a null current value into "".
    /// Task.Yield lets the queued render run, so the editor element exists and _editingInputRef is
    /// captured before it is passed to InvokeService.EditingInputRef.
    /// </summary>
    private async Task StartEditing(PinManager.Pin pin, string fieldName, string currentValue)
    {
        _editingPinId = pin.Id;
        _editingField = fieldName;
        _editingFieldValue = currentValue ?? "";
        StateHasChanged();

        await Task.Yield();
        await InvokeService.EditingInputRef(_editingInputRef);
    }
    /// <summary>
    /// Enter saves, even in the description textarea. Escape leaves edit mode without writing.
    /// Other keys are ignored here.
    /// </summary>
    private void OnFieldKeyDown(KeyboardEventArgs e, PinManager.Pin pin)
    {
        if (e.Key == "Enter") SaveField(pin);
        else if (e.Key == "Escape") { _editingPinId = null; StateHasChanged(); }
    }
    /// <summary>
    /// The id guard makes a second save a no-op: after Enter clears _editingPinId, the blur fired
    /// as the editor disappears returns here without writing again. Empty or whitespace-only text
    /// leaves the pin unchanged.
    /// </summary>
    private void SaveField(PinManager.Pin pin)
    {
        if (_editingPinId != pin.Id) return;
        var val = _editingFieldValue?.Trim();
        if (!string.IsNullOrEmpty(val) && val != pin.Title && val != pin.Description && val != pin.Link)
        {
            switch (_editingField)
            {
                case "Title": pin.Title = val; break;
                case "Description": pin.Description = val; break;
                case "Link": pin.Link = val; break;
                // Parsed with DateTime.Parse under the current culture; text it cannot read throws
                // from here.
                case "SchduleFor": pin.ScheduleFor = DateTime.Parse(val); break;
            }
            Db.PinMgr.UpdatePin(pin);
        }
        // Edit mode is cleared whether or not anything was written, so the field always returns to
        // display form.
        _editingPinId = null;
        StateHasChanged();
    }
    /// <summary>
    /// Keeps the pin for the confirm handler and opens the modal. The 50 ms delay gives the modal
    /// time to appear before its root div (tabindex -1) takes focus, so Enter and Escape reach
    /// HandleDeleteModalKeyDown.
    /// </summary>
    public async Task ShowDeleteSchedulePinModal(PinManager.Pin pin)
    {
        _selectedPin = pin;
        await InvokeService.ShowModal("deletePinScheduleModal");
        await Task.Delay(50);
        if (_deleteSelectedPinModalRef != null)
            await _deleteSelectedPinModalRef.Value.FocusAsync();
    }
    /// <summary>
    /// Hides the modal before acting. The null guard makes a repeated confirm, such as Enter
    /// pressed twice, do nothing once the first one has cleared _selectedPin. Only a successful
    /// delete reloads the list.
    /// </summary>
    private async Task ConfirmDeleteSchedulePin()
    {
        await InvokeService.HideModal("deletePinScheduleModal");
        if (_selectedPin == null) return;
        if (DeletePin(_selectedPin) > 0)
        {
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-success"), Globals.Lang.Term("pin.alert-pinDeleted"), "success");
            LoadScheduledPins();
        }
        else
        {
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), Globals.Lang.Term("pin.alert-failedToDeletePin"), "error");
        }
        _selectedPin = null;
    }
    /// <summary>
    /// Used by the close button, the No button and Escape; clearing _selectedPin means a later
    /// confirm does nothing until a pin is chosen again.
    /// </summary>
    private async Task CancelDeleteSchedulePin()
    {
        await InvokeService.HideModal("deletePinScheduleModal");
        _selectedPin = null;
    }
    /// <summary>
    /// Bound to the modal's root div, so the keys work only while focus is inside the modal.
    /// </summary>
    private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
            await ConfirmDeleteSchedulePin();
        else if (e.Key == "Escape")
            await CancelDeleteSchedulePin();
    }
   
    /// <summary>
    /// Page 3 with size 50 skips 100 pins and takes the next 50 (items 101–150); the last page may
    /// hold fewer, and an out-of-range page gives an empty slice.
    /// </summary>
    private void UpdatePagedData()
    {
        PagedPinsList = ScheduledPins.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();
    }
    /// <summary>
    /// The guard keeps the page at 1 or above even if the button's "disabled" class does not stop
    /// the click.
    /// </summary>
    private void PreviousPage()
    {
        if (CurrentPage > 1)
        {
            CurrentPage--;
            UpdatePagedData();
        }
    }
    /// <summary>
    /// The guard stops at TotalPages; with no pins TotalPages is 0, so nothing happens.
    /// </summary>
    private void NextPage()
    {
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            UpdatePagedData();
        }
    }
    /// <summary>
    /// Out-of-range page numbers are ignored rather than clamped.
    /// </summary>
    private void GoToPage(int page)
    {
        if (page >= 1 && page <= TotalPages)
        {
            CurrentPage = page;
            UpdatePagedData();
        }
    }
    /// <summary>
    /// Unsubscribes through Dispose, then closes any open tooltips so they do not stay on screen
    /// after the page is removed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Dispose();
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }
    /// <summary>
    /// Called fire-and-forget from click handlers, so open tooltips close before the element they
    /// belong to is re-rendered or replaced by an editor.
    /// </summary>
    private async Task HideTooltips()
    {
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }

    /// <summary>
    /// True only for the one pin and field pair held in _editingPinId and _editingField.
    /// </summary>
    private bool IsEditing(PinManager.Pin pin, string field) => _editingPinId == pin.Id && _editingField == field;

    /// <summary>
    /// Hand-written render tree. Sequence numbers are fixed constants in source order, which the
    /// diffing relies on, and repeating them inside the pin loop is expected. Every OpenElement
    /// must be matched by a CloseElement, including the run of closes at the end.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Looked up once per render and used both as the tooltip text and as placeholder text for
        // empty fields.
        var clickToEdit = Globals.Lang.Term("main.clickToEdit");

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

        // Chooses between the pin cards and the empty-state picture, and whether the pager is
        // drawn below.
        bool hasPins = PagedPinsList != null && PagedPinsList.Any();
        if (hasPins)
        {
            // Each lambda below captures this iteration's pin, because the foreach variable is a
            // fresh variable per iteration in C#.
            foreach (var pin in PagedPinsList)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");
                builder.OpenElement(12, "img");
                builder.AddAttribute(13, "src", pin.ImageUrl);
                builder.AddAttribute(14, "class", "search-img mx-auto");
                builder.AddAttribute(15, "alt", "image");
                // Clicking the picture opens the pin's page by its PinId; pins without one do
                // nothing.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPinterestPin(pin.PinId)));
                builder.CloseElement();
                builder.AddMarkupContent(17, " ");

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "search-result-sec w-100");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "search-result-con");

                // Title
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "mb-2 search-con");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "search-title");
                builder.AddContent(26, Globals.Lang.Term("pin.title"));
                builder.CloseElement();
                // The editor pairs BindConverter with an oninput binder so _editingFieldValue
                // updates on every keystroke. SetUpdatesAttributeName tells the renderer that the
                // element changes "value" itself. onblur saves, so clicking away commits the edit.
                if (IsEditing(pin, "Title"))
                {
                    builder.OpenElement(27, "input");
                    builder.AddAttribute(28, "class", "form-control search-con");
                    builder.AddAttribute(29, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnFieldKeyDown(e, pin)));
                    builder.AddAttribute(30, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => SaveField(pin)));
                    builder.AddAttribute(31, "value", BindConverter.FormatValue(_editingFieldValue));
                    builder.AddAttribute(32, "oninput", EventCallback.Factory.CreateBinder(this, value => _editingFieldValue = value, _editingFieldValue));
                    builder.SetUpdatesAttributeName("value");
                    // Captures the editor element each time it renders, for StartEditing to pass
                    // to InvokeService.
                    builder.AddElementReferenceCapture(33, reference => _editingInputRef = reference);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "search-con");
                    builder.AddAttribute(36, "style", "cursor:pointer;");
                    // Starts editing with the pin's current title; both calls are fire-and-forget,
                    // so the handler returns without waiting for either.
                    builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        _ = StartEditing(pin, "Title", pin.Title);
                    }));
                    builder.AddAttribute(38, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(39, "data-bs-placement", "right");
                    builder.AddAttribute(40, "data-bs-title", clickToEdit);
                    // An empty title shows the click-to-edit text instead of a blank area.
                    builder.AddContent(41, string.IsNullOrEmpty(pin.Title) ? clickToEdit : pin.Title);
                    builder.AddMarkupContent(42, " ");
                    builder.OpenElement(43, "img");
                    builder.AddAttribute(44, "src", "images/edit.png");
                    builder.AddAttribute(45, "width", "25");
                    builder.AddAttribute(46, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(47, "data-bs-placement", "right");
                    builder.AddAttribute(48, "data-bs-title", clickToEdit);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(49, " ");

                // Description
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "mb-2 search-con");
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "search-title");
                builder.AddContent(54, Globals.Lang.Term("pin.description"));
                builder.CloseElement();
                // Same pattern as the title editor, but with a five-row textarea; Enter still
                // saves through OnFieldKeyDown.
                if (IsEditing(pin, "Description"))
                {
                    builder.OpenElement(55, "textarea");
                    builder.AddAttribute(56, "class", "form-control search-con");
                    builder.AddAttribute(57, "rows", "5");
                    builder.AddAttribute(58, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnFieldKeyDown(e, pin)));
                    builder.AddAttribute(59, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => SaveField(pin)));
                    builder.AddAttribute(60, "value", BindConverter.FormatValue(_editingFieldValue));
                    builder.AddAttribute(61, "oninput", EventCallback.Factory.CreateBinder(this, value => _editingFieldValue = value, _editingFieldValue));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddElementReferenceCapture(62, reference => _editingInputRef = reference);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "search-con");
                    builder.AddAttribute(65, "style", "cursor:pointer;");
                    builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        _ = StartEditing(pin, "Description", pin.Description);
                    }));
                    builder.AddAttribute(67, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(68, "data-bs-placement", "right");
                    builder.AddAttribute(69, "data-bs-title", clickToEdit);
                    builder.AddContent(70, string.IsNullOrEmpty(pin.Description) ? clickToEdit : pin.Description);
                    builder.AddMarkupContent(71, " ");
                    builder.OpenElement(72, "img");
                    builder.AddAttribute(73, "src", "images/edit.png");
                    builder.AddAttribute(74, "width", "25");
                    builder.AddAttribute(75, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(76, "data-bs-placement", "right");
                    builder.AddAttribute(77, "data-bs-title", clickToEdit);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(78, " ");

                // Added on
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "mb-2 search-con");
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "search-title");
                builder.AddContent(83, Globals.Lang.Term("pin.addedon"));
                builder.AddContent(84, ":");
                builder.CloseElement();
                builder.AddMarkupContent(85, " ");
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "search-con");
                // Shows only the date part, formatted under the current culture, with no time of
                // day.
                builder.AddContent(88, pin.CollectedOn.ToString("MMM dd, yyyy"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(89, " ");

                // Scheduled for
                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "mb-2 search-con");
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "search-title");
                builder.AddContent(94, Globals.Lang.Term("pin.scheduleFor"));
                builder.AddContent(95, ":");
                builder.CloseElement();
                builder.AddMarkupContent(96, " ");
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "search-con");
                // The scheduled date is read-only on this page; only the date part is shown.
                builder.AddContent(99, pin.ScheduleFor.ToString("MMM dd, yyyy"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(100, " ");

                // Link
                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "mb-0 search-con");
                // Unlike the title and description, the link has no heading, and its editor
                // replaces the whole row.
                if (IsEditing(pin, "Link"))
                {
                    builder.OpenElement(103, "input");
                    builder.AddAttribute(104, "class", "form-control search-con");
                    builder.AddAttribute(105, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnFieldKeyDown(e, pin)));
                    builder.AddAttribute(106, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => SaveField(pin)));
                    builder.AddAttribute(107, "value", BindConverter.FormatValue(_editingFieldValue));
                    builder.AddAttribute(108, "oninput", EventCallback.Factory.CreateBinder(this, value => _editingFieldValue = value, _editingFieldValue));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddElementReferenceCapture(109, reference => _editingInputRef = reference);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(110, "div");
                    builder.AddAttribute(111, "class", "search-con");
                    builder.AddAttribute(112, "style", "cursor:pointer;");
                    builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        _ = StartEditing(pin, "Link", pin.Link);
                    }));
                    builder.AddAttribute(114, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(115, "data-bs-placement", "right");
                    builder.AddAttribute(116, "data-bs-title", clickToEdit);
                    // The anchor only displays the link; its click bubbles to the surrounding div,
                    // whose handler opens the editor.
                    builder.OpenElement(117, "a");
                    builder.AddAttribute(118, "href", "#");
                    builder.AddContent(119, string.IsNullOrEmpty(pin.Link) ? clickToEdit : pin.Link);
                    builder.CloseElement();
                    builder.AddMarkupContent(120, " ");
                    builder.OpenElement(121, "img");
                    builder.AddAttribute(122, "src", "images/edit.png");
                    builder.AddAttribute(123, "width", "25");
                    builder.AddAttribute(124, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(125, "data-bs-placement", "right");
                    builder.AddAttribute(126, "data-bs-title", clickToEdit);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(127, " ");

                // Actions
                builder.OpenElement(128, "div");
                builder.AddAttribute(129, "class", "d-flex gap-1 mt-2 align-items-center flex-wrap");
                builder.OpenElement(130, "button");
                builder.AddAttribute(131, "class", "btn btn-theme-3 btn-width-200");
                // Awaits the whole post flow, so the framework re-renders once it finishes, after
                // the list has been reloaded.
                builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                {
                    _ = HideTooltips();
                    await PinNowSchedule(pin);
                }));
                builder.AddAttribute(133, "data-bs-toggle", "tooltip");
                builder.AddAttribute(134, "data-bs-placement", "right");
                builder.AddAttribute(135, "data-bs-title", Globals.Lang.Term("pin.pinNow"));
                builder.AddMarkupContent(136, "<img src=\"images/pinicon.png\" width=\"22\" alt=\"image\">");
                builder.AddContent(137, Globals.Lang.Term("pin.pinNow"));
                builder.CloseElement();
                builder.AddMarkupContent(138, " ");
                builder.OpenElement(139, "button");
                builder.AddAttribute(140, "class", "btn btn-theme-2 btn-width-200");
                // Opens the confirmation dialog; the actual delete waits for the user's answer.
                builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _ = HideTooltips();
                    _ = ShowDeleteSchedulePinModal(pin);
                }));
                builder.AddAttribute(142, "data-bs-toggle", "tooltip");
                builder.AddAttribute(143, "data-bs-placement", "right");
                builder.AddAttribute(144, "data-bs-title", Globals.Lang.Term("pin.delete"));
                builder.AddMarkupContent(145, "<img src=\"images/bin.png\" width=\"22\" alt=\"image\">  ");
                builder.AddContent(146, Globals.Lang.Term("pin.delete"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "container");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "row justify-content-between");
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "col-md-12 text-center my-5");
            builder.AddMarkupContent(153, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\"> ");
            builder.OpenElement(154, "p");
            builder.AddAttribute(155, "class", "text-muted");
            builder.AddAttribute(156, "style", "font-size: 24px;");
            builder.AddContent(157, Globals.Lang.Term("pin.noSchedule"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Drawn only when the current page has pins, so an empty list shows no pager.
        if (hasPins)
        {
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");
            builder.OpenElement(160, "div");
            builder.OpenElement(161, "label");
            builder.AddAttribute(162, "class", "showing-tb-no fw-500");
            builder.AddContent(163, "Showing ");
            // With 120 pins, page 3 and size 50, this reads "Showing 101 to 120 of 120 entries";
            // Math.Min caps the upper bound on the last page.
            builder.AddContent(164, (CurrentPage - 1) * PageSize + 1);
            builder.AddContent(165, " to ");
            builder.AddContent(166, Math.Min(CurrentPage * PageSize, ScheduledPins.Count));
            builder.AddContent(167, " of ");
            builder.AddContent(168, ScheduledPins.Count);
            builder.AddContent(169, " entries");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(170, " ");

            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "paging-sec");
            builder.OpenElement(173, "button");
            // Only the CSS class marks the button as disabled; PreviousPage carries its own bounds
            // check.
            builder.AddAttribute(174, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
            builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
            builder.AddContent(176, Globals.Lang.Term("button.previous"));
            builder.CloseElement();

            // Up to three pages lists every page. Otherwise it shows the first page, a window from
            // CurrentPage−1 to CurrentPage+1 kept within 2..TotalPages−1, and the last page, with
            // "..." where pages are left out. Ten pages on page 5 gives 1 … 4 5 6 … 10.
            if (TotalPages <= 3)
            {
                for (int i = 1; i <= TotalPages; i++)
                {
                    // Copied into a loop-local variable, because the handler would otherwise
                    // capture the shared loop counter and see its final value.
                    int page = i;
                    builder.OpenElement(177, "button");
                    builder.AddAttribute(178, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                    builder.AddContent(180, page);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(181, "button");
                builder.AddAttribute(182, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(1)));
                builder.AddMarkupContent(184, " 1 ");
                builder.CloseElement();
                if (CurrentPage > 2)
                {
                    // The ellipsis buttons are plain markup with no click handler.
                    builder.AddMarkupContent(185, "<button class=\"btn btn-page-dis\">...</button>");
                }
                for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                {
                    int page = i;
                    builder.OpenElement(186, "button");
                    builder.AddAttribute(187, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                    builder.AddContent(189, page);
                    builder.CloseElement();
                }
                if (CurrentPage < TotalPages - 1)
                {
                    builder.AddMarkupContent(190, "<button class=\"btn btn-page-dis\">...</button>");
                }
                builder.OpenElement(191, "button");
                builder.AddAttribute(192, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                builder.AddAttribute(193, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                builder.AddContent(194, TotalPages);
                builder.CloseElement();
            }

            builder.OpenElement(195, "button");
            // Same pattern as the Previous button; NextPage enforces the upper bound itself.
            builder.AddAttribute(196, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
            builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            builder.AddContent(198, Globals.Lang.Term("button.next"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(199, " ");

        // Delete confirmation modal
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "id", "deletePinScheduleModal");
        builder.AddAttribute(202, "class", "modal fade");
        builder.AddAttribute(203, "tabindex", "-1");
        builder.AddAttribute(204, "role", "dialog");
        builder.AddAttribute(205, "aria-hidden", "true");
        builder.AddAttribute(206, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
        builder.AddElementReferenceCapture(207, reference => _deleteSelectedPinModalRef = reference);
        builder.OpenElement(208, "div");
        builder.AddAttribute(209, "class", "modal-dialog modal-dialog-centered");
        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "modal-content");

        builder.OpenElement(212, "div");
        builder.AddAttribute(213, "class", "modal-header py-1");
        builder.AddMarkupContent(214, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\"> ");
        builder.OpenElement(215, "button");
        builder.AddAttribute(216, "class", "btn btn-transparent py-0 px-0");
        builder.AddAttribute(217, "type", "button");
        // data-bs-dismiss lets Bootstrap close the dialog, while the onclick also runs
        // CancelDeleteSchedulePin so _selectedPin is cleared.
        builder.AddAttribute(218, "data-bs-dismiss", "modal");
        builder.AddAttribute(219, "aria-label", "Close");
        builder.AddAttribute(220, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteSchedulePin));
        builder.AddMarkupContent(221, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(222, " ");

        builder.OpenElement(223, "div");
        builder.AddAttribute(224, "class", "modal-body");
        builder.OpenElement(225, "div");
        builder.AddAttribute(226, "class", "d-flex gap-2 align-items-center");
        builder.AddMarkupContent(227, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\"> ");
        builder.OpenElement(228, "p");
        builder.AddAttribute(229, "class", "mb-0 modal-para");
        builder.AddContent(230, Globals.Lang.Term("pin.doYouWantToDeleteThisPin"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(231, " ");

        builder.OpenElement(232, "div");
        builder.AddAttribute(233, "class", "modal-footer text-end");
        builder.OpenElement(234, "button");
        builder.AddAttribute(235, "type", "button");
        builder.AddAttribute(236, "class", "btn btn-no m-0 me-1");
        builder.AddAttribute(237, "data-bs-dismiss", "modal");
        builder.AddAttribute(238, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteSchedulePin));
        builder.AddContent(239, Globals.Lang.Term("pin.no"));
        builder.CloseElement();
        builder.AddMarkupContent(240, " ");
        builder.OpenElement(241, "button");
        builder.AddAttribute(242, "type", "button");
        builder.AddAttribute(243, "class", "btn btn-yes m-0");
        // The Yes button has no data-bs-dismiss; ConfirmDeleteSchedulePin hides the modal itself
        // before deleting.
        builder.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteSchedulePin));
        builder.AddContent(245, Globals.Lang.Term("pin.yes"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
