/*
 * Shows the queued hard-drive images for the current board and account, ten per page by default,
 * and lets the user edit each image's title, description and link inline, post it at once, or hide
 * it after a confirmation dialog. Every change is written through Db.HarddriveImageMgr.UpdateImage
 * and followed by LoadQueuedImages, which re-reads the queue, clamps the page and rebuilds
 * PagedImageList, the slice the render tree draws. Inline editing is one shared state:
 * _editingUploadPinId and _editingField pick the field shown as an input, _editingFieldValue
 * buffers its text, and SaveField or Escape close it. The markup is built by hand in
 * BuildRenderTree and RenderEditableField, and the NavService.OnClearRecords subscription taken in
 * OnInitialized is released in DisposeAsync.
 */
using FocusEventArgs = Microsoft.AspNetCore.Components.Web.FocusEventArgs;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using VelvotiaModels;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.HarddriveImageManager;
using TorsaVel.Update;

namespace TorsaVel.Views.Pages.Upload
{
    /// <summary>
    /// Implements IAsyncDisposable so the NavService event subscription can be dropped and the JS
    /// tooltips hidden when the page goes away.
    /// </summary>
    public class UploadPending : ComponentBase, IAsyncDisposable
    {
        [Inject] Updater Updater { get; set; } = default!;
        [Inject] HttpClient HttpClient { get; set; } = default!;
        [Inject] VelvotiaAIApi VelvotiaAIApi { get; set; } = default!;
        /// <summary>
        /// Pinterest.PostImage publishes the image in PinNowImage and returns a success flag plus
        /// an activity text that feeds both the report and the error alert.
        /// </summary>
        [Inject] Pinterest Pinterest { get; set; } = default!;

        [Inject] LoginMgr LoginMgr { get; set; } = default!;
        [Inject] AppState AppState { get; set; } = default!;
        [Inject] LoadingService LoadService { get; set; } = default!;
        [Inject] TaskRunnerService TaskRunnerService { get; set; } = default!;
        [Inject] IFileSaver FileSaver { get; set; } = default!;
        [Inject] NavigationService NavService { get; set; } = default!;
        [Inject] AccountService AccService { get; set; } = default!;
        [Inject] NavigationManager Navigator { get; set; } = default!;
        [Inject] InvokeService InvokeService { get; set; } = default!;
        [Inject] IJSRuntime JSRuntime { get; set; } = default!;
        /// <summary>
        /// Db is the only store used here: HarddriveImageMgr for the queue, AutoPostMgr for default
        /// text and ReportMgr for post results.
        /// </summary>
        [Inject] DBManager Db { get; set; } = default!;


        /// <summary>
        /// Id of the image whose field is open for editing, or null when none is; SaveField checks
        /// it so a later blur after Enter or Escape writes nothing.
        /// </summary>
        int? _editingUploadPinId = null;
        /// <summary>
        /// Captured from the delete dialog's outer div so ShowDeleteImageModal can focus it; it has
        /// no value until that div has rendered once.
        /// </summary>
        private ElementReference? _deleteImageModalRef;
        /// <summary>
        /// Full queue for the current board and account, replaced by each LoadQueuedImages call;
        /// TotalPages and the entry count in the pager label come from it.
        /// </summary>
        public List<HarddriveImage> QueuedImages { get; set; } = new();
        /// <summary>
        /// Current page's slice of QueuedImages, rebuilt only by UpdatePagedData; the rows are
        /// drawn from this list.
        /// </summary>
        public List<HarddriveImage> PagedImageList { get; set; } = new();
        /// <summary>
        /// Name of the open field, one of "Title", "Description" or "Link", matching what
        /// RenderEditableField receives and SaveField switches on.
        /// </summary>
        string _editingField = "";
        /// <summary>
        /// Text buffer for the open input, written on each oninput; the image is not touched until
        /// SaveField copies the trimmed value in.
        /// </summary>
        string _editingFieldValue = "";
        /// <summary>
        /// Image waiting for delete confirmation, set by ShowDeleteImageModal and cleared after
        /// confirm or cancel.
        /// </summary>
        HarddriveImage _selectedImage = new HarddriveImage();


        /// <summary>
        /// One-based; the paging methods and the clamp in LoadQueuedImages keep it between 1 and
        /// TotalPages while the queue is not empty.
        /// </summary>
        int CurrentPage = 1;
        int _pageSize = 10; // default page size
        int _index;

