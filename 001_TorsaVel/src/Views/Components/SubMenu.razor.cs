/*
 * Shows the sub-menu that matches the navigation service's current menu. The component subscribes
 * to OnChangeMenu on initialisation and unsubscribes on Dispose. Each notification re-renders it,
 * so the switch in BuildRenderTree picks the component for the new CurrentMenu value. At most one
 * sub-menu component is rendered at a time, and none receives parameters.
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
using System.Web;
using TorsaVel.Views.Components.SubMenus;
using Microsoft.AspNetCore.Components.Rendering;
using VelvotiaModels;

namespace TorsaVel.Views.Components
{
    public class SubMenu : ComponentBase, IDisposable
    {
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
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private DBManager Db { get; set; }

        protected override void OnInitialized()
        {
            // Injected services are already set by the time OnInitialized runs. Without this
            // handler the component would keep showing whichever sub-menu it first rendered.
            NavService.OnChangeMenu += HandleMenuChange;
        }

        private void HandleMenuChange()
        {
            // A named method keeps subscribing and unsubscribing symmetric. The -= in Dispose
            // removes it because delegates to the same method on the same instance compare equal.
            StateHasChanged();
        }

        public void Dispose()
        {
            // Without this removal, a service that outlives the component would keep calling
            // StateHasChanged on a disposed component.
            NavService.OnChangeMenu -= HandleMenuChange;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A menu value with no matching case falls through the switch and renders nothing,
            // leaving the sub-menu area empty.
            switch (NavService.CurrentMenu)
            {
                case NavigationService.Menu.Pin:
                    // Each case uses its own sequence number, so switching menus makes the diff
                    // drop the previous sub-menu component and create a fresh one instead of
                    // reusing it.
                    builder.OpenComponent<PinSubMenu>(0);
                    builder.CloseComponent();
                    break;
                case NavigationService.Menu.Repin:
                    builder.OpenComponent<RepinSubMenu>(1);
                    builder.CloseComponent();
                    break;
                case NavigationService.Menu.Upload:
                    builder.OpenComponent<UploadSubMenu>(2);
                    builder.CloseComponent();
                    break;
                case NavigationService.Menu.FollowBoard:
                    builder.OpenComponent<FollowBoardSubMenu>(3);
                    builder.CloseComponent();
                    break;
                case NavigationService.Menu.UnfollowBoard:
                    builder.OpenComponent<UnfollowBoardSubMenus>(4);
                    builder.CloseComponent();
                    break;
                case NavigationService.Menu.FollowUser:
                    builder.OpenComponent<FollowUserSubMenu>(5);
                    builder.CloseComponent();
                    break;
                case NavigationService.Menu.UnfollowUser:
                    builder.OpenComponent<UnfollowUserSubMenu>(6);
                    builder.CloseComponent();
                    break;
            }
        }
    }
}
