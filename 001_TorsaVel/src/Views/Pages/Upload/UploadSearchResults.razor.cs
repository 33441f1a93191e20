/*
 * Shows the images stored for the current board and account as a paged list. Each image's title,
 * description and link can be edited in place, and each image can be posted now, queued, or hidden
 * after a confirmation modal. LoadImages pulls the full list from the database into Images, and
 * UpdatePagedData slices the current page into PagedImageList, which is the list the render tree
 * iterates and the bulk queue action reads. Every action writes the changed image back with
 * UpdateImage and then reloads, so the view follows the database rather than local changes. Inline
 * editing works through three shared fields naming one image, one field and its text, which
 * StartEditing sets and SaveField or Escape clears.
 */
using FocusEventArgs = Microsoft.AspNetCore.Components.Web.FocusEventArgs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.HarddriveImageManager;

namespace TorsaVel.Views.Pages.Upload
{
    /// <summary>
    /// Implements both disposal interfaces; DisposeAsync calls Dispose, so the event handlers are
    /// removed whichever of the two is invoked.
    /// </summary>
    public class UploadSearchResults : ComponentBase, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// These services are set by dependency injection before OnInitialized runs; Db,
        /// AccService, NavService and InvokeService carry most of the work below.
        /// </summary>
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
        /// Full result list from the last LoadImages call; its Count drives TotalPages and the "of
        /// N entries" label.
        /// </summary>
        public List<HarddriveImage> Images { get; set; } = new();
        /// <summary>
        /// Slice of Images for CurrentPage, rebuilt by UpdatePagedData; rendering and
        /// MoveCurrPageToQueue work only on this slice.
        /// </summary>
        public List<HarddriveImage> PagedImageList { get; set; } = new();
        /// <summary>
        /// Image the delete modal acts on. It is set when the modal opens and set to null after
        /// confirm or cancel, and ConfirmDeleteImage checks for null, so a second confirm does
        /// nothing.
        /// </summary>
        private HarddriveImage _selectedImage = new HarddriveImage();
        /// <summary>
        /// Name of the field being edited, one of Title, Description or Link as passed by the click
        /// handlers in BuildRenderTree.
        /// </summary>
        private string _editingField = "";
        private int _index;
        /// <summary>
        /// Text of the open editor; the binder in RenderFieldEditor updates it on each keystroke
        /// and SaveField reads it.
        /// </summary>
        private string _editingFieldValue = "";
        /// <summary>
        /// Id of the image whose field is open for editing, or null when no editor is shown, so at
        /// most one field of one image is edited at a time.
        /// </summary>
        private int? _editingUploadPinId = null;
        /// <summary>
        /// Captured from the editor element during render, so it only refers to the editor after
        /// the render that shows it.
        /// </summary>
        private ElementReference _editingInputRef;
        /// <summary>
        /// Null until a render captures the modal element.
        /// </summary>
        private ElementReference? _deleteUploadModalRef;

        /// <summary>
        /// One-based page number, kept within 1..TotalPages by the navigation guards and by the
        /// clamp in LoadImages.
        /// </summary>
        private int CurrentPage = 1;
        private int _pageSize = 10;

        /// <summary>
        /// Changing the size resets to the first page and re-slices, because the old page number
        /// may no longer exist at the new size.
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
        /// Rounds up so a partial last page counts: 25 images at 10 per page give 2.5, so 3 pages;
        /// no images give 0.
        /// </summary>
        private int TotalPages => (int)Math.Ceiling((double)Images.Count / PageSize);

        /// <summary>
        /// Subscribes before the first load; Dispose removes the same two handlers.
        /// </summary>
        protected override void OnInitialized()
        {
            AccService.OnClickMove += AccService_OnClickMove;
            NavService.OnClearRecords += NavService_OnUpdatePage;
            LoadImages();
        }

        /// <summary>
        /// Calls the JavaScript initializeTooltips function once, after the first render, when the
        /// elements carrying data-bs-toggle are in the page.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        /// <summary>
        /// Handler for NavService.OnClearRecords. It calls StateHasChanged explicitly because an
        /// event raised by a service does not trigger a render the way a UI event callback does.
        /// </summary>
        private void NavService_OnUpdatePage()
        {
            LoadImages();
            StateHasChanged();
        }