        /// <summary>
        /// Setting it sends the view back to page 1 and re-slices, because the old page number may
        /// not exist under the new size.
        /// </summary>
        int PageSize
        {
            get => _pageSize;
            set
            {
                _pageSize = value;
                CurrentPage = 1; // reset to first page when page size changes
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Reference to the open inline input, captured during render and handed to
        /// InvokeService.EditingInputRef once StartEditing has let that render run.
        /// </summary>
        private ElementReference _editingInputRef;


        /// <summary>
        /// Rounds up so a partial last page counts: 23 images at 10 per page gives 2.3, which
        /// becomes 3 pages; an empty queue gives 0.
        /// </summary>
        int TotalPages => (int)Math.Ceiling((double)QueuedImages.Count / PageSize);

        /// <summary>
        /// Subscribes before the first load so a clear-records notification reloads this list;
        /// DisposeAsync removes the same handler.
        /// </summary>
        protected override void OnInitialized()
        {
            NavService.OnClearRecords += NavService_OnUpdatePage;
            // Load your list from database or service
            LoadQueuedImages();


        }

        /// <summary>
        /// Tooltip setup needs the rendered elements, so it runs after the first render rather than
        /// during initialization; later renders skip it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }

        /// <summary>
        /// Raised by NavService from outside this component's own event callbacks, so
        /// StateHasChanged is needed for the reloaded list to appear.
        /// </summary>
        private void NavService_OnUpdatePage()
        {
            LoadQueuedImages();
            StateHasChanged();
        }

        /// <summary>
        /// The one refresh path used after the initial load, a post, a delete and an external
        /// clear: fetch the queue, publish its count to Globals.TotalCounts, clamp the page,
        /// re-slice, and only then call NavService.NotifyPageChange.
        /// </summary>
        void LoadQueuedImages()
        {
            QueuedImages = Db.HarddriveImageMgr.GetQueuedImages(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id);
            Globals.TotalCounts = QueuedImages.Count;

            // After a reload the page stays where it was, unless it is now past the last page.
            if (CurrentPage > TotalPages && TotalPages > 0)
                CurrentPage = TotalPages;
            // Example: 21 images at 10 per page while on page 3; removing one leaves 20,
            // TotalPages drops to 2 and the clamp moves to page 2 before slicing. With an empty
            // queue TotalPages is 0, so the clamp is skipped and the page number stays as it was.
            UpdatePagedData();
            NavService.NotifyPageChange();
        }

        /// <summary>
        /// Posts one image right away. The upload feature check runs first, and a refusal only
        /// opens the upgrade popup. The board's AutoPost settings fill in the text, then the
        /// outcome is stored on the image row and in a report.
        /// </summary>
        async Task PinNowImage(HarddriveImage image)
        {
            if (!await Globals.IsFeatureAllowed("upload", 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            // The overlay shown here is hidden in the finally block, so it stays up for the whole
            // post call.
            LoadService.ShowWait(Globals.Lang.Term("pin.alert-postingPin"), Globals.Lang.Term("pin.pleaseWait"));

            // Falls back to an empty AutoPost so autoPost is never null. A null autoPost.Title
            // becomes an empty title.
            var autoPost = Db.AutoPostMgr.GetAutoPost(AccService.CurrentBoard.Id, AccService.SelectedAccount.Id, DBGlobals.TaskType.AutoPost) ?? new VelvotiaModels.AutoPostManager.AutoPost();

            // Same object as image, not a copy, so the text filled in below is what image.Title
            // and image.Description pass to PostImage. A blank or whitespace title takes the
            // AutoPost title; a non-blank one is kept.
            var hardDriveImage = image;

            // Title and Description references
            if (string.IsNullOrWhiteSpace(hardDriveImage.Title))
                hardDriveImage.Title = autoPost.Title ?? string.Empty;

            string autoPostDescription = autoPost.Description;
            // The AutoPost description goes after the image's own with a space between, then
            // trimmed: "Red chair" and "Shop now" give "Red chair Shop now".
            string combinedDescription = (hardDriveImage.Description + " " + autoPostDescription).Trim();
            // Over 500 characters the combination is dropped, and only the AutoPost description is
            // kept; the image's own text is lost in that case.
            if (combinedDescription.Length > 500)
                hardDriveImage.Description = autoPostDescription;
            else
                hardDriveImage.Description = combinedDescription;

            try
            {
                // The image is marked posted and hidden before the network call, but nothing is
                // stored until PostImage returns; on failure IsPosted is turned back to false
                // while IsHide stays set.
                hardDriveImage.PostedOn = DateTime.Now;
                hardDriveImage.IsPosted = true;
                hardDriveImage.IsHide = true;

                (bool IsSuccess, string Activity) res = await Pinterest.PostImage(
                    title: image.Title,
                    description: image.Description,
                    sourceLink: image.RedirectLink,
                    filePath: image.ImageUrl,
                    accountModel: AccService.SelectedAccount,
                    boardModel: AccService.CurrentBoard
                );

                // Success path: store the posted state, record the activity with the flag false,
                // then reload so the list and page count are current before the alert appears.
                if (res.IsSuccess)
                {
                    Db.HarddriveImageMgr.UpdateImage(hardDriveImage);

                    Db.ReportMgr.SaveReport(
                        res.Activity,
                        AccService.SelectedAccount.Id,
                        AccService.CurrentBoard.Id,
                        AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName,
                        AccService.CurrentBoard.BoardName,
                        DBGlobals.TaskType.AutoPost,
                        false,
                        taskId: hardDriveImage.Id
                    );

                    LoadQueuedImages();
                    await InvokeService.ShowAlert(Globals.Lang.Term("upload.alert-success"), Globals.Lang.Term("upload.alert-pinUploadPosted"), "success");
                }
                else
                {
                    // Failure path: res.Activity becomes both the stored error name and the alert
                    // text, and the report gets the same arguments as on success except the flag,
                    // which is true here.
                    hardDriveImage.IsError = true;
                    hardDriveImage.ErrorName = res.Activity;
                    hardDriveImage.IsPosted = false;

                    Db.HarddriveImageMgr.UpdateImage(hardDriveImage);

                    Db.ReportMgr.SaveReport(
                        res.Activity,
                        AccService.SelectedAccount.Id,
                        AccService.CurrentBoard.Id,
                        AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName,
                        AccService.CurrentBoard.BoardName,
                        DBGlobals.TaskType.AutoPost,
                        true,
                        taskId: hardDriveImage.Id
                    );

                    LoadQueuedImages();
                    await InvokeService.ShowAlert(Globals.Lang.Term("upload.alert-error"), $"upload has not been posted due to {res.Activity}", "error");
                }
            }
            finally
            {
                // Runs whether the try block completes or throws, so the overlay is removed after
                // the post attempt either way.
                LoadService.HideWait();
            }
        }

        /// <summary>
        /// Soft delete: the row stays with IsHide set, and the count UpdateImage returns is the
        /// caller's success test, greater than zero meaning done.
        /// </summary>
        int DeleteImage(HarddriveImage image)
        {
            image.IsHide = true;
            return Db.HarddriveImageMgr.UpdateImage(image);
        }


        /// <summary>
        /// Sets the edit state and asks for a render, then Task.Yield gives the renderer a chance
        /// to draw the new input so _editingInputRef points at it before it is handed on. A null
        /// current value starts the buffer as empty text.
        /// </summary>
        async Task StartEditing(HarddriveImage upload, string fieldName, string currentValue)
        {
            _editingUploadPinId = upload.Id;
            _editingField = fieldName;
            _editingFieldValue = currentValue ?? "";
            StateHasChanged();

            await Task.Yield();
            await InvokeService.EditingInputRef(_editingInputRef);
        }

        /// <summary>
        /// Enter saves through SaveField. Escape only clears the editing id, so the blur that may
        /// follow finds no open field and nothing is written. Other keys are left to normal typing.
        /// </summary>
        void OnFieldKeyDown(KeyboardEventArgs e, HarddriveImage upload)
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
        /// Commits the buffer to the field named by _editingField. The id check turns a second call
        /// for the same edit, such as a blur after Enter, into a no-op. An empty or whitespace
        /// value is not saved, and any call that passes the check closes the field.
        /// </summary>
        void SaveField(HarddriveImage upload)
        {
            if (_editingUploadPinId != upload.Id)
                return;

            var val = _editingFieldValue?.Trim();

            if (!string.IsNullOrEmpty(val))
            {
                // The value is saved only if it equals none of the image's current title,
                // description or link, so an unchanged field causes no write; a match with any one
                // of the three is skipped, whichever field is open.
                if (val != upload.Title && val != upload.Description && val != upload.RedirectLink)
                {
                    switch (_editingField)
                    {
                        case "Title":
                            upload.Title = val;
                            break;
                        case "Description":
                            upload.Description = val;
                            break;
                        case "Link":
                            upload.RedirectLink = val;
                            break;
                    }

                    Db.HarddriveImageMgr.UpdateImage(upload);
                }
            }

            _editingUploadPinId = null;

            StateHasChanged();
        }


        /// <summary>
        /// Stores the target, opens the dialog by its element id and, after the short wait, focuses
        /// the dialog div so its onkeydown handler receives Enter and Escape.
        /// </summary>
        public async Task ShowDeleteImageModal(HarddriveImage image)
        {
            _selectedImage = image;
            await InvokeService.ShowModal("deleteImageModal");
            
            // Wait a bit for modal to render before focusing
            await Task.Delay(50);
            // No value until BuildRenderTree's element capture has run; in that case focusing is
            // skipped.
            if (_deleteImageModalRef.HasValue)
            {
                await _deleteImageModalRef.Value.FocusAsync();
            }
        }

        /// <summary>
        /// The dialog is hidden before anything else, so it closes even when no image is selected
        /// or the update fails. Success reloads the queue; either way the selection is cleared at
        /// the end.
        /// </summary>
        private async Task ConfirmDeleteImage()
        {
            await InvokeService.HideModal("deleteImageModal");
            if (_selectedImage == null) return;

            if (DeleteImage(_selectedImage) > 0)
            {
                LoadQueuedImages();
                await InvokeService.ShowAlert("Deleted!", "Image has been deleted.", "success");
            }
            else
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("upload.alert-error"), Globals.Lang.Term("upload.alert-failedToDeletePin"), "error");
            }

            _selectedImage = null;
        }

        /// <summary>
        /// Used by the close button, the No button and Escape; it hides the dialog and forgets the
        /// selection without writing anything.
        /// </summary>
        private async Task CancelDeleteImage()
        {
            await InvokeService.HideModal("deleteImageModal");
            _selectedImage = null;
        }

        /// <summary>
        /// Offset is (page - 1) × size: page 3 at size 10 skips 20 and takes up to 10, so a
        /// 23-image queue shows 3 rows. Skipping past the end gives an empty list, not an error.
        /// </summary>
        void UpdatePagedData()
        {
            PagedImageList = QueuedImages
                                .Skip((CurrentPage - 1) * PageSize)
                                .Take(PageSize)
                                .ToList();
        }


        /// <summary>
        /// Re-slices only when a previous page exists; on page 1 it changes nothing, so the
        /// disabled class on the button is not the only guard.
        /// </summary>
        void PreviousPage()
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// On the last page, or with an empty queue where TotalPages is 0, the call changes
        /// nothing.
        /// </summary>
        void NextPage()
        {
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Accepts 1 through TotalPages and ignores anything else, so with an empty queue every
        /// page number is ignored.
        /// </summary>
        void GoToPage(int page)
        {
            if (page >= 1 && page <= TotalPages)
            {
                CurrentPage = page;
                UpdatePagedData();
            }
        }

        /// <summary>
        /// Unsubscribes first so NavService stops calling into this disposed component, then hides
        /// any open tooltips through JS.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            NavService.OnClearRecords -= NavService_OnUpdatePage;
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Kept separate so button handlers can start it without awaiting, letting the tooltip
        /// close while the post, delete dialog or edit begins.
        /// </summary>
        async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Keydown on the delete dialog: Enter confirms, Escape cancels, and other keys do nothing.
        /// </summary>
        private async Task HandleDeleteModalKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await ConfirmDeleteImage();
            }
            else if (e.Key == "Escape")
            {
                await CancelDeleteImage();
            }
        }

        /// <summary>
        /// Hand-built render tree with fixed sequence numbers per call site; rows in the loop reuse
        /// the same numbers, which is how the diff matches elements across renders. The list and
        /// the pager depend on hasImages, while the delete dialog is always emitted so
        /// InvokeService can open it by id.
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

            // Chooses between the row loop and the empty-state picture, and later decides whether
            // the pager is drawn at all.
            bool hasImages = PagedImageList != null && PagedImageList.Any();

            if (hasImages)
            {
                foreach (var image in PagedImageList)
                {
                    // On every render, each image on the current page is read from disk by its
                    // ImageUrl path and inlined as a base64 data URI with the MIME type from
                    // Globals.GetContentType; File.ReadAllBytes throws here if the file cannot be
                    // read.
                    string imageData = Convert.ToBase64String(File.ReadAllBytes(image.ImageUrl));
                    string contentType = Globals.GetContentType(image.ImageUrl);
                    string imageSrc = "data:" + contentType + ";base64," + imageData;

                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "d-flex gap-md-4 gap-2 align-items-start search-item-sec");

                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "src", imageSrc);
                    builder.AddAttribute(14, "class", "search-img mx-auto");
                    builder.AddAttribute(15, "alt", "image");
                    builder.CloseElement();

                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "search-result-sec w-100");
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "search-result-con");

