/*
 * Provides a settings form for automatic image posting to the selected account and board, and
 * queues local image files for upload. On initialization the saved auto-post record for the
 * current board, account and UploadImage task type is copied into the component's properties.
 * BuildRenderTree then draws the form through row helpers whose input binders write edits straight
 * back into those same properties. SaveSettings validates the gap range and persists the
 * properties, while SelectImages fills ImagePaths and AddImages stores one image record per path.
 * The link rotation counter persists across AddImages calls on the same component instance.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Storage;
using TorsaVel.Api;
using TorsaVel.Classes;
using static TorsaVel.Classes.Globals;
using TorsaVel.Services;
using TorsaVel.Update;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.AutoPostManager;
using static VelvotiaModels.BoardManager;
using System.Globalization;
using System.Net.Http;

namespace TorsaVel.Views.Pages.Upload
{
    public class UploadSettings : ComponentBase, IAsyncDisposable
    {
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
        private VelvotiaModels.DBManager Db { get; set; }

        /// <summary>
        /// Gap bounds in minutes, as the option labels and the "in minutes" row label show;
        /// LoadImageSetting overwrites both defaults from the stored record during initialization.
        /// </summary>
        public int MinimumGap { get; set; } = 30;
        public int MaximumGap { get; set; } = 60;
        public string ImageTitle { get; set; } = string.Empty;
        public string ImageDescription { get; set; } = string.Empty;
        public string Link { get; set; } = string.Empty;
        /// <summary>
        /// Full paths from the most recent pick; SelectImages clears and refills it, and AddImages
        /// reads it.
        /// </summary>
        public List<string> ImagePaths { get; set; } = new List<string>();

        /// <summary>
        /// Text shown in the read-only image field; it starts as a prompt and is replaced by the
        /// first picked path.
        /// </summary>
        private string _imagePath = "Select Images";

        //boards auto-post shedule
        public bool IsImageAutoPin { get; set; }
        /// <summary>
        /// Both flags are saved with the auto-post record, but only IsImageAutoQueue is also copied
        /// onto each image created by AddImages.
        /// </summary>
        public bool IsImageAutoQueue { get; set; }

        protected override void OnInitialized()
        {
            // Runs before the first render, so the form opens already filled with the stored
            // values.
            LoadImageSetting();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Script interop is only available once the component has rendered, and the help
                // buttons with tooltip attributes exist only then; the first-render guard stops
                // this call repeating on every re-render.
                await JSRuntime.InvokeVoidAsync("initializeTooltips");

            }
        }

        private void LoadImageSetting()
        {
            // A missing board or account is replaced by a new instance so the lookup below still
            // runs instead of throwing.
            var board = AccService.CurrentBoard ?? new Board();
            var account = AccService.SelectedAccount ?? new Account();
            // When no record is stored, a new AutoPost supplies the values copied below.
            var autoPost = Db.AutoPostMgr.GetAutoPost(board.Id, account.Id, VelvotiaModels.DBGlobals.TaskType.UploadImage) ?? new AutoPost();

            IsImageAutoPin = autoPost.IsAutomatically;
            IsImageAutoQueue = autoPost.IsAutoQueue;
            ImageTitle = autoPost.Title;
            ImageDescription = autoPost.Description;
            Link = autoPost.Link;
            MinimumGap = autoPost.MinimumGap;
            MaximumGap = autoPost.MaximumGap;

            var predefinedMinGaps = GetMinGapOptions().Select(g => g.Value);
            // A stored gap that matches no predefined option switches the row to the custom number
            // input; for example a saved MinimumGap of 75 is not in the minimum list, so the
            // custom box is shown holding 75.
            showCustomInput = !predefinedMinGaps.Contains(MinimumGap);

            var predefinedMaxGaps = GetMaxGapOptions().Select(g => g.Value);
            showCustomMaxInput = !predefinedMaxGaps.Contains(MaximumGap);
        }

        private async Task SelectImages()
        {
            // Cleared before the picker opens, so a cancelled or empty pick leaves no paths and
            // AddImages then warns that no image is selected.
            ImagePaths.Clear();
            var options = new PickOptions
            {
                PickerTitle = "Select images",
                FileTypes = new FilePickerFileType(new Dictionary<Microsoft.Maui.Devices.DevicePlatform, IEnumerable<string>>
                {
                    { Microsoft.Maui.Devices.DevicePlatform.WinUI, new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp" } }
                })
            };

            var result = await FilePicker.Default.PickMultipleAsync(options);

            if (result != null && result.Any())
            {
                // The field can show only one path, so the first picked file stands for the whole
                // selection.
                _imagePath = result.FirstOrDefault()!.FullPath;
                foreach (var item in result)
                {
                    ImagePaths.Add(item.FullPath);
                }
            }
        }

        private async Task SaveSettings()
        {
            // 10800 is the cap that the alert names, above the largest predefined option (10080).
            // Custom input can exceed it, so the cap is checked here.
            if (MaximumGap > 10800 || MinimumGap > 10800)
            {
                await InvokeService.ShowAlert(Lang.Term("upload.alert-cannotSave"), Lang.Term("upload.alert-maxTimeLimit"), "warning");
                return;
            }

            // The minimum must be strictly below the maximum, so 60 and 60 is rejected. Both range
            // checks run before the account check, so they alert even when nothing is selected.
            if (MinimumGap >= MaximumGap)
            {
                await InvokeService.ShowAlert(Lang.Term("upload.alert-cannotSave"), Lang.Term("upload.alert-minTimeLessThanMax"), "warning");
                return;
            }

            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("upload.alert-info"), Lang.Term("upload.alert-pleaseSelectAccountOrBoard"), "info");
                return;
            }

            // The record is written for the current board, account and task type, and
            // LoadImageSetting reads it back under those keys.
            Db.AutoPostMgr.SaveForAutoPost(board.Id, account.Id, MinimumGap, MaximumGap, IsImageAutoPin, IsImageAutoQueue, ImageTitle, ImageDescription, Link, 0, VelvotiaModels.DBGlobals.TaskType.UploadImage);

            await InvokeService.ShowAlert(Lang.Term("upload.alert-saved"), Lang.Term("upload.alert-savedMessage"), "success");
        }

        private async Task AddImages()
        {
            var account = AccService.SelectedAccount;
            var board = AccService.CurrentBoard;

            if (account == null || board == null)
            {
                await InvokeService.ShowAlert(Lang.Term("upload.alert-info"), Lang.Term("upload.alert-pleaseSelectAccountOrBoard"), "info");
                return;
            }

            // The null or empty check catches a cancelled pick, because SelectImages clears this
            // list before the picker opens.
            if (ImagePaths == null || ImagePaths.Count == 0)
            {
                await InvokeService.ShowAlert(Lang.Term("upload.alert-cannotSave"), Lang.Term("upload.alert-pleaseSelectImg"), "warning");
                return;
            }

            // If the feature check fails, the upgrade popup is shown and no image is stored.
            if (!await Globals.IsFeatureAllowed("saveUpload", 1, AppState, Db))
            {
                AppState.ToggleUpgradePopup(true, Lang.Term("main.freeVersionLimitExe"));
                return;
            }

            // Split keeps surrounding spaces and drops empty pieces, so "a,,b" yields two links
            // and "a, b" yields "a" and " b".
            var linkArray = string.IsNullOrWhiteSpace(Link) ? [] : Link.Split(',', StringSplitOptions.RemoveEmptyEntries);

            foreach (var imagePath in ImagePaths)
            {
                var image = new VelvotiaModels.HarddriveImageManager.HarddriveImage
                {
                    Title = ImageTitle,
                    IsAutoQueue = IsImageAutoQueue,
                    Type = VelvotiaModels.DBGlobals.TaskType.UploadImage,
                    ImageUrl = imagePath,
                    IsQueued = false,
                    AccountId = account.Id,
                    BoardId = board.Id,
                    BoardName = board.BoardName,
                    CollectedOn = DateTime.Now
                };

                if (linkArray.Length > 0)
                {
                    // The modulo keeps the index in range even when the link list is shorter than
                    // in an earlier batch; for example _index 2 with two links selects link 0.
                    image.RedirectLink = linkArray[_index % linkArray.Length];
                    // The counter is a field that is not reset, so rotation continues between
                    // batches: with links a,b,c a batch of two images gets a and b, and the next
                    // batch starts with c.
                    _index = (_index + 1) % linkArray.Length;
                }
                else
                {
                    image.RedirectLink = string.Empty;
                }

                // Each path becomes its own record with the shared title and board data;
                // CollectedOn is read per image, so images in one batch can differ slightly in
                // time.
                Db.HarddriveImageMgr.SaveImage(image);
            }

            await InvokeService.ShowAlert("Suceess", "Images have been Added. View them on the Search Results page.", "success");
        }

        /// <summary>
        /// The link rotation position, kept for the component's lifetime and used only by
        /// AddImages.
        /// </summary>
        private int _index = 0;

        /// <summary>
        /// The list is rebuilt on every call. "Other" carries the sentinel -1, which the change
        /// handler treats as a request for the custom number input rather than as a gap.
        /// </summary>
        private List<(string Label, int Value)> GetMinGapOptions()
        {
            return new List<(string Label, int Value)>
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

        private bool showCustomInput = false;

        /// <summary>
        /// A non-numeric value is ignored. Choosing "Other" only shows the custom box and keeps
        /// MinimumGap unchanged until a number is typed, so the earlier value stays in effect.
        /// </summary>
        private void OnGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out var selected))
            {
                showCustomInput = selected == -1;
                if (!showCustomInput)
                {
                    MinimumGap = selected;
                }
            }
        }

        /// <summary>
        /// The same shape as the minimum list, but it starts at 60 minutes and has no 45-minute
        /// entry.
        /// </summary>
        private List<(string Label, int Value)> GetMaxGapOptions()
        {
            return new List<(string Label, int Value)>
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

        private bool showCustomMaxInput = false;

        /// <summary>
        /// Works like OnGapChanged, but for MaximumGap and its own custom-input flag.
        /// </summary>
        private void OnMaxGapChanged(ChangeEventArgs e)
        {
            if (int.TryParse(e.Value?.ToString(), out var selected))
            {
                showCustomMaxInput = selected == -1;
                if (!showCustomMaxInput)
                {
                    MaximumGap = selected;
                }
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Matches the tooltip initialization on first render, so that tooltips can be hidden
            // when the page is removed.
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        /// <summary>
        /// Each helper wraps its output in a region, so its own sequence numbers start fresh inside
        /// that region and do not clash with the outer numbers 0 to 20. Rows appear in the order
        /// they are called, and the five CloseElement calls at the end match the five divs opened
        /// here.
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

            RenderCheckboxRow(builder, 10, "upload.autoPin", IsImageAutoPin, value => IsImageAutoPin = value, "upload.uploadTitle1");
            RenderCheckboxRow(builder, 11, "upload.autoQueue", IsImageAutoQueue, value => IsImageAutoQueue = value, "upload.uploadTitle2");

            RenderGapRow(builder, 12, "upload.startTime", GetMinGapOptions(), showCustomInput, MinimumGap, OnGapChanged, value => MinimumGap = value);
            RenderGapRow(builder, 13, "upload.endTime", GetMaxGapOptions(), showCustomMaxInput, MaximumGap, OnMaxGapChanged, value => MaximumGap = value);

            RenderTextRow(builder, 14, "upload.addTitle", "textarea", "form-control cust-textarea", "2", "upload.enterTitle", ImageTitle, value => ImageTitle = value, "upload.uploadTitle4");
            RenderTextRow(builder, 15, "upload.addDescription", "textarea", "form-control cust-textarea", "5", "upload.enterDescription", ImageDescription, value => ImageDescription = value, "upload.uploadTitle5");
            RenderTextRow(builder, 16, "upload.link", "input", "form-control cust-form", null, "upload.enterUrl", Link, value => Link = value, "upload.uploadTitle6");

            RenderActionRow(builder, 17, "btn btn-theme-3 btn-width-200", SaveSettings, "button.saveSettings");

            builder.AddMarkupContent(18, "<h5 class=\"line-content\">Upload Images</h5>");

            // The image picker row is built inline in its own region because its control is a
            // read-only text input that opens the file picker on click, which fits none of the row
            // helpers.
            builder.OpenRegion(19);
            OpenRow(builder, "upload.images", false);
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "type", "text");
            builder.AddAttribute(12, "title", "select images");
            builder.AddAttribute(13, "class", "form-control cust-form");
            builder.AddAttribute(14, "readonly");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectImages));
            builder.AddAttribute(16, "value", _imagePath);
            builder.CloseElement();
            CloseRow(builder, "upload.uploadTitle7");
            builder.CloseRegion();

            RenderActionRow(builder, 20, "btn btn-theme-3", AddImages, "upload.uploadImages");

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Leaves two elements open, the row div and the form-int div, so the caller can add its
        /// control inside; every call must be followed by CloseRow, which closes both.
        /// </summary>
        private static void OpenRow(RenderTreeBuilder builder, string labelKey, bool inMinutes)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-int-con mb-3");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "w-350");
            builder.AddContent(4, Lang.Term(labelKey));
            if (inMinutes)
            {
                builder.AddMarkupContent(5, " <br>");
                builder.AddContent(6, Lang.Term("upload.inMinutes"));
            }
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-int");
        }

        /// <summary>
        /// Its sequence numbers start at 90 so that, within a region, they stay above the control
        /// numbers (10 to 22) that the callers use. The four closes end the image, the button, the
        /// form-int div and the row div opened by OpenRow.
        /// </summary>
        private static void CloseRow(RenderTreeBuilder builder, string helpKey)
        {
            builder.OpenElement(90, "button");
            builder.AddAttribute(91, "class", "btn btn-trasparent p-0");
            builder.OpenElement(92, "img");
            builder.AddAttribute(93, "src", "images/help.png");
            builder.AddAttribute(94, "width", "35");
            builder.AddAttribute(95, "alt", "image");
            builder.AddAttribute(96, "data-bs-toggle", "tooltip");
            builder.AddAttribute(97, "data-bs-placement", "right");
            builder.AddAttribute(98, "data-bs-title", Lang.Term(helpKey));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The binder writes the new checkbox state through setValue. SetUpdatesAttributeName tells
        /// the renderer that this handler changes "checked", so the checkbox state and the
        /// component value stay matched when the page redraws.
        /// </summary>
        private void RenderCheckboxRow(RenderTreeBuilder builder, int sequence, string labelKey, bool value, Action<bool> setValue, string helpKey)
        {
            builder.OpenRegion(sequence);
            OpenRow(builder, labelKey, false);
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "type", "checkbox");
            builder.AddAttribute(12, "class", "form-check-input cust-check-input");
            builder.AddAttribute(13, "height", "2.5em");
            builder.AddAttribute(14, "width", "2.5em");
            builder.AddAttribute(15, "checked", BindConverter.FormatValue(value));
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            CloseRow(builder, helpKey);
            builder.CloseRegion();
        }

        /// <summary>
        /// The select drives the custom-input flag through onSelect, while the optional number box
        /// binds directly through setValue. Both gap rows share the same help text key.
        /// </summary>
        private void RenderGapRow(RenderTreeBuilder builder, int sequence, string labelKey, List<(string Label, int Value)> options, bool showCustom, int value, Action<ChangeEventArgs> onSelect, Action<int> setValue)
        {
            builder.OpenRegion(sequence);
            OpenRow(builder, labelKey, true);
            builder.OpenElement(10, "select");
            builder.AddAttribute(11, "class", "form-control cust-form");
            builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onSelect));
            foreach (var option in options)
            {
                builder.OpenElement(13, "option");
                builder.AddAttribute(14, "value", option.Value);
                // A null value leaves out the attribute. In custom mode "Other" is marked;
                // otherwise the option equal to value is marked, so 120 marks "2 Hours (120 min)".
                builder.AddAttribute(15, "selected", option.Value == (showCustom ? -1 : value) ? "selected" : null);
                builder.AddContent(16, option.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            if (showCustom)
            {
                builder.OpenElement(17, "input");
                builder.AddAttribute(18, "type", "number");
                builder.AddAttribute(19, "class", "form-control cust-form");
                builder.AddAttribute(20, "placeholder", Lang.Term("upload.enterCustomTime"));
                // Invariant culture formats and parses the number the same way whatever the device
                // locale is.
                builder.AddAttribute(21, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
                builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            CloseRow(builder, "upload.uploadTitle3");
            builder.CloseRegion();
        }

        private void RenderTextRow(RenderTreeBuilder builder, int sequence, string labelKey, string element, string cssClass, string rows, string placeholderKey, string value, Action<string> setValue, string helpKey)
        {
            builder.OpenRegion(sequence);
            OpenRow(builder, labelKey, false);
            builder.OpenElement(10, element);
            // A null rows value means a single-line input, which gets type="text"; any other value
            // means a textarea that receives the rows attribute instead. The link row is the only
            // caller that passes null.
            if (rows == null)
            {
                builder.AddAttribute(11, "type", "text");
            }
            builder.AddAttribute(12, "class", cssClass);
            if (rows != null)
            {
                builder.AddAttribute(13, "rows", rows);
            }
            builder.AddAttribute(14, "placeholder", Lang.Term(placeholderKey));
            builder.AddAttribute(15, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            CloseRow(builder, helpKey);
            builder.CloseRegion();
        }

        /// <summary>
        /// EventCallback created with this component as receiver re-renders the component after the
        /// handler's task completes, which is how the image field shows the newly picked path. Both
        /// buttons share the same save icon.
        /// </summary>
        private void RenderActionRow(RenderTreeBuilder builder, int sequence, string buttonClass, Func<Task> onClick, string textKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-int-con mb-4 flex-lg-row flex-column");
            builder.AddMarkupContent(2, "<label class=\"w-350\">&nbsp;</label>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "form-int flex-wrap");
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", buttonClass);
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddMarkupContent(8, "<img src=\"images/save-icon.png\" width=\"22\" alt=\"image\"> ");
            builder.AddContent(9, Lang.Term(textKey));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