        /// <summary>
        /// The move event can be raised while another page is shown, so the type check below stops
        /// this page from queuing its images at that time.
        /// </summary>
        private void AccService_OnClickMove()
        {
            // Check if the current page is the one we're interested in
            if (NavService.SelectedPage == typeof(UploadSearchResults))
            {
                // Move the current page images to the queue
                MoveCurrPageToQueue();
                // Optionally reload the images to reflect changes
                LoadImages();
                // Update the state
                StateHasChanged();
            }
        }

        /// <summary>
        /// Queues only the images on the current page, not all of Images, saving each one; the
        /// caller reloads afterwards.
        /// </summary>
        private void MoveCurrPageToQueue()
        {
            foreach (var image in PagedImageList)
            {
                image.IsQueued = true;
                Db.HarddriveImageMgr.UpdateImage(image);
            }
        }

        /// <summary>
        /// Fetches, publishes the count, clamps the page, re-slices, then notifies.
        /// AccService.CurrentBoard and AccService.SelectedAccount must both be set, since their Ids
        /// are read directly.
        /// </summary>
        private void LoadImages()
        {
            Images = Db.HarddriveImageMgr.GetImages(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id);
            // Shares the total count through Globals for other parts of the app.
            Globals.TotalCounts = Images.Count;
            // CurrentPage is kept across reloads, so posting, queuing or deleting leaves the user
            // on the same page number, unless it is now past the last page.
            if (CurrentPage > TotalPages && TotalPages > 0)
                CurrentPage = TotalPages;
            // Re-slicing after the clamp keeps the page from going blank. With 21 images at 10 per
            // page on page 3, hiding one leaves 20 images and 2 pages, so CurrentPage drops to 2
            // and the slice shows items 11 to 20. At 0 pages the page number is left unchanged,
            // the slice is empty, and the empty-state markup renders.
            UpdatePagedData();
            // Raised last, once Images, the global count and the slice are all up to date.
            NavService.NotifyPageChange();
        }

        /// <summary>
        /// Posts one image right away. The plan check comes first and returns before any change to
        /// the image or the database.
        /// </summary>
        private async Task PinNowImage(HarddriveImage image)
        {
            var isAllowed = await Globals.IsFeatureAllowed("upload", 1, AppState, Db);

            if (!isAllowed)
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            LoadService.ShowWait(Globals.Lang.Term("pin.alert-postingPin"), Globals.Lang.Term("pin.pleaseWait"), false);

            // Settings saved for automatic uploads on this board and account supply a fallback
            // title and a description suffix; when none are saved, an empty AutoPost is used.
            var autoPost = Db.AutoPostMgr.GetAutoPost(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, DBGlobals.TaskType.Uploader) ?? new AutoPost();

            // Only a blank or whitespace title is replaced; a title the user typed is kept.
            if (string.IsNullOrWhiteSpace(image.Title))
            {
                image.Title = autoPost.Title ?? string.Empty;
            }

            string autoPostDescription = autoPost.Description;
            // Appends the saved description to the image's own text and then trims, so a missing
            // half leaves no stray space. "Sunset" plus "#travel" gives "Sunset #travel", and a
            // null saved description gives just "Sunset".
            string combinedDescription = $"{image.Description} {autoPostDescription}".Trim();

            // Above 500 characters, the image's own text is dropped and only the saved description
            // is used. For example, 480 characters plus a space and a 30-character suffix is 511
            // long, so only the suffix is kept.
            if (combinedDescription.Length > 500)
            {
                image.Description = autoPostDescription;
            }
            else
            {
                image.Description = combinedDescription;
            }

            try
            {
                // The flags are set on the same object that the success branch saves; the failure
                // branch turns IsPosted back off before saving.
                image.PostedOn = DateTime.Now;
                image.IsPosted = true;
                image.IsHide = true;

                // PostImage returns a success flag and a message; the message is stored in the
                // report in both branches.
                var (isSuccess, resultMessage) = await Pinterest.PostImage(image.Title, image.Description, image.RedirectLink, image.ImageUrl, AccService.SelectedAccount, AccService.CurrentBoard);

                if (isSuccess)
                {
                    // Saves the posted flags and the title and description adjusted above, then
                    // writes a report with its error flag false.
                    Db.HarddriveImageMgr.UpdateImage(image);
                    Db.ReportMgr.SaveReport(
                        resultMessage,
                        AccService.SelectedAccount.Id,
                        AccService.CurrentBoard.Id,
                        AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName,
                        AccService.CurrentBoard.BoardName,
                        DBGlobals.TaskType.Uploader,
                        false,
                        image.Id);

                    // Reloads before the alert, so the list already reflects the saved flags while
                    // the alert is open.
                    LoadImages();
                    await InvokeService.ShowAlert(Globals.Lang.Term("upload.alert-success"), Globals.Lang.Term("upload.alert-pinUploadPosted"), "success");
                }
                else
                {
                    // The failure is kept on the image itself through IsError and ErrorName, and
                    // the report below is written with its error flag true.
                    image.IsError = true;
                    image.ErrorName = resultMessage;
                    image.IsPosted = false;
                    Db.HarddriveImageMgr.UpdateImage(image);
                    Db.ReportMgr.SaveReport(
                        resultMessage,
                        AccService.SelectedAccount.Id,
                        AccService.CurrentBoard.Id,
                        AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName,
                        AccService.CurrentBoard.BoardName,
                        DBGlobals.TaskType.Uploader,
                        true,
                        image.Id);

                    LoadImages();
                    await InvokeService.ShowAlert(Globals.Lang.Term("upload.alert-error"), $"upload has not been posted due to {resultMessage}", "error");
                }
            }
            finally
            {
                // Runs after both branches and also when an awaited call inside the try throws, so
                // the wait overlay opened above is closed; the exception is not caught here.
                LoadService.HideWait();
            }
        }

