/*
 * Edits and saves one account's AI image-generation settings for the current board, in a Blazor
 * component whose markup is built by hand in code. On initialization it reads the stored settings
 * record for the selected account, the current board and the image-generation task type, and
 * copies it into bindable properties. Each form row reads those properties and writes user changes
 * back to them. Saving checks membership level and credits, then copies the properties into the
 * same record, creating one if none was loaded. Topics are a list on screen and a comma-joined
 * string in storage, and help tooltips are started by JavaScript after the first render and hidden
 * on dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CommunityToolkit.Maui.Storage;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using System.Globalization;
using System.Net.Http;
using static VelvotiaModels.AISettingsManager;
using static TorsaVel.Classes.Globals;
using static VelvotiaModels.DBGlobals;
using Microsoft.JSInterop;

namespace TorsaVel.Views.Pages.ImageAI;

public class ImageGeneratorAI : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Services supplied by Blazor's dependency injection after construction, so they can be used
    /// from OnInitialized onward but not in a constructor.
    /// </summary>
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
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private DBManager Db { get; set; }

    /// <summary>
    /// Bound to the auto-pin checkbox and copied into the record on save.
    /// </summary>
    public bool IsAutoPost { get; set; }

    /// <summary>
    /// Gaps are in minutes. The defaults 45 and 60 are the first entries of the min and max preset
    /// lists, so a page with no saved settings shows presets and no custom number box.
    /// </summary>
    public int MinGap { get; set; } = 45;
    public int MaxGap { get; set; } = 60;

    /// <summary>
    /// Text currently typed in the topic box. It reaches TopicsList only when AddTopic runs.
    /// </summary>
    public string ImageTopic { get; set; } = string.Empty;
    public List<string> TopicsList { get; set; } = new();
    /// <summary>
    /// Each of these defaults is one of the Value strings in the matching option array below, so
    /// the dropdowns start on a real option.
    /// </summary>
    public string TextAIModel { get; set; } = "gpt-4o-mini";
    public string ImageAIModel { get; set; } = "FluxSchnell";
    public string ImageRatio { get; set; } = "2:3";
    public string ImageStyle { get; set; } = "realistic";
    public string WebsiteLink { get; set; } = string.Empty;

    /// <summary>
    /// True when the gap is not one of the presets. The dropdown then selects the "Other" entry
    /// (-1) and a number box is shown for a free value.
    /// </summary>
    private bool _isShowCustomMinInput = false;
    private bool _isShowCustomMaxInput = false;
    /// <summary>
    /// The record loaded for this account and board, kept so that SaveSettings updates that same
    /// record instead of building a new one each time.
    /// </summary>
    private AISettings? _settings;

    /// <summary>
    /// Value is what is stored in the settings and used as the option value, while TermKey is
    /// looked up with Lang.Term for the visible label.
    /// </summary>
    private static readonly (string Value, string TermKey)[] TextModelOptions =
    {
        ("gpt-4o-mini", "imageGeneration.gpt4oMini"),
        ("gpt-4o", "imageGeneration.gpt4o")
    };

    private static readonly (string Value, string TermKey)[] ImageModelOptions =
    {
        ("IdeogramV2a", "imageGeneration.ideogram"),
        ("FluxSchnell", "imageGeneration.flux"),
        ("GPT_Image_1", "imageGeneration.gptImage")
    };

    private static readonly (string Value, string TermKey)[] RatioOptions =
    {
        ("2:3", "imageGeneration.ratioPortrait"),
        ("3:2", "imageGeneration.ratioLandscape"),
        ("1:1", "imageGeneration.ratioSquare")
    };

    /// <summary>
    /// Values are stored verbatim. Editing one of these strings means a record saved with the old
    /// text no longer matches any option.
    /// </summary>
    private static readonly (string Value, string TermKey)[] StyleOptions =
    {
        ("realistic", "imageGeneration.styleRealistic"),
        ("cartoon", "imageGeneration.styleCartoon"),
        ("abstract", "imageGeneration.styleAbstract"),
        ("minimalistic", "imageGeneration.styleMinimalistic"),
        ("real photograph", "imageGeneration.styleRealPhotograph"),
        ("hyper realistic", "imageGeneration.styleHyperRealistic"),
        ("painting", "imageGeneration.stylePainting"),
        ("renaissance", "imageGeneration.styleRenaissance"),
        ("surreal", "imageGeneration.styleSurreal"),
        ("drawing", "imageGeneration.styleDrawing"),
        ("oil pain", "imageGeneration.styleOilPaint"),
        ("wax crayon", "imageGeneration.styleWaxCrayon"),
        ("comic book", "imageGeneration.styleComicBook"),
        ("anime", "imageGeneration.styleAnime"),
        ("pixal art", "imageGeneration.stylePixelArt"),
        ("pixar cartoon", "imageGeneration.stylePixarCartoon"),
        ("90s cartoon", "imageGeneration.style90sCartoon"),
        ("water colour", "imageGeneration.styleWaterColour"),
        ("3D character", "imageGeneration.style3DCharacter"),
        ("manga", "imageGeneration.styleManga"),
        ("steampunk", "imageGeneration.styleSteampunk"),
        ("black and white photography", "imageGeneration.styleBlackWhitePhoto"),
        ("black and white sketch", "imageGeneration.styleBlackWhiteSketch")
    };

    protected override void OnInitialized()
    {
        // Runs synchronously before the first render, so the first render already shows the saved
        // values.
        LoadAISettings();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The help icons carrying the tooltip data attributes exist in the browser only after the
        // first render, so the tooltip setup is invoked once at that point.
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }

    private void LoadAISettings()
    {
        // Both are dereferenced without a null check, so a selected account and a current board
        // must exist before this page initializes.
        var account = AccService.SelectedAccount;
        var board = AccService.CurrentBoard;

        _settings = Db.AISettingsMgr.Get(account.Id, board.Id, TaskType.ImageGeneration);

        if (_settings != null)
        {
            IsAutoPost = _settings.IsAutoPost;
            TextAIModel = _settings.TextAIModel;
            ImageAIModel = _settings.ImageAIModel;
            ImageRatio = _settings.ImageRatio;
            ImageStyle = _settings.ImageStyle;
            // Reverses the comma join done on save, for example "cats,dogs" becomes
            // ["cats","dogs"]. An empty stored string splits into one empty entry, and a topic
            // that contained a comma comes back as two topics.
            TopicsList = _settings.ImageTopics.Split(',').ToList();
            WebsiteLink = _settings.WebsiteLink;
            MinGap = _settings.MinGap;
            MaxGap = _settings.MaxGap;

            // Example: a stored MinGap of 75 is not a min preset, so the custom box is shown with
            // 75 and "Other" is selected. A stored MaxGap of 60 is a preset, so it shows in the
            // dropdown only.
            var presetMinGap = GetMinGapOptions().Select(g => g.Value);
            var presetMaxGap = GetMaxGapOptions().Select(g => g.Value);
            _isShowCustomMinInput = !presetMinGap.Contains(MinGap);
            _isShowCustomMaxInput = !presetMaxGap.Contains(MaxGap);
        }
    }

    private void AddTopic()
    {
        // An empty box adds nothing. Whitespace-only text is not empty and is added, and
        // duplicates are added again.
        if (!string.IsNullOrEmpty(ImageTopic))
        {
            TopicsList.Add(ImageTopic);
        }

        // The box is cleared whether or not a topic was added.
        ImageTopic = string.Empty;
    }

    private void RemoveTopic(string topic)
    {
        // Removes the first entry equal to the string, so with duplicates one click removes one
        // occurrence.
        TopicsList.Remove(topic);
    }

    private void OnMinGapChanged(ChangeEventArgs e)
    {
        // The select sends its option value as text. A value that does not parse as an int leaves
        // everything unchanged.
        if (int.TryParse(e.Value.ToString(), out int selectedValue))
        {
            // Choosing "Other" (-1) keeps the previous MinGap until the number box changes it, so
            // -1 is never stored as a gap.
            _isShowCustomMinInput = selectedValue == -1;
            if (!_isShowCustomMinInput)
            {
                MinGap = selectedValue;
            }
        }
    }

    private void OnMaxGapChanged(ChangeEventArgs e)
    {
        // Mirrors OnMinGapChanged for the maximum gap.
        if (int.TryParse(e.Value.ToString(), out int selectedValue))
        {
            _isShowCustomMaxInput = selectedValue == -1; // -1 means "Other"
            if (!_isShowCustomMaxInput)
            {
                MaxGap = selectedValue;
            }
        }
    }

    /// <summary>
    /// Rebuilt on every call. The Value column is minutes and the Text column is shown as is,
    /// without Lang.Term.
    /// </summary>
    private List<(string Text, int Value)> GetMinGapOptions()
    {
        return new List<(string Text, int Value)>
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
    /// Same entries as the minimum list without the 45-minute preset.
    /// </summary>
    private List<(string Text, int Value)> GetMaxGapOptions()
    {
        return new List<(string Text, int Value)>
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

    private async Task SaveSettings()
    {
        // Membership checks run first and return before anything is written, so Elite and Free
        // users only see the upgrade popup.
        if (AppState.UserLevel is AppState.MembershipLevel.ELITE)
        {
            AppState.ToggleUpgradePopup(true, "AI features are not available in Elite version");
            return;
        }

        if (AppState.UserLevel is AppState.MembershipLevel.FREE)
        {
            AppState.ToggleUpgradePopup(true, "AI features are not available in the Free version.");
            return;
        }

        // The threshold is strict: 249 credits opens the credit popup and nothing is saved, while
        // 250 proceeds.
        if (AppState.Credits < 250)
        {
            AppState.ShowCreditPopup("AI features are currently disabled due to low credits. Please top up to ensure seamless generation and posting of pins using AI.");
            return;
        }

        var account = AccService.SelectedAccount;
        var board = AccService.CurrentBoard;

        // With no record loaded, the first save creates one. Later saves in the same page update
        // the object already held.
        _settings ??= new();
        _settings.AccountId = account.Id;
        _settings.BoardId = board.Id;
        _settings.IsAutoPost = IsAutoPost;
        _settings.MinGap = MinGap;
        _settings.MaxGap = MaxGap;
        _settings.TextAIModel = TextAIModel;
        _settings.ImageAIModel = ImageAIModel;
        _settings.ImageRatio = ImageRatio;
        _settings.ImageStyle = ImageStyle;
        _settings.WebsiteLink = WebsiteLink;
        // Stored in the comma-separated form that LoadAISettings splits, for example
        // ["cats","dogs"] becomes "cats,dogs".
        _settings.ImageTopics = string.Join(",", TopicsList);
        _settings.Type = TaskType.ImageGeneration;
        _settings.LastUpdatedOn = DateTime.Now;
        // Both timestamps get the same current local time on each save.
        _settings.NextUpdatedOn = DateTime.Now;

        var result = Db.AISettingsMgr.SaveSettings(_settings);
        // Only a successful save gives feedback. A false result shows nothing.
        if (result)
        {
            await InvokeService.ShowAlert(Lang.Term("imageGeneration.saved"), Lang.Term("imageGeneration.savedSettingMsg"), "success");
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Closes any tooltip popups, such as those opened from this page's help icons, when the
        // component is torn down.
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }

    /// <summary>
    /// Sequence numbers are fixed literals per source position, which Blazor's diffing relies on to
    /// match elements between renders. They must not be computed or reused for different positions.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "middle-sec middle-sec-main scrollable");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "container-fluid");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "style", "padding: 10px;font-weight: bold;font-size: larger; margin-bottom: 1rem;");
        builder.AddContent(8, Lang.Term("imageGeneration.imageGenerationMsg"));
        // AddContent HTML-encodes the translated text, while AddMarkupContent inserts the line
        // breaks as raw HTML.
        builder.AddMarkupContent(9, " <br> ");
        builder.AddContent(10, Lang.Term("imageGeneration.imageGenerationMsg2"));
        builder.AddMarkupContent(11, " <br>");
        builder.AddContent(12, Lang.Term("imageGeneration.imageGenerationMsg3"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "row justify-content-between");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "col-md-12");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "setting-sec");

        // Rows render top to bottom in this order. Each helper opens a region under its own
        // sequence number, so its internal numbering can restart at 0 without clashing with these
        // numbers or with the other helpers.
        RenderAutoPostRow(builder, 19);
        // The last two arguments give the select handler and a setter used by the custom number
        // box, so one helper serves both the min and max rows.
        RenderGapRow(builder, 20, "imageGeneration.minGapBetweenPins", GetMinGapOptions(), _isShowCustomMinInput, MinGap, OnMinGapChanged, value => MinGap = value);
        RenderGapRow(builder, 21, "imageGeneration.maxGapBetweenPins", GetMaxGapOptions(), _isShowCustomMaxInput, MaxGap, OnMaxGapChanged, value => MaxGap = value);
        RenderSelectRow(builder, 22, "imageGeneration.textAiModel", TextAIModel, value => TextAIModel = value, TextModelOptions, "imageGeneration.chooseTextAiModel");
        RenderSelectRow(builder, 23, "imageGeneration.imageAiModel", ImageAIModel, value => ImageAIModel = value, ImageModelOptions, "imageGeneration.chooseImageAiModel");
        RenderSelectRow(builder, 24, "imageGeneration.imageRatio", ImageRatio, value => ImageRatio = value, RatioOptions, "imageGeneration.chooseImageRatioModel");
        RenderSelectRow(builder, 25, "imageGeneration.imageStyle", ImageStyle, value => ImageStyle = value, StyleOptions, "imageGeneration.chooseImageStyle");
        RenderTopicInputRow(builder, 26);
        RenderTopicListRow(builder, 27);
        RenderLinkRow(builder, 28);

        // Save row. The empty label takes the label column's width, so the button lines up under
        // the inputs.
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "form-int-con mb-4 flex-lg-row flex-column");
        builder.AddMarkupContent(31, "<label class=\"w-350\">&nbsp;</label>");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "form-int flex-wrap");
        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "class", "btn btn-theme-3 btn-width-200");
        // Creating the callback with this as receiver makes the component re-render after
        // SaveSettings finishes.
        builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
        builder.AddMarkupContent(37, "<img src=\"images/pinicon.png\" width=\"22\" alt=\"image\"> ");
        builder.AddContent(38, Lang.Term("imageGeneration.saveSettings"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Closes, innermost first: the setting section, the column, the row, the container and the
        // outer scroll div.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the auto-pin checkbox with two-way binding to IsAutoPost, followed by its help icon.
    /// </summary>
    private void RenderAutoPostRow(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-int-con mb-3");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "w-350");
        builder.AddContent(4, Lang.Term("imageGeneration.autoPin"));
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "form-int");
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "type", "checkbox");
        builder.AddAttribute(9, "class", "form-check-input cust-check-input");
        builder.AddAttribute(10, "height", "2.5em");
        builder.AddAttribute(11, "width", "2.5em");
        // The checked attribute comes from IsAutoPost, and the binder below writes the new bool
        // back on change.
        builder.AddAttribute(12, "checked", BindConverter.FormatValue(IsAutoPost));
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => IsAutoPost = value, IsAutoPost));
        // Tells the renderer that the change event updates the checked attribute, so diffing does
        // not undo the browser's own checkbox state.
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        AddHelpButton(builder, 14, "imageGeneration.imageGenerationTitle1");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws a gap dropdown plus an optional number box. The select is not value-bound; the current
    /// choice is shown by marking one option as selected.
    /// </summary>
    private void RenderGapRow(RenderTreeBuilder builder, int sequence, string labelKey, List<(string Text, int Value)> options, bool isCustom, int gap, Action<ChangeEventArgs> onSelected, Action<int> setGap)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-int-con mb-3");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "w-350");
        builder.AddContent(4, Lang.Term(labelKey));
        builder.AddMarkupContent(5, " <br> ");
        builder.AddContent(6, Lang.Term("imageGeneration.inMinutes"));
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "form-int");
        builder.OpenElement(9, "select");
        builder.AddAttribute(10, "class", "form-control cust-form");
        // Changes go to onSelected (OnMinGapChanged or OnMaxGapChanged), which parses the option
        // value and decides whether the custom box is needed.
        builder.AddAttribute(11, "onchange", EventCallback.Factory.Create(this, onSelected));
        foreach (var option in options)
        {
            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "value", option.Value);
            // A null value leaves the attribute out. Example: gap 75 with isCustom true selects
            // the -1 "Other" option, and gap 90 with isCustom false selects the 90 option.
            builder.AddAttribute(14, "selected", option.Value == (isCustom ? -1 : gap) ? "selected" : null);
            builder.AddContent(15, option.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
        if (isCustom)
        {
            builder.OpenElement(16, "input");
            builder.AddAttribute(17, "type", "number");
            builder.AddAttribute(18, "class", "form-control cust-form");
            builder.AddAttribute(19, "placeholder", Lang.Term("pin.enterCustomTime"));
            // Formats and parses with the invariant culture, so the number box text does not
            // depend on the user's locale.
            builder.AddAttribute(20, "value", BindConverter.FormatValue(gap, CultureInfo.InvariantCulture));
            // setGap writes straight into MinGap or MaxGap. Because the custom flag stays true,
            // the box remains visible while the user edits it.
            builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, setGap, gap, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
        AddHelpButton(builder, 22, "imageGeneration.imageGenerationTitle3");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws a label, a value-bound select over the given option array and a help icon. Any of the
    /// four string settings can use it through its setter delegate.
    /// </summary>
    private void RenderSelectRow(RenderTreeBuilder builder, int sequence, string labelKey, string value, Action<string> setValue, (string Value, string TermKey)[] options, string helpKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-int-con mb-3");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "w-350");
        builder.AddContent(4, Lang.Term(labelKey));
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "form-int");
        builder.OpenElement(7, "select");
        builder.AddAttribute(8, "class", "form-control cust-form");
        // The select's value is the stored Value string. The binder writes the chosen option's
        // Value back through setValue.
        builder.AddAttribute(9, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        foreach (var option in options)
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", option.Value);
            builder.AddContent(13, Lang.Term(option.TermKey));
            builder.CloseElement();
        }
        builder.CloseElement();
        AddHelpButton(builder, 14, helpKey);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws the topic text box and the Add button. The box is bound on the change event, which
    /// fires when the field loses focus, such as when the Add button is clicked, so ImageTopic is
    /// set before AddTopic reads it.
    /// </summary>
    private void RenderTopicInputRow(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-int-con mb-1");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "w-350");
        builder.AddContent(4, Lang.Term("imageGeneration.addTopic"));
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "form-int");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "int-wbtn");
        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "type", "text");
        builder.AddAttribute(11, "class", "form-control cust-form");
        builder.AddAttribute(12, "placeholder", Lang.Term("imageGeneration.enterTopic"));
        builder.AddAttribute(13, "value", BindConverter.FormatValue(ImageTopic));
        builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ImageTopic = value, ImageTopic));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "btn btn-theme-2 btn-width-200 clear-btn");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddTopic));
        builder.AddMarkupContent(18, "<img src=\"images/addicon.png\" width=\"22\" alt=\"image\">");
        builder.AddMarkupContent(19, "<span class=\"clear-txt\">Add Topic</span>");
        builder.CloseElement();
        builder.CloseElement();
        AddHelpButton(builder, 20, "imageGeneration.imageGenerationAddTopic");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lists each topic with a remove button. Items are matched by position, since no key is set.
    /// </summary>
    private void RenderTopicListRow(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-int-con mb-4");
        builder.AddMarkupContent(2, "<label class=\"w-350\"></label>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "form-int");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "int-wbtn");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "url-con-sec");
        // Guards against a null list as well as an empty one. The container div is drawn either
        // way.
        if (TopicsList != null && TopicsList.Any())
        {
            foreach (var topic in TopicsList)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "url-item-con");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "url-title");
                builder.AddContent(13, topic);
                builder.CloseElement();
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "class", "btn btn-transparent btn-url-cross");
                // Each foreach iteration has its own topic variable, so every button removes the
                // topic it was drawn next to.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveTopic(topic)));
                builder.AddMarkupContent(17, "<img src=\"images/remove.png\" width=\"24\" alt=\"image\">");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        // A fully transparent help image still takes up space, so this row's columns line up with
        // rows that have a visible help icon.
        builder.AddMarkupContent(18, "<button class=\"btn btn-trasparent p-0\"><img src=\"images/help.png\" style=\"opacity:0 \" width=\"35\" alt=\"image\"></button>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws the website link text box, bound to WebsiteLink on change, with its help icon.
    /// </summary>
    private void RenderLinkRow(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-int-con mb-3");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "w-350");
        builder.AddContent(4, Lang.Term("imageGeneration.link"));
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "form-int");
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "type", "text");
        builder.AddAttribute(9, "class", "form-control cust-form");
        builder.AddAttribute(10, "placeholder", Lang.Term("imageGeneration.enterLink"));
        builder.AddAttribute(11, "value", BindConverter.FormatValue(WebsiteLink));
        builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => WebsiteLink = value, WebsiteLink));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        AddHelpButton(builder, 13, "imageGeneration.imageGenerationLink");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws a help icon carrying Bootstrap tooltip data attributes with localized text. These
    /// icons are what the initializeTooltips call attaches tooltips to after the first render, and
    /// the region keeps the numbers 0 to 8 local to each call.
    /// </summary>
    private static void AddHelpButton(RenderTreeBuilder builder, int sequence, string titleKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-trasparent p-0");
        builder.OpenElement(2, "img");
        builder.AddAttribute(3, "src", "images/help.png");
        builder.AddAttribute(4, "width", "35");
        builder.AddAttribute(5, "alt", "image");
        builder.AddAttribute(6, "data-bs-toggle", "tooltip");
        builder.AddAttribute(7, "data-bs-placement", "right");
        builder.AddAttribute(8, "data-bs-title", Lang.Term(titleKey));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
