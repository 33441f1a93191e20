/*
 * Renders the image AI submenu, which has one tab for the AI image generator page. On
 * initialisation it selects that page in NavService unless it is already selected, and it
 * subscribes StateHasChanged to page changes so the tab's active class stays current. Dispose
 * removes that subscription.
 */
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using TorsaVel.Views.Pages.ImageAI;
using VelvotiaModels;
using System;
using System.Net.Http;
using static TorsaVel.Classes.Globals;

namespace TorsaVel.Views.Components.SubMenus
{
    public class ImageAISubMenu : ComponentBase, IDisposable
    {
        [Inject] private Updater Updater { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; }
        [Inject] private Pinterest Pinterest { get; set; }
        [Inject] private LoginMgr? LoginMgr { get; set; }
        [Inject] private AppState AppState { get; set; }
        [Inject] private LoadingService LoadService { get; set; }
        [Inject] private TaskRunnerService TaskRunnerService { get; set; }
        [Inject] private IFileSaver FileSaver { get; set; }
        [Inject] NavigationService NavService { get; set; }
        [Inject] AccountService AccService { get; set; }
        [Inject] NavigationManager Navigator { get; set; }
        [Inject] InvokeService InvokeService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }
        [Inject] private DBManager Db { get; set; }


        /// <summary>
        /// The generator page is the only tab, so it is made the selected page unless it already
        /// is.
        /// </summary>
        protected override void OnInitialized()
        {
            if (NavService.SelectedPage == null || NavService.SelectedPage != typeof(ImageGeneratorAI))
            {
                NavService.SetPage(typeof(ImageGeneratorAI));
            }

            NavService.OnChangePage += StateHasChanged;
        }

        private void NavigateTo(Type pageType)
        {
            NavService.SetPage(pageType);
        }

        /// <summary>
        /// Detaches the page-change handler so NavService no longer re-renders this component after
        /// it is removed.
        /// </summary>
        public void Dispose()
        {
            NavService.OnChangePage -= StateHasChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-sec");

            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "tab-ul");

            builder.OpenElement(4, "li");
            builder.OpenElement(5, "button");
            // The active class is added only while the generator page is selected. Clicking sets
            // it again through NavigateTo.
            builder.AddAttribute(6, "class", "btn btn-trasparent " + (NavService.SelectedPage == typeof(ImageGeneratorAI) ? "active" : ""));
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateTo(typeof(ImageGeneratorAI))));
            builder.AddContent(8, Lang.Term("main.AiGenerateImages"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
