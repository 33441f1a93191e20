/*
 * Renders the app's home route and keeps it in step with shared navigation, account and user-level
 * state. OnInitialized hooks StateHasChanged onto three service events so that any of them
 * re-renders the page, and Dispose removes the same three handlers; DisposeAsync runs Dispose and
 * then makes a JS call to hide tooltips. BuildRenderTree picks one of two layouts. With a selected
 * account whose Id is above zero, it shows the header, a submenu and whatever component type
 * NavService.SelectedPage names. Otherwise it shows dismissible welcome and tutorial panels,
 * driven by static Globals flags, above a fixed guide.
 */
using System.Text.Json;
using CommunityToolkit.Maui.Storage;
using CsvHelper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using TorsaVel.Views.Components;
using TorsaVel.Views.Layout;
using TorsaVel.Views.Shared;
using VelvotiaModels;

namespace TorsaVel.Views.Pages;

/// <summary>
/// The route template "/" makes this the default page. It is built in C# through RenderTreeBuilder,
/// so every element and sequence number below is written out by hand.
/// </summary>
[Route("/")]
public class Index : ComponentBase, IDisposable, IAsyncDisposable
{
    [Inject] private Updater Updater { get; set; } = default!;
    [Inject] private HttpClient HttpClient { get; set; } = default!;
    [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; } = default!;
    [Inject] private Pinterest Pinterest { get; set; } = default!;
    [Inject] private LoginMgr LoginMgr { get; set; } = default!;
    [Inject] private AppState AppState { get; set; } = default!;
    [Inject] private LoadingService LoadService { get; set; } = default!;
    [Inject] private TaskRunnerService TaskRunnerService { get; set; } = default!;
    [Inject] private IFileSaver FileSaver { get; set; } = default!;
    [Inject] private NavigationService NavService { get; set; } = default!;
    [Inject] private AccountService AccService { get; set; } = default!;
    [Inject] private NavigationManager Navigator { get; set; } = default!;
    [Inject] private InvokeService InvokeService { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private DBManager Db { get; set; } = default!;

    /// <summary>
    /// Subscribing StateHasChanged to these service events lets changes made elsewhere (a page
    /// switch, an account click, a level change) redraw this page without polling. Each += here is
    /// paired with a -= in Dispose, so the services stop holding a reference to a disposed
    /// component.
    /// </summary>
    protected override void OnInitialized()
    {
        NavService.OnChangePage += StateHasChanged;
        AccService.OnClickAccount += StateHasChanged;
        AppState.UserLevelChanged += StateHasChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Limited to the first render because the markup, including the elements carrying
        // data-bs-toggle attributes, exists in the DOM only after rendering. OnAfterRenderAsync
        // runs again after every later render, and the call is not repeated there.
        if (firstRender)
        {
            await JSRuntime.InvokeVoidAsync("initializeTooltips");
        }
    }

    private void HideWelcomeMsg()
    {
        // Globals is used as static state, so this flag outlives the component instance. The click
        // arrives through an EventCallback bound to this component, which re-renders afterwards,
        // and BuildRenderTree then leaves the welcome panel out.
        Globals.IsShowWelcomeMsg = false;
    }

    private void HideTutorialMsg()
    {
        // Works the same way as HideWelcomeMsg, for the tutorial panel read in the
        // IsShowTutorialMsg branch.
        Globals.IsShowTutorialMsg = false;
    }

    public void Dispose()
    {
        NavService.OnChangePage -= StateHasChanged;
        AccService.OnClickAccount -= StateHasChanged;
        AppState.UserLevelChanged -= StateHasChanged;
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribes first, so no service event can trigger a render while the JS call below is
        // pending. Because the -= lines live in Dispose, both disposal paths remove the handlers.
        Dispose();
        await JSRuntime.InvokeVoidAsync("hideAllTooltips");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers must stay constant for each source position so the renderer's diff can
        // match frames between renders. New markup needs its own unused numbers rather than a
        // renumbering of existing ones.
        builder.OpenComponent<LoadingModal>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n");
        builder.OpenComponent<Header>(2);
        builder.CloseComponent();
        // Both checks must pass. A null account, or one with Id 0 or below, counts as no selection
        // and falls through to the welcome layout.
        if (AccService.SelectedAccount is not null && AccService.SelectedAccount.Id > 0)
        {
            builder.OpenComponent<SubMenu>(3);
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n    ");
            builder.OpenComponent<DynamicComponent>(5);
            // DynamicComponent instantiates the component type passed as Type. When NavService
            // raises OnChangePage, this page re-renders and the new SelectedPage type replaces the
            // old one.
            builder.AddComponentParameter(6, "Type", NavService.SelectedPage);
            builder.CloseComponent();
            // The early return ends the tree here, so in the account view none of the welcome,
            // tutorial or guide markup below is emitted.
            return;
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "middle-sec nobg-sec");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "container-fluid ");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "row");
        // The welcome panel (col-xl-7) and the tutorial panel (col-xl-5) share one row. Either can
        // be dismissed on its own, leaving the other in place, or the row empty once both are
        // gone.
        if (Globals.IsShowWelcomeMsg)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-xl-7");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "wel-area d-flex flex-lg-row flex-column gap-lg-4 gap-0 align-items-center bg-white  rounded-4 overflow-hidden position-relative");
            builder.AddMarkupContent(17, "<img src=\"./images/tf-logo.png\" width=\"220\" class=\"me-3 mb-3\" alt=\"image\">\r\n                            ");
            builder.OpenElement(18, "div");
            builder.OpenElement(19, "h2");
            builder.AddAttribute(20, "class", " wel-main-text");
            builder.AddContent(21, Globals.Lang.Term("index.welcomeToVelvotia"));
            builder.AddContent(22, " ");
            // UserLevel is shown only when it differs from its type's default. At the default
            // value the heading ends with the translated welcome text and a trailing space.
            builder.AddContent(23, AppState.UserLevel == default ? string.Empty : AppState.UserLevel.ToString());
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n                                ");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "wel-sub-text mb-3");
            builder.AddContent(27, Globals.Lang.Term("index.welcomePopupMsg1"));
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n                                <div class=\"mb-3\"></div>\r\n                                ");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "d-flex flex-wrap");
            builder.OpenElement(31, "a");
            builder.AddAttribute(32, "href", "https://support.valtevia.com/");
            builder.AddAttribute(33, "data-bs-toggle", "tooltip");
            builder.AddAttribute(34, "data-bs-placement", "right");
            // The data-bs-* attributes on this link and on the buttons below carry tooltip text
            // from Globals.Lang.Term. They rely on the JS call made in OnAfterRenderAsync after
            // the first render.
            builder.AddAttribute(35, "data-bs-title", Globals.Lang.Term("index.checkOutOtherProducts"));
            builder.AddAttribute(36, "target", "_blank");
            builder.AddAttribute(37, "class", "btn btn-contact me-2 mb-2");
            builder.AddAttribute(38, "style", " padding: 0.4375rem .45rem;background: rgb(239 0 38);color: white;");
            builder.AddContent(39, Globals.Lang.Term("index.needHelp"));
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n                                    ");
            builder.OpenElement(41, "a");
            builder.AddAttribute(42, "href", "https://valtevia.com");
            builder.AddAttribute(43, "target", "_blank");
            builder.AddAttribute(44, "data-bs-toggle", "tooltip");
            builder.AddAttribute(45, "data-bs-placement", "right");
            builder.AddAttribute(46, "data-bs-title", Globals.Lang.Term("index.checkOutOtherProducts"));
            builder.AddAttribute(47, "class", "btn btn-contact mb-2");
            builder.AddAttribute(48, "style", " padding: 0.4375rem .45rem;background:rgb(239 0 38);color: white;");
            builder.AddContent(49, Globals.Lang.Term("index.checkOutOtherProducts"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n                            ");
            builder.OpenElement(51, "img");
            builder.AddAttribute(52, "src", "./images/remove.png");
            builder.AddAttribute(53, "style", "cursor:pointer");
            builder.AddAttribute(54, "width", "25");
            builder.AddAttribute(55, "class", "remove-img");
            builder.AddAttribute(56, "alt", "image");
            // The EventCallback is created with this component as receiver, so after
            // HideWelcomeMsg runs the component re-renders and the panel disappears.
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideWelcomeMsg));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (Globals.IsShowTutorialMsg)
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "col-xl-5 mt-xl-0 mt-3");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "wel-area-right d-flex flex-lg-row flex-column gap-lg-4 gap-0 align-items-center bg-white  rounded-4 overflow-hidden position-relative");
            builder.OpenElement(62, "div");
            builder.OpenElement(63, "h4");
            builder.AddAttribute(64, "class", " wel-main-text text-dark");
            builder.AddContent(65, "Hi ");
            // Greets the user by the first space-separated word of UserName; for example, "Ann
            // Lee" gives "Hi Ann!". An empty name splits into one empty string, giving "Hi !".
            builder.AddContent(66, AppState.UserName.Split(" ")[0]);
            builder.AddContent(67, "!");
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n                                ");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "wel-right-sub-text  mb-3 text-dark");
            builder.AddContent(71, Globals.Lang.Term("index.welcomePopupMsg2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n                            ");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "text-center");
            builder.AddMarkupContent(75, "<img src=\"./images/video-blue.png\" alt=\"image\">\r\n                                                ");
            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "class", "btn btn-watch-video mt-3 text-nowrap d-block");
            builder.AddAttribute(78, "style", " padding: 0.4375rem .45rem;background: rgb(239 0 38);color: white;");
            builder.AddAttribute(79, "data-bs-toggle", "tooltip");
            builder.AddAttribute(80, "data-bs-placement", "right");
            builder.AddAttribute(81, "data-bs-title", Globals.Lang.Term("index.watchVideo"));
            // A button is used rather than an anchor: on click, the fixed playlist link is handed
            // to Globals.OpenLinkInBrowser instead of being followed by the page.
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Globals.OpenLinkInBrowser("https://www.youtube.com/playlist?list=PLHM_l9cKmKaPuy9HxHnq51waiCWvVfsUd")));
            builder.AddContent(83, Globals.Lang.Term("index.watchVideo"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(84, "\r\n                            ");
            builder.OpenElement(85, "img");
            builder.AddAttribute(86, "src", "./images/remove.png");
            builder.AddAttribute(87, "style", "cursor:pointer");
            builder.AddAttribute(88, "width", "25");
            builder.AddAttribute(89, "class", "remove-img");
            builder.AddAttribute(90, "alt", "image");
            builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideTutorialMsg));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the row opened for the two panels. It is closed whether or not either panel was
        // emitted, so the element nesting stays balanced.
        builder.CloseElement();
        builder.AddMarkupContent(92, "\r\n            ");
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "row mt-4");
        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "col-12");
        builder.OpenElement(97, "div");
        // The static guide section appears on every no-account render, after the optional panels.
        // Its headings and items come from Globals.Lang.Term keys.
        builder.OpenElement(98, "h2");
        builder.AddAttribute(99, "class", "title-pin mb-3");
        builder.AddContent(100, Globals.Lang.Term("index.whatIsVelvotia"));
        builder.CloseElement();
        builder.AddMarkupContent(101, "\r\n                        ");
        builder.OpenElement(102, "p");
        builder.AddAttribute(103, "class", "para-con");
        builder.AddContent(104, Globals.Lang.Term("index.whatIsVelvotiaMsg1"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(105, "\r\n                    ");
        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "mt-5");
        builder.OpenElement(108, "h2");
        builder.AddAttribute(109, "class", "title-pin mb-3");
        builder.AddContent(110, Globals.Lang.Term("index.quickGuide"));
        builder.CloseElement();
        builder.AddMarkupContent(111, "\r\n                        ");
        builder.OpenElement(112, "ul");
        builder.AddAttribute(113, "class", "guide-ul");
        builder.OpenElement(114, "li");
        builder.AddMarkupContent(115, "<img src=\"images/dot.png\" alt=\"image\">\r\n                                ");
        builder.OpenElement(116, "span");
        builder.AddContent(117, Globals.Lang.Term("index.quickGuide1"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(118, "\r\n                            ");
        builder.OpenElement(119, "li");
        builder.AddMarkupContent(120, "<img src=\"images/dot.png\" alt=\"image\">\r\n                                ");
        builder.OpenElement(121, "span");
        builder.AddContent(122, Globals.Lang.Term("index.quickGuide2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(123, "\r\n                            ");
        builder.OpenElement(124, "li");
        builder.AddMarkupContent(125, "<img src=\"images/dot.png\" alt=\"image\">\r\n                                ");
        builder.OpenElement(126, "span");
        builder.AddContent(127, Globals.Lang.Term("index.quickGuide3"));
        builder.CloseElement();
        builder.CloseElement();
        // The six closes from here end, in order, the list, the mt-5 block, the col-12 column, the
        // mt-4 row, the container and the outer middle-sec div opened at the start of this branch.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
