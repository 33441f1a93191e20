/*
 * A Blazor component that renders a four-field form (title, description, image URL, link) and
 * posts a pin built from those values to the selected account's current board when its button is
 * clicked. Each field is bound two-way through RenderField, whose change callbacks write edits
 * back into the public properties that PinNow reads at click time. PinNow checks a feature
 * allowance, calls Pinterest.PostPin, saves a report marked as success or error, and shows an
 * alert. Tooltips are set up through JS interop after the first render and hidden again when the
 * component is disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Classes;
using TorsaVel.Services;

namespace TorsaVel.Views.Pages.Pin;
public class PinManually : ComponentBase, IAsyncDisposable
{
    [Inject] private Update.Updater Updater { get; set; } = null!;
    [Inject] private HttpClient HttpClient { get; set; } = null!;
    [Inject] private Api.VelvotiaAIApi VelvotiaAIApi { get; set; } = null!;
    [Inject] private Api.Pinterest Pinterest { get; set; } = null!;
    [Inject] private LoginMgr LoginMgr { get; set; } = null!;
    [Inject] private AppState AppState { get; set; } = null!;
    [Inject] private LoadingService LoadService { get; set; } = null!;
    [Inject] private TaskRunnerService TaskRunnerService { get; set; } = null!;
    [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; } = null!;
    [Inject] private NavigationService NavService { get; set; } = null!;
    [Inject] private AccountService AccService { get; set; } = null!;
    [Inject] private NavigationManager Navigator { get; set; } = null!;
    [Inject] private InvokeService InvokeService { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private VelvotiaModels.DBManager Db { get; set; } = null!;

    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string ImageUrl { get; set; } = string.Empty;
    public string Link { get; set; } = string.Empty;

    /// <summary>
    /// Runs the tooltip setup once, on the first render, after the form elements carrying the
    /// tooltip attributes are in the DOM.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }

    private async Task PinNow()
    {
        // If the "PostPin" allowance check fails, the upgrade popup is shown and the method
        // returns before any pin is built or posted.
        if (!await Globals.IsFeatureAllowed("PostPin", 1, AppState, Db))
        {
            AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
            return;
        }

        var account = AccService.SelectedAccount;
        var board = AccService.CurrentBoard;
        // The pin takes whatever the properties hold now. These are updated on the onchange event,
        // which fires when a field loses focus, not on every keystroke.
        var pin = new VelvotiaModels.PinManager.Pin
        {
            Title = Title,
            Description = Description,
            ImageUrl = ImageUrl,
            Link = Link,
            BoardId = board.Id
        };

        (bool, string) result = await Pinterest.PostPin(pin, account, board);
        // Item1 is the success flag. Item2 is used as the redirect link on success and as the
        // error text shown to the user on failure.
        if (result.Item1)
        {
            pin.RedirectLink = result.Item2;
            // The second-to-last argument is false here and true in the failure branch, so it
            // marks the report as an error. The account name is joined as first name, a space,
            // then last name.
            Db.ReportMgr.SaveReport(result.Item2, AccService.SelectedAccount.Id, AccService.CurrentBoard.Id, AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName, AccService.CurrentBoard.BoardName, VelvotiaModels.DBGlobals.TaskType.Pin, false, pin.Id);
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.success"), Globals.Lang.Term("pin.alert-imageHasSuccessPinned") + board.BoardName, "success");
        }
        else
        {
            Db.ReportMgr.SaveReport(result.Item2, AccService.SelectedAccount.Id, AccService.CurrentBoard.Id, AccService.SelectedAccount.FirstName + " " + AccService.SelectedAccount.LastName, AccService.CurrentBoard.BoardName, VelvotiaModels.DBGlobals.TaskType.Pin, true, pin.Id);
            await InvokeService.ShowAlert(Globals.Lang.Term("pin.alert-error"), Globals.Lang.Term("pin.alert-pinNotPosted") + result.Item2, "error");
        }
    }

    /// <summary>
    /// Hides any open tooltips through JS interop so none stay on screen after the component is
    /// removed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff one render against the next.
    /// Each RenderField call sits in its own region (10 to 13), which gives it a separate sequence
    /// scope, so its reused numbers 0 to 22 don't clash with the outer ones or with each other.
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
        builder.AddAttribute(9, "class", "pin-sec");

        builder.OpenRegion(10);
        RenderField(builder, "mb-2", "pin.title", false, "pin.enterTitleOfPin", Title, value => Title = value, "pin.tooltipEnterTitleOfPin");
        builder.CloseRegion();

        builder.OpenRegion(11);
        RenderField(builder, "mb-2", "pin.description", true, "pin.enterDiscription", Description, value => Description = value, "pin.tooltipEnterDescription");
        builder.CloseRegion();

        builder.OpenRegion(12);
        RenderField(builder, "mb-2", "pin.imageUrl", false, "pin.enterImageUrl", ImageUrl, value => ImageUrl = value, "pin.tooltipEnterUrl");
        builder.CloseRegion();

        builder.OpenRegion(13);
        RenderField(builder, "mb-4", "pin.link", false, "pin.enterUrl", Link, value => Link = value, "pin.pinTitleLink");
        builder.CloseRegion();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "form-int-con mb-4 flex-lg-row flex-column");
        builder.AddMarkupContent(16, "<label>&nbsp;</label>\r\n");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "form-int");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "btn btn-theme-3 btn-width-200");
        // The click is wired to PinNow through an EventCallback on this component, so the
        // component re-renders after the handler finishes.
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PinNow));
        builder.AddMarkupContent(22, "<img src=\"images/pinicon.png\" width=\"22\" alt=\"image\"> ");
        builder.AddContent(23, Globals.Lang.Term("pin.pinNow"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds one labelled field followed by a help icon with a tooltip. The multiline flag chooses
    /// a five-row textarea or a single-line text input.
    /// </summary>
    private void RenderField(RenderTreeBuilder builder, string margin, string labelKey, bool multiline, string placeholderKey, string value, Action<string> setValue, string tooltipKey)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"form-int-con {margin}");
        builder.OpenElement(2, "label");
        builder.AddContent(3, Globals.Lang.Term(labelKey));
        builder.CloseElement();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "form-int");
        builder.OpenElement(6, multiline ? "textarea" : "input");
        // The two branches use distinct sequence numbers (7 and 8 against 9 and 10), so switching
        // element type never has one branch's attributes matched against the other's during
        // diffing.
        if (multiline)
        {
            builder.AddAttribute(7, "class", "form-control cust-textarea");
            builder.AddAttribute(8, "rows", "5");
        }
        else
        {
            builder.AddAttribute(9, "type", "text");
            builder.AddAttribute(10, "class", "form-control cust-form");
        }
        builder.AddAttribute(11, "placeholder", Globals.Lang.Term(placeholderKey));
        // The value, onchange binder and SetUpdatesAttributeName calls together repeat what @bind
        // generates. The binder converts the posted string and passes it to setValue, and the last
        // call tells the renderer that the element changes "value" itself, so the DOM stays in
        // sync.
        builder.AddAttribute(12, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "btn btn-trasparent p-0");
        builder.OpenElement(16, "img");
        builder.AddAttribute(17, "src", "images/help.png");
        builder.AddAttribute(18, "width", "35");
        builder.AddAttribute(19, "alt", "image");
        // These are Bootstrap tooltip data attributes. The tooltip text is looked up through the
        // same localisation call as the label and placeholder.
        builder.AddAttribute(20, "data-bs-toggle", "tooltip");
        builder.AddAttribute(21, "data-bs-placement", "right");
        builder.AddAttribute(22, "data-bs-title", Globals.Lang.Term(tooltipKey));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