                    // Title
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "mb-2 search-con");
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "search-title");
                    builder.AddContent(24, Globals.Lang.Term("upload.title"));
                    builder.CloseElement();
                    // Sequence 25 becomes a region inside RenderEditableField, so its own
                    // numbering starts over there without clashing with the numbers in this
                    // method.
                    RenderEditableField(builder, 25, image, "Title", image.Title, "input", false);
                    builder.CloseElement();

                    // Description
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "mb-2 search-con");
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "search-title");
                    builder.AddContent(30, Globals.Lang.Term("upload.description"));
                    builder.CloseElement();
                    RenderEditableField(builder, 31, image, "Description", image.Description, "textarea", false);
                    builder.CloseElement();

                    // Added on
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "mb-0 search-con");
                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "search-title");
                    builder.AddContent(36, Globals.Lang.Term("upload.addedOn"));
                    builder.CloseElement();
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "search-con");
                    // Shows month abbreviation, two-digit day and four-digit year, with the month
                    // name taken from the current culture.
                    builder.AddContent(39, image.CollectedOn.ToString("MMM dd, yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();

                    // Link
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "mb-0 search-con");
                    // The link is the only field drawn as an anchor, and it has no heading label
                    // above it.
                    RenderEditableField(builder, 42, image, "Link", image.RedirectLink, "input", true);
                    builder.CloseElement();

                    builder.CloseElement();

                    // Actions
                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "d-flex gap-2 mt-3 align-items-center flex-wrap");

                    builder.OpenElement(45, "button");
                    builder.AddAttribute(46, "class", "btn btn-theme-3 btn-width-200");
                    // The lambda captures this row's image, so each Pin Now button posts its own
                    // item; the tooltip hide is not awaited.
                    builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                    {
                        _ = HideTooltips();
                        await PinNowImage(image);
                    }));
                    builder.AddAttribute(48, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(49, "data-bs-placement", "right");
                    builder.AddAttribute(50, "data-bs-title", Globals.Lang.Term("button.pinNow"));
                    builder.AddMarkupContent(51, "<img src=\"images/pinicon.png\" width=\"22\" alt=\"image\">");
                    builder.AddContent(52, Globals.Lang.Term("button.pinNow"));
                    builder.CloseElement();

                    builder.OpenElement(53, "button");
                    builder.AddAttribute(54, "class", "btn btn-theme-2 btn-width-200");
                    // Both calls are started without awaiting, so the click handler returns at
                    // once and does not wait for the dialog.
                    builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _ = HideTooltips();
                        _ = ShowDeleteImageModal(image);
                    }));
                    builder.AddAttribute(56, "data-bs-toggle", "tooltip");
                    builder.AddAttribute(57, "data-bs-placement", "right");
                    builder.AddAttribute(58, "data-bs-title", Globals.Lang.Term("button.delete"));
                    builder.AddMarkupContent(59, "<img src=\"images/bin.png\" width=\"22\" alt=\"image\"> ");
                    builder.AddContent(60, Globals.Lang.Term("button.delete"));
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "container");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "row justify-content-between");
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "col-md-12 text-center my-5");
                builder.AddMarkupContent(67, "<img src=\"images/cartoonn.png\" alt=\"No Data\" class=\"img-fluid\" style=\"max-width: 450px;\">");
                builder.OpenElement(68, "p");
                builder.AddAttribute(69, "class", "text-muted");
                builder.AddAttribute(70, "style", "font-size: 24px;");
                builder.AddContent(71, Globals.Lang.Term("upload.noResultPending"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            if (hasImages)
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "d-flex flex-column flex-md-row justify-content-between align-items-center mt-3");

                builder.OpenElement(74, "div");
                builder.OpenElement(75, "label");
                builder.AddAttribute(76, "class", "showing-tb-no fw-500");
                builder.AddContent(77, "Showing ");
                // Range label: page 3 of a 23-image queue at size 10 reads Showing 21 to 23 of 23
                // entries, the upper bound capped by the queue count.
                builder.AddContent(78, (CurrentPage - 1) * PageSize + 1);
                builder.AddContent(79, " to ");
                builder.AddContent(80, Math.Min(CurrentPage * PageSize, QueuedImages.Count));
                builder.AddContent(81, " of ");
                builder.AddContent(82, QueuedImages.Count);
                builder.AddContent(83, " entries");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "paging-sec");

                builder.OpenElement(86, "button");
                // The edge buttons only get a disabled class here; PreviousPage and NextPage check
                // the bounds themselves as well.
                builder.AddAttribute(87, "class", "btn btn-pre " + (CurrentPage == 1 ? "disabled" : ""));
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                builder.AddContent(89, Globals.Lang.Term("button.previous"));
                builder.CloseElement();

                // Up to three pages, every number is listed. Beyond that the pager shows page 1,
                // the current page and its neighbours, the last page, and ellipsis buttons between
                // them.
                if (TotalPages <= 3)
                {
                    for (int i = 1; i <= TotalPages; i++)
                    {
                        // Copied into a per-iteration local so each lambda captures its own page
                        // number; the for-loop variable is shared across iterations.
                        int page = i;
                        builder.OpenElement(90, "button");
                        builder.AddAttribute(91, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(93, page);
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(94, "button");
                    builder.AddAttribute(95, "class", "btn " + (CurrentPage == 1 ? "btn-page" : "btn-page-dis"));
                    builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(1)));
                    builder.AddContent(97, "1");
                    builder.CloseElement();

                    // Leading dots appear from page 3 on: for 10 pages, page 5 reads 1 ... 4 5 6
                    // ... 10, while page 2 reads 1 2 3 ... 10.
                    if (CurrentPage > 2)
                    {
                        builder.AddMarkupContent(98, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    // The window is held to 2 through TotalPages - 1 so the first and last pages
                    // are not printed twice: on page 1 of 10 it covers only 2, and on page 10 only
                    // 9.
                    for (int i = Math.Max(2, CurrentPage - 1); i <= Math.Min(CurrentPage + 1, TotalPages - 1); i++)
                    {
                        int page = i;
                        builder.OpenElement(99, "button");
                        builder.AddAttribute(100, "class", "btn " + (CurrentPage == page ? "btn-page" : "btn-page-dis"));
                        builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(page)));
                        builder.AddContent(102, page);
                        builder.CloseElement();
                    }

                    if (CurrentPage < TotalPages - 1)
                    {
                        builder.AddMarkupContent(103, "<button class=\"btn btn-page-dis\">...</button>");
                    }

                    builder.OpenElement(104, "button");
                    builder.AddAttribute(105, "class", "btn " + (CurrentPage == TotalPages ? "btn-page" : "btn-page-dis"));
                    // TotalPages is read when the click fires, since the lambda calls the property
                    // rather than a value captured at render time.
                    builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(TotalPages)));
                    builder.AddContent(107, TotalPages);
                    builder.CloseElement();
                }

                builder.OpenElement(108, "button");
                builder.AddAttribute(109, "class", "btn btn-next " + (CurrentPage == TotalPages ? "disabled" : ""));
                builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                builder.AddContent(111, Globals.Lang.Term("button.next"));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Delete confirmation modal
            builder.OpenElement(112, "div");
            // InvokeService.ShowModal and HideModal find the dialog by this id; the tabindex of -1
            // lets ShowDeleteImageModal focus it so the keydown handler fires.
            builder.AddAttribute(113, "id", "deleteImageModal");
            builder.AddAttribute(114, "class", "modal fade");
            builder.AddAttribute(115, "tabindex", "-1");
            builder.AddAttribute(116, "role", "dialog");
            builder.AddAttribute(117, "aria-hidden", "true");
            builder.AddAttribute(118, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleDeleteModalKeyDown));
            // Refreshes _deleteImageModalRef on each render of the dialog element.
            builder.AddElementReferenceCapture(119, reference => _deleteImageModalRef = reference);

            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "modal-content");

            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "modal-header py-1");
            builder.AddMarkupContent(126, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">");
            builder.OpenElement(127, "button");
            builder.AddAttribute(128, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(129, "type", "button");
            // Besides closing through data-bs-dismiss, the button runs CancelDeleteImage on click,
            // which also clears _selectedImage.
            builder.AddAttribute(130, "data-bs-dismiss", "modal");
            builder.AddAttribute(131, "aria-label", "Close");
            builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteImage));
            builder.AddMarkupContent(133, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "modal-body");
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(138, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">");
            builder.OpenElement(139, "p");
            builder.AddAttribute(140, "class", "mb-0 modal-para");
            builder.AddContent(141, Globals.Lang.Term("upload.doYouWantToDeleteThisPin"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "modal-footer text-end");
            builder.OpenElement(144, "button");
            builder.AddAttribute(145, "type", "button");
            builder.AddAttribute(146, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(147, "data-bs-dismiss", "modal");
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteImage));
            builder.AddContent(149, Globals.Lang.Term("button.no"));
            builder.CloseElement();
            builder.OpenElement(150, "button");
            builder.AddAttribute(151, "type", "button");
            builder.AddAttribute(152, "class", "btn btn-yes m-0");
            // Yes has no data-bs-dismiss; ConfirmDeleteImage hides the dialog itself before
            // deleting.
            builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteImage));
            builder.AddContent(154, Globals.Lang.Term("button.yes"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one field either as an edit input or as click-to-edit text inside a region opened
        /// at the caller's sequence, so the fixed numbers 0 to 19 here stay local. A field becomes
        /// an input only when both its image id and its name match the current edit state.
        /// </summary>
        void RenderEditableField(RenderTreeBuilder builder, int sequence, HarddriveImage image, string fieldName, string? value, string inputElement, bool asLink)
        {
            builder.OpenRegion(sequence);

            if (_editingUploadPinId == image.Id && _editingField == fieldName)
            {
                builder.OpenElement(0, inputElement);
                builder.AddAttribute(1, "class", "form-control search-con");
                // The description textarea gets five rows; the single-line inputs for title and
                // link get no rows attribute.
                if (inputElement == "textarea")
                    builder.AddAttribute(2, "rows", "5");
                builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnFieldKeyDown(e, image)));
                builder.AddAttribute(4, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => SaveField(image)));
                // A hand-written two-way bind: value comes from the buffer, oninput writes the
                // buffer on each keystroke, and SetUpdatesAttributeName marks value as kept up to
                // date by that binder so re-renders do not overwrite what is being typed.
                builder.AddAttribute(5, "value", BindConverter.FormatValue(_editingFieldValue));
                builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, newValue => _editingFieldValue = newValue, _editingFieldValue));
                builder.SetUpdatesAttributeName("value");
                builder.AddElementReferenceCapture(7, reference => _editingInputRef = reference);
                builder.CloseElement();
            }
            else
            {
                // A null or empty value shows the click-to-edit prompt, so a blank field still has
                // text to click.
                string displayText = string.IsNullOrEmpty(value) ? Globals.Lang.Term("main.clickToEdit") : value;

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "search-con");
                builder.AddAttribute(10, "style", "cursor:pointer;");
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _ = HideTooltips();
                    // The value this row was rendered with becomes the starting text of the edit.
                    _ = StartEditing(image, fieldName, value);
                }));
                builder.AddAttribute(12, "data-bs-toggle", "tooltip");
                builder.AddAttribute(13, "data-bs-placement", "right");
                builder.AddAttribute(14, "data-bs-title", Globals.Lang.Term("main.clickToEdit"));

                if (asLink)
                {
                    builder.OpenElement(15, "a");
                    // The anchor only styles the link text; the click that opens editing is
                    // handled on the surrounding div.
                    builder.AddAttribute(16, "href", "#");
                    builder.AddContent(17, displayText);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(18, displayText);
                }

                builder.AddMarkupContent(19, " <img src=\"images/edit.png\" width=\"25\">");
                builder.CloseElement();
            }

            builder.CloseRegion();
        }
    }
}
