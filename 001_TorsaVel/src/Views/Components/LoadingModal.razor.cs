/*
 * Shows a blocking loading dialog driven by the shared LoadingService. The component subscribes to
 * the service's LoadingStateChanged event on initialisation and unsubscribes on Dispose, so each
 * change the service reports re-runs BuildRenderTree. While IsLoading is true it renders a
 * Bootstrap-styled modal showing the service's caption and message. When the service holds a
 * CancellationTokenSource, the modal also shows two controls that both call the service's Cancel.
 * When IsLoading is false it renders nothing.
 */
using Microsoft.AspNetCore.Components;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using TorsaVel.Views.Pages;
using Microsoft.JSInterop;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Web;
using VelvotiaModels;

namespace TorsaVel.Views.Components
{
    public class LoadingModal : ComponentBase, IDisposable
    {
        [Inject] private Updater Updater { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; }
        [Inject] private Pinterest Pinterest { get; set; }
        [Inject] private LoginMgr LoginMgr { get; set; }
        [Inject] private AppState AppState { get; set; }
        /// <summary>
        /// This is the source of every value the modal reads: IsLoading, LoadingCaption,
        /// LoadingMessage, and whether a CancellationTokenSource exists.
        /// </summary>
        [Inject] private LoadingService LoadService { get; set; }
        [Inject] private TaskRunnerService TaskRunnerService { get; set; }
        [Inject] private IFileSaver FileSaver { get; set; }
        [Inject] private NavigationService NavService { get; set; }
        [Inject] private AccountService AccService { get; set; }
        [Inject] private NavigationManager Navigator { get; set; }
        [Inject] private InvokeService InvokeService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private DBManager Db { get; set; }

        protected override void OnInitialized()
        {
            // StateHasChanged itself is attached as the handler, so a state change in the service
            // re-renders this component. The matching removal in Dispose stops the service from
            // holding a reference to it after it leaves the page.
            LoadService.LoadingStateChanged += StateHasChanged;
        }

        /// <summary>
        /// Both the header close icon and the body Cancel button route here. The modal does not
        /// hide itself; it disappears only when a later render finds IsLoading false.
        /// </summary>
        private void CancelClicked()
        {
            LoadService.Cancel();
        }

        public void Dispose()
        {
            LoadService.LoadingStateChanged -= StateHasChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning early leaves the render tree empty, so no wrapper element stays in the DOM
            // between loads.
            if (!LoadService.IsLoading)
                return;

            // The existence of a token source is the only signal that the running operation can be
            // stopped. Without one, both cancel controls are left out.
            bool cancellable = LoadService.CancellationTokenSource != null;

            // modal
            builder.OpenElement(0, "div");
            // The fixed numbers are sequence positions that Blazor uses to match frames between
            // renders. Elements inside the conditional blocks keep their own numbers, so showing
            // or hiding the cancel controls does not disturb how the other elements are matched.
            builder.AddAttribute(1, "id", "loading");
            // The d-block class makes the modal visible without any script toggling it, which
            // works because the element exists only while loading.
            builder.AddAttribute(2, "class", "modal d-block");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "aria-hidden", "false");
            builder.AddAttribute(5, "role", "dialog");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-dialog modal-dialog-centered modal-lg");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-content");

            // header
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-header py-1");

            builder.OpenElement(12, "h5");
            builder.AddAttribute(13, "class", "text-white");
            builder.AddContent(14, Globals.Lang.Term("main.pleaseWait"));
            builder.CloseElement();

            if (cancellable)
            {
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "class", "btn btn-transparent py-0 px-0");
                builder.AddAttribute(17, "type", "button");
                builder.AddAttribute(18, "aria-label", "Close");
                // Passing this as the receiver makes the component re-render after the click
                // handler runs.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
                builder.AddMarkupContent(20, "<img src=\"images/close.png\" width=\"18\" alt=\"image\">");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n                ");

            // body
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "modal-body");

            builder.OpenElement(24, "div");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "d-flex gap-2 align-items-center flex-column mt-3");
            builder.AddMarkupContent(27, "<img src=\"gif/wait-icon.gif\" width=\"80\" alt=\"image\">\r\n                            ");

            builder.OpenElement(28, "p");
            builder.AddAttribute(29, "class", "mb-0 modal-para fw-600");
            // Caption and message are read fresh on every render, so new values set in the service
            // appear on the next render.
            builder.AddContent(30, LoadService.LoadingCaption);
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n                            ");

            builder.OpenElement(32, "p");
            builder.AddAttribute(33, "class", "mb-0 modal-para text-gray");
            builder.AddContent(34, LoadService.LoadingMessage);
            builder.CloseElement();

            builder.CloseElement();

            if (cancellable)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "text-center mt-3 mb-4");

                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "type", "button");
                builder.AddAttribute(39, "class", "btn btn-cancel m-0");
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
                builder.AddContent(41, Globals.Lang.Term("main.cancel"));
                builder.CloseElement();

                builder.CloseElement();
            }

            // These calls close, in order, the inner wrapper, modal-body, modal-content,
            // modal-dialog and the outer modal div. The header and the text column were already
            // closed earlier.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