        /// <summary>
        /// Everything before the first await runs synchronously. The list is therefore already
        /// reloaded when the click handler that discards this task returns and the component
        /// re-renders.
        /// </summary>
        private async Task AddToQueue(HarddriveImage image)
        {
            image.IsQueued = true;
            Db.HarddriveImageMgr.UpdateImage(image);
            LoadImages();
            await InvokeService.ShowAlert("Moved", "Moved to Queue", "Success");
        }

        /// <summary>
        /// Remembers the image, opens the modal, then waits 50 ms before focusing it. The modal's
        /// onkeydown handler, which gives Enter and Escape their meaning, only receives keys while
        /// focus is inside it.
        /// </summary>
        public async Task ShowDeleteImageModal(HarddriveImage image)
        {
            _selectedImage = image;
            await InvokeService.ShowModal("deleteImageModal");
            await Task.Delay(50);
            if (_deleteUploadModalRef.HasValue)
                await _deleteUploadModalRef.Value.FocusAsync();
        }

        /// <summary>
        /// Hiding acts as the delete: the record stays in the database with IsHide set. It returns
        /// UpdateImage's result, which ConfirmDeleteImage treats as success when greater than zero.
        /// </summary>
        private int DeleteImage(HarddriveImage image)
        {
            image.IsHide = true;
            return Db.HarddriveImageMgr.UpdateImage(image);
        }

