/*
 * Layout that wraps each page's content in a body element styled with the "bg-login" class, and
 * has the framework inject a set of application services into it when the component is created.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorsaVel.Views.Layout;

public class BlankLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers 0, 1 and 2 are fixed literals so the renderer can match frames
        // between renders when it diffs. The attribute must be added after opening the element and
        // before any content.
        builder.OpenElement(0, "body");
        builder.AddAttribute(1, "class", "bg-login");
        // Body holds the page rendered inside this layout.
        builder.AddContent(2, Body);
        builder.CloseElement();
    }

    /// <summary>
    /// Injected properties are assigned by the framework before rendering, so the null!
    /// initialisers only silence nullable warnings.
    /// </summary>
    [Inject]
    private TorsaVel.Update.Updater Updater { get; set; } = null!;
    [Inject]
    private HttpClient HttpClient { get; set; } = null!;
    [Inject]
    private Api.VelvotiaAIApi VelvotiaAIApi { get; set; } = null!;
    [Inject]
    private Api.Pinterest Pinterest { get; set; } = null!;
    [Inject]
    private Classes.LoginMgr LoginMgr { get; set; } = null!;
    [Inject]
    private Classes.AppState AppState { get; set; } = null!;
    [Inject]
    private Services.LoadingService LoadService { get; set; } = null!;
    [Inject]
    private TaskRunnerService TaskRunnerService { get; set; } = null!;
    [Inject]
    private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; } = null!;
    [Inject]
    private Services.NavigationService NavService { get; set; } = null!;
    [Inject]
    private Services.AccountService AccService { get; set; } = null!;
    [Inject]
    private NavigationManager Navigator { get; set; } = null!;
    [Inject]
    private Services.InvokeService InvokeService { get; set; } = null!;
    [Inject]
    private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = null!;
    [Inject]
    private VelvotiaModels.DBManager Db { get; set; } = null!;
}