        /// <summary>
        /// The modal is closed first whatever the outcome. The selection is cleared at the end, so
        /// a repeated Enter finds null and returns.
        /// </summary>
        private async Task ConfirmDeleteImage()
        {
            await InvokeService.HideModal("deleteImageModal");
            if (_selectedImage == null)
                return;
            if (DeleteImage(_selectedImage) > 0)
            {
                // Reloads only on success; on failure the list is left as it was.
                LoadImages();
                await InvokeService.ShowAlert("Deleted!", "Image has been deleted.", "success");
            }
            else
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("upload.alert-error"), Globals.Lang.Term("upload.alert-failedToDeletePin"), "error");
            }
            _selectedImage = null;
        }

        /// <summary>
        /// Shared by the close button, the No button and the Escape key.
        /// </summary>
        private async Task CancelDeleteImage()
        {
            await InvokeService.HideModal("deleteImageModal");
            _selectedImage = null;
        }

        /// <summary>
        /// Keys other than Enter and Escape are ignored.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
                await ConfirmDeleteImage();
            else if (e.Key == "Escape")
                await CancelDeleteImage();
        }
        /// <summary>
        /// Sets the shared edit state and renders, so RenderFieldEditor captures _editingInputRef.
        /// The yield gives that render a chance to complete before the new reference is passed to
        /// InvokeService.
        /// </summary>
        private async Task StartEditing(HarddriveImage upload, string fieldName, string currentValue)
        {
            _editingUploadPinId = upload.Id;
            _editingField = fieldName;
            // A null value opens the editor empty.
            _editingFieldValue = currentValue ?? "";
            StateHasChanged();
            await Task.Yield();
            await InvokeService.EditingInputRef(_editingInputRef);
        }

        /// <summary>
        /// Enter saves. Escape closes the editor without saving by clearing the id, which also
        /// makes any later blur from the removed editor return early in SaveField.
        /// </summary>
        private void OnFieldKeyDown(KeyboardEventArgs e, HarddriveImage upload)
        {
            if (e.Key == "Enter")
                SaveField(upload);
            else if (e.Key == "Escape")
            {
                _editingUploadPinId = null;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Called by both Enter and blur. The id check returns early once this image is no longer
        /// being edited, so whichever of the two comes second does not save again.
        /// </summary>
        private void SaveField(HarddriveImage upload)
        {
            if (_editingUploadPinId != upload.Id) return;

            var val = _editingFieldValue?.Trim();
            // Nothing is written when the trimmed text is empty or equals the image's current
            // title, description or link; in every case the editor is closed below.
            if (!string.IsNullOrEmpty(val) && val != upload.Title && val != upload.Description && val != upload.RedirectLink)
            {
                // The field name selects the property; the names match those passed by the click
                // handlers in BuildRenderTree.
                switch (_editingField)
                {
                    case "Title": upload.Title = val; break;
                    case "Description": upload.Description = val; break;
                    case "Link": upload.RedirectLink = val; break;
                }
                Db.HarddriveImageMgr.UpdateImage(upload);
            }
            _editingUploadPinId = null;
            StateHasChanged();
        }

        /// <summary>
        /// Page n covers items (n-1)*size through n*size-1, so page 3 at size 10 skips 20 and takes
        /// up to 10. Skipping past the end yields an empty list, not an error.
        /// </summary>
        private void UpdatePagedData()
        {
            PagedImageList = Images.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();
        }

        /// <summary>
        /// This bounds check is what blocks moving before page 1; the disabled class on the button
        /// only styles it.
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
        /// Out-of-range pages are ignored, which includes every page when TotalPages is 0.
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
        /// Removes the handlers added in OnInitialized, so the services stop calling into this
        /// component after it is removed.
        /// </summary>
        public void Dispose()
        {
            AccService.OnClickMove -= AccService_OnClickMove;
            NavService.OnClearRecords -= NavService_OnUpdatePage;
        }
        /// <summary>
        /// Runs Dispose and then hides any open tooltips through JavaScript.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Called before each click action, so a tooltip shown over the clicked element does not
        /// stay on screen.
        /// </summary>
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// True for exactly one field of one image while an edit is open.
        /// </summary>
        private bool IsEditing(HarddriveImage image, string fieldName)
        {
            return _editingUploadPinId == image.Id && _editingField == fieldName;
        }

        /// <summary>
        /// Builds the inline editor inside its own region, so its sequence numbers 0 to 7 are local
        /// and the same helper can fill the title, description and link slots.
        /// </summary>
        private void RenderFieldEditor(RenderTreeBuilder builder, int sequence, HarddriveImage image, string elementName)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, elementName);
            builder.AddAttribute(1, "class", "form-control search-con");
            if (elementName == "textarea")
                builder.AddAttribute(2, "rows", "5");
            builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnFieldKeyDown(e, image)));
            builder.AddAttribute(4, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => SaveField(image)));
            // Value, an oninput binder and SetUpdatesAttributeName together form the pattern Razor
            // emits for two-way binding: each keystroke updates _editingFieldValue, and the
            // renderer is told the binder updates the value attribute.
            builder.AddAttribute(5, "value", BindConverter.FormatValue(_editingFieldValue));
            builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _editingFieldValue = value, _editingFieldValue));
            builder.SetUpdatesAttributeName("value");
            // Keeps the element so StartEditing can hand it to InvokeService after the render.
            builder.AddElementReferenceCapture(7, reference => _editingInputRef = reference);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The region keeps the button's sequence numbers local, so the pager loop can pass the
        /// same sequence for every page number.
        /// </summary>
        private void RenderPageButton(RenderTreeBuilder builder, int sequence, int pageNumber, string content)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            // The active page gets btn-page, and every other page gets btn-page-dis.
            builder.AddAttribute(1, "class", "btn " + (CurrentPage == pageNumber ? "btn-page" : "btn-page-dis"));
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNumber)));
            builder.AddContent(3, content);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the page by hand. Sequence numbers are fixed per source position, not per item,
        /// so the diff can match elements between renders. Items in the loop have no key, so they
        /// are matched by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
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

            // This test chooses between the result list and the empty-state message; the pager
            // below uses the same test.
            if (PagedImageList != null && PagedImageList.Any())
            {
                foreach (var image in PagedImageList)
                {
                    // Each render reads the whole file at ImageUrl as a local path and inlines it
                    // as a base64 data URI, with the MIME type chosen from the path by
                    // Globals.GetContentType.
                    string base64Image = Convert.ToBase64String(File.ReadAllBytes(image.ImageUrl));
                    string contentType = Globals.GetContentType(image.ImageUrl);
                    string imageSource = $"data:{contentType};base64,{base64Image}";

                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");
                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "src", imageSource);
                    builder.AddAttribute(14, "class", "search-img mx-auto");
                    builder.AddAttribute(15, "alt", "image");
                    builder.CloseElement();
                    builder.AddMarkupContent(16, "\n");
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "search-result-sec w-100");
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "search-result-con");

                    // Title
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "mb-2 search-con");
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "search-title");
                    builder.AddContent(25, Globals.Lang.Term("upload.title"));
                    builder.CloseElement();
                    // Either the editor region or the clickable read-only view fills this slot.
                    if (IsEditing(image, "Title"))
                    {
                        RenderFieldEditor(builder, 26, image, "input");
                    }
                    else
                    {
                        builder.OpenElement(33, "div");
                        builder.AddAttribute(34, "class", "search-con");
                        builder.AddAttribute(35, "style", "cursor:pointer;");
                        // The click starts editing without awaiting, so the handler returns at
                        // once; StartEditing calls StateHasChanged itself.
                        builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            _ = HideTooltips();
                            _ = StartEditing(image, "Title", image.Title);
                        }));
                        builder.AddAttribute(37, "data-bs-toggle", "tooltip");
                        builder.AddAttribute(38, "data-bs-placement", "right");
                        builder.AddAttribute(39, "data-bs-title", Globals.Lang.Term("main.clickToEdit"));
                        // Empty values show a placeholder, so there is still something to click.
                        builder.AddContent(40, string.IsNullOrEmpty(image.Title) ? "Click to edit" : image.Title);
                        builder.AddMarkupContent(41, "\n<img src=\"images/edit.png\" width=\"25\">");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(42, "\n");

                    // Description
                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "mb-2 search-con");
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "search-title");
                    builder.AddContent(47, Globals.Lang.Term("upload.description"));
                    builder.CloseElement();
                    if (IsEditing(image, "Description"))
                    {
                        RenderFieldEditor(builder, 48, image, "textarea");
                    }
                    else
                    {
                        builder.OpenElement(56, "div");
                        builder.AddAttribute(57, "class", "search-con");
                        builder.AddAttribute(58, "style", "cursor:pointer;");
                        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            _ = HideTooltips();
                            _ = StartEditing(image, "Description", image.Description);
                        }));
                        builder.AddAttribute(60, "data-bs-toggle", "tooltip");
                        builder.AddAttribute(61, "data-bs-placement", "right");
                        builder.AddAttribute(62, "data-bs-title", Globals.Lang.Term("main.clickToEdit"));
                        builder.AddContent(63, string.IsNullOrEmpty(image.Description) ? "Click to edit" : image.Description);
                        builder.AddMarkupContent(64, "<img src=\"images/edit.png\" width=\"25\">");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(65, "\n");

                    // Added on
                    builder.OpenElement(66, "div");
                    builder.AddAttribute(67, "class", "mb-0 search-con");
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "search-title");
                    builder.AddContent(70, Globals.Lang.Term("upload.addedOn"));
                    builder.CloseElement();
                    builder.AddMarkupContent(71, "\n");
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "search-con");
                    // CollectedOn is shown as abbreviated month, two-digit day and four-digit
                    // year, using the current culture.
                    builder.AddContent(74, image.CollectedOn.ToString("MMM dd, yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(75, "\n");

                    // Link
                    builder.OpenElement(76, "div");
                    builder.AddAttribute(77, "class", "mb-0 search-con");
                    // The link block has no heading row, unlike the title and description blocks.
                    if (IsEditing(image, "Link"))
                    {
                        RenderFieldEditor(builder, 78, image, "input");
                    }
                    else
                    {
                        builder.OpenElement(85, "div");
                        builder.AddAttribute(86, "class", "search-con");
                        builder.AddAttribute(87, "style", "cursor:pointer;");
                        builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            _ = HideTooltips();
                            _ = StartEditing(image, "Link", image.RedirectLink);
                        }));
                        builder.AddAttribute(89, "data-bs-toggle", "tooltip");
                        builder.AddAttribute(90, "data-bs-placement", "right");
                        builder.AddAttribute(91, "data-bs-title", Globals.Lang.Term("main.clickToEdit"));
                        builder.OpenElement(92, "a");
                        builder.AddAttribute(93, "href", "#");
                        builder.AddContent(94, string.IsNullOrEmpty(image.RedirectLink) ? "Click to edit" : image.RedirectLink);
                        builder.CloseElement();
                        builder.AddMarkupContent(95, "<img src=\"images/edit.png\" width=\"25\">");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(96, "\n");

                    // Actions
                    builder.OpenElement(97, "div");
                    builder.AddAttribute(98, "class", "d-flex gap-1 mt-2 align-items-center flex-wrap");

                    builder.OpenElement(99, "button");
                    builder.AddAttribute(100, "class", "btn btn-theme-3 btn-width-200");
                    // Pin Now is the one action whose handler awaits its work, so the component
                    // re-renders after the post finishes rather than right after the click.
                    builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                    {
                        _ = HideTooltips();
                        await PinNowImage(image);
                    }));
                    builder.AddAttribute(102, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(103, "data-bs-placement", "right");
                    builder.AddAttribute(104, "data-bs-title", Globals.Lang.Term("button.pinNow"));
                    builder.AddMarkupContent(105, "<img src=\"images/pinicon.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(106, Globals.Lang.Term("button.pinNow"));
                    builder.CloseElement();
                    builder.AddMarkupContent(107, "\n");

                    builder.OpenElement(108, "button");
                    builder.AddAttribute(109, "class", "btn btn-theme-3 btn-width-200");
                    builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        _ = AddToQueue(image);
                    }));
                    builder.AddAttribute(111, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(112, "data-bs-placement", "right");
                    builder.AddAttribute(113, "data-bs-title", Globals.Lang.Term("button.addToQueue"));
                    builder.AddMarkupContent(114, "<img src=\"images/addicon.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(115, Globals.Lang.Term("button.addToQueue"));
                    builder.CloseElement();
                    builder.AddMarkupContent(116, "\n");

                    builder.OpenElement(117, "button");
                    builder.AddAttribute(118, "class", "btn btn-theme-2 btn-width-200");
                    builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        _ = ShowDeleteImageModal(image);
                    }));
                    builder.AddAttribute(120, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(121, "data-bs-placement", "right");
                    builder.AddAttribute(122, "data-bs-title", Globals.Lang.Term("button.delete"));
                    builder.AddMarkupContent(123, "<img src=\"images/bin.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(124, Globals.Lang.Term("button.delete"));
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Empty state, shown when the current slice has no items.
                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "container");
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "class", "row justify-content-between");
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "col-md-12 text-center my-5");
                builder.AddMarkupContent(131, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\">\n");
                builder.OpenElement(132, "p");
                builder.AddAttribute(133, "class", "text-muted");
                builder.AddAttribute(134, "style", "font-size: 24px;");
                builder.AddContent(135, Globals.Lang.Term("upload.noResult"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The pager is left out entirely when the current slice is empty.
            if (PagedImageList != null && PagedImageList.Any())
            {
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");
                builder.OpenElement(138, "div");
                builder.OpenElement(139, "label");
                builder.AddAttribute(140, "class", "showing-tb-no fw-500");
                builder.AddContent(141, "Showing ");
                // Range label: page 3 at 10 per page with 25 images gives "Showing 21 to 25 of 25
                // entries"; Math.Min stops the upper end at the total.
                builder.AddContent(142, (CurrentPage - 1) * PageSize + 1);
                builder.AddContent(143, " to ");
                builder.AddContent(144, Math.Min(CurrentPage * PageSize, Images.Count));
                builder.AddContent(145, " of ");
                builder.AddContent(146, Images.Count);
                builder.AddContent(147, " entries");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(148, "\n");

                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "paging-sec");

                builder.OpenElement(151, "button");
                // The disabled class only styles the button; PreviousPage's own check is what
                // keeps the page from going below 1.
                builder.AddAttribute(152, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
                builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                builder.AddContent(154, Globals.Lang.Term("button.previous"));
                builder.CloseElement();

                // Up to three pages, every number is shown. Beyond that the pager shows the first
                // page, a window around the current page and the last page, with "..." markers for
                // the gaps.
                if (TotalPages <= 3)
                {
                    for (int i = 1; i <= TotalPages; i++)
                    {
                        int pageNumber = i;
                        RenderPageButton(builder, 155, pageNumber, pageNumber.ToString());
                    }
                }
                else
                {
                    RenderPageButton(builder, 159, 1, "1");

                    if (CurrentPage > 2)
                    {
                        // The leading marker appears only when the window starts after page 2.
                        builder.AddMarkupContent(163, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    // Window of the current page and its neighbours, clipped to 2..TotalPages-1 so
                    // it never repeats the first or last button. With 10 pages, page 5 shows 1 … 4
                    // 5 6 … 10, page 1 shows 1 2 … 10, and page 10 shows 1 … 9 10.
                    for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                    {
                        int pageNumber = i;
                        RenderPageButton(builder, 164, pageNumber, pageNumber.ToString());
                    }

                    // The trailing marker appears only when the window ends before the
                    // second-to-last page.
                    if (CurrentPage < TotalPages - 1)
                    {
                        builder.AddMarkupContent(168, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    // The last-page button is built inline with its own sequence numbers and is
                    // highlighted the same way RenderPageButton highlights the active page.
                    builder.OpenElement(169, "button");
                    builder.AddAttribute(170, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                    builder.AddContent(172, TotalPages);
                    builder.CloseElement();
                }

                builder.OpenElement(173, "button");
                // With a single page, both Previous and Next are styled disabled; NextPage's own
                // check blocks moving past the last page.
                builder.AddAttribute(174, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
                builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                builder.AddContent(176, Globals.Lang.Term("button.next"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(177, "\n");

            // Delete confirmation modal
            builder.OpenElement(178, "div");
            // InvokeService.ShowModal and HideModal are called with this id string, so the two
            // must stay the same.
            builder.AddAttribute(179, "id", "deleteImageModal");
            builder.AddAttribute(180, "class", "modal fade");
            // A tabindex of -1 lets the div take focus from code, which ShowDeleteImageModal
            // relies on so that the keydown handler receives keys.
            builder.AddAttribute(181, "tabindex", "-1");
            builder.AddAttribute(182, "role", "dialog");
            builder.AddAttribute(183, "aria-hidden", "true");
            builder.AddAttribute(184, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            builder.AddElementReferenceCapture(185, reference => _deleteUploadModalRef = reference);
            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(188, "div");
            builder.AddAttribute(189, "class", "modal-content");

            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "modal-header py-1");
            builder.AddMarkupContent(192, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">\n");
            builder.OpenElement(193, "button");
            builder.AddAttribute(194, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(195, "type", "button");
            // Bootstrap's data-bs-dismiss closes the dialog in the browser, while the onclick
            // below also clears the selection through CancelDeleteImage.
            builder.AddAttribute(196, "data-bs-dismiss", "modal");
            builder.AddAttribute(197, "aria-label", "Close");
            builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteImage));
            builder.AddMarkupContent(199, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(200, "\n");

            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "modal-body");
            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(205, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">\n");
            builder.OpenElement(206, "p");
            builder.AddAttribute(207, "class", "mb-0 modal-para");
            builder.AddContent(208, Globals.Lang.Term("upload.doYouWantToDeleteThisPin"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(209, "\n");

            builder.OpenElement(210, "div");
            builder.AddAttribute(211, "class", "modal-footer text-end");
            builder.OpenElement(212, "button");
            builder.AddAttribute(213, "type", "button");
            builder.AddAttribute(214, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(215, "data-bs-dismiss", "modal");
            builder.AddAttribute(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteImage));
            builder.AddContent(217, Globals.Lang.Term("button.no"));
            builder.CloseElement();
            builder.AddMarkupContent(218, "\n");
            builder.OpenElement(219, "button");
            builder.AddAttribute(220, "type", "button");
            builder.AddAttribute(221, "class", "btn btn-yes m-0");
            // The Yes button has no data-bs-dismiss; ConfirmDeleteImage closes the modal itself
            // through InvokeService before acting.
            builder.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteImage));
            builder.AddContent(223, Globals.Lang.Term("button.yes"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
