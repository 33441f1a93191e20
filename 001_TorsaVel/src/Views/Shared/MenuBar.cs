using System;
using System.Net.Http;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;

namespace TorsaVel.Views.Shared
{
    /// <summary>
    /// Represents the menu bar component in a TorsaVel application, including navigation buttons for submenus and
    /// views.
    /// </summary>
    /// <remarks>The MenuBar component provides interactive navigation controls that allow users to switch
    /// between submenus and specific views within the TorsaVel interface. It integrates with services for navigation
    /// management and supports dynamic updates when the menu state changes. This component is typically used in scenarios
    /// where a persistent navigation interface is required across multiple pages or views.</remarks>
    public class MenuBar : ComponentBase, IDisposable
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
        private DBManager Db { get; set; }

        /// <summary>
        /// Called when the component is initialized to configure navigation event handlers.
        /// </summary>
        /// <remarks>Subscribes the component to menu change events so that it can update its state when
        /// the navigation menu changes.</remarks>
        protected override void OnInitialized()
        {
            // The handler is the method group itself, so Dispose can remove it with the same
            // expression. A lambda here could not be unsubscribed.
            NavService.OnChangeMenu += StateHasChanged;
        }

        /// <summary>
        /// Sets the active submenu to the specified value and updates the component state.
        /// </summary>
        /// <param name="menu">The submenu option to set as active.</param>
        private void SetSubMenu(NavigationService.Menu menu)
        {
            NavService.SetMenu(menu);
            StateHasChanged();
        }

        /// <summary>
        /// Sets the current menu and page based on the specified menu and type.
        /// </summary>
        /// <remarks>This method updates the navigation service with the specified menu and page, and
        /// triggers a state change notification. Ensure that both parameters are valid and correspond to existing
        /// menu and page definitions in the application.</remarks>
        /// <param name="menu">The menu item to set as the current selection.</param>
        /// <param name="type">The type of page to display, corresponding to the selected menu.</param>
        private void SetPage(NavigationService.Menu menu, Type type)
        {
            // The menu is set before the page. Menu.None here clears any submenu highlight, so
            // only the page-based buttons can appear selected.
            NavService.SetMenu(menu);
            NavService.SetPage(type);
            StateHasChanged();
        }

        /// <summary>
        /// Detaches event handlers to prevent memory leaks.
        /// </summary>
        /// <remarks>Call this method when the component is no longer needed so that the menu change
        /// handler is removed.</remarks>
        public void Dispose()
        {
            // This removes the subscription made in OnInitialized, so the service no longer holds
            // a reference to this component.
            NavService.OnChangeMenu -= StateHasChanged;
        }

        /// <summary>
        /// Renders the menu bar with one button per submenu or page.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // These whitespace text nodes sit between the list items, so changing them can change
            // the inline spacing between buttons.
            const string separator = "\r\n        ";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sub-header");
            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "sub-header-ul");

            // Only the Pin button passes markCurrent, so it is the only one that renders
            // aria-current.
            AddMenuButton(builder, 10,
                NavService.CurrentMenu == NavigationService.Menu.Pin,
                () => SetSubMenu(NavigationService.Menu.Pin),
                "<img src=\"images/Pin-icon.png\" class=\"sh-icon\" alt>",
                "menuBar.pin",
                true);
            builder.AddMarkupContent(11, separator);

            AddMenuButton(builder, 20,
                NavService.CurrentMenu == NavigationService.Menu.Repin,
                () => SetSubMenu(NavigationService.Menu.Repin),
                "<img src=\"images/Reoin-icon.png\" class=\"sh-icon\" alt=\"Repin\">",
                "menuBar.repin");
            builder.AddMarkupContent(21, separator);

            AddMenuButton(builder, 30,
                NavService.CurrentMenu == NavigationService.Menu.Upload,
                () => SetSubMenu(NavigationService.Menu.Upload),
                "<img src=\"images/Upload-icon.png\" class=\"sh-icon\" alt=\"Upload\">",
                "menuBar.upload");
            builder.AddMarkupContent(31, separator);

            AddMenuButton(builder, 40,
                NavService.CurrentMenu == NavigationService.Menu.ImageAI,
                () => SetPage(NavigationService.Menu.None, typeof(Pages.ImageAI.ImageGeneratorAI)),
                "<img src=\"images/Upload-icon.png\" class=\"sh-icon\" alt=\"Upload\">",
                "menuBar.aiImages");
            builder.AddMarkupContent(41, separator);

            AddMenuButton(builder, 50,
                NavService.CurrentMenu == NavigationService.Menu.FollowBoard,
                () => SetSubMenu(NavigationService.Menu.FollowBoard),
                "<img src=\"images/F-board-icon.png\" class=\"sh-icon\" alt=\"Follow Board\">",
                "menuBar.followBoard");
            builder.AddMarkupContent(51, separator);

            AddMenuButton(builder, 60,
                NavService.CurrentMenu == NavigationService.Menu.UnfollowBoard,
                () => SetSubMenu(NavigationService.Menu.UnfollowBoard),
                "<img src=\"images/U-board-icon.png\" class=\"sh-icon\" alt=\"Unfollow Board\">",
                "menuBar.unfollowBoard");
            builder.AddMarkupContent(61, separator);

            AddMenuButton(builder, 70,
                NavService.CurrentMenu == NavigationService.Menu.FollowUser,
                () => SetSubMenu(NavigationService.Menu.FollowUser),
                "<img src=\"images/follow-icon.png\" class=\"sh-icon\" alt=\"Follow User\">",
                "menuBar.followUser");
            builder.AddMarkupContent(71, separator);

            AddMenuButton(builder, 80,
                NavService.CurrentMenu == NavigationService.Menu.UnfollowUser,
                () => SetSubMenu(NavigationService.Menu.UnfollowUser),
                "<img src=\"images/Unfollow-icon.png\" class=\"sh-icon\" alt=\"Unfollow User\">",
                "menuBar.unfollowUser");
            builder.AddMarkupContent(81, "\r\n        \r\n       ");

            // From here on, buttons are highlighted by the selected page type rather than by
            // CurrentMenu, because their pages are opened with Menu.None.
            AddMenuButton(builder, 90,
                NavService.SelectedPage == typeof(Pages.GroupBoards),
                () => SetPage(NavigationService.Menu.None, typeof(Pages.GroupBoards)),
                "<img src=\"images/Group-icon.png\" class=\"sh-icon\" alt=\"Group Boards\">",
                "menuBar.groupBoard");
            builder.AddMarkupContent(91, separator);

            AddMenuButton(builder, 100,
                NavService.SelectedPage == typeof(Pages.Transactions),
                () => SetPage(NavigationService.Menu.None, typeof(Pages.Transactions)),
                "<img src=\"images/credit-icon.png\" class=\"sh-icon\" alt=\"Group Boards\">",
                "menuBar.transactions");
            builder.AddMarkupContent(101, separator);

            AddMenuButton(builder, 110,
                NavService.SelectedPage == typeof(Pages.Report),
                () => SetPage(NavigationService.Menu.None, typeof(Pages.Report)),
                "<img src=\"images/Report-icon.png\" class=\"sh-icon\" alt=\"Report\">",
                "menuBar.report");
            builder.AddMarkupContent(111, separator);

            AddMenuButton(builder, 120,
                NavService.SelectedPage == typeof(Pages.Error),
                () => SetPage(NavigationService.Menu.None, typeof(Pages.Error)),
                "<img src=\"images/Error-icon.png\" class=\"sh-icon\" alt=\"Error\">",
                "menuBar.error");

            // This closes the ul and then the div opened at the top, and it must match those two
            // OpenElement calls.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a single list item holding a menu button with an icon and a translated label.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        /// <param name="sequence">The sequence number of the region that holds the button.</param>
        /// <param name="selected">Whether the button is shown as selected.</param>
        /// <param name="onClick">The action to run when the button is clicked.</param>
        /// <param name="iconMarkup">The markup of the button's icon.</param>
        /// <param name="termKey">The language key of the button's label.</param>
        /// <param name="markCurrent">Whether the button carries an aria-current attribute.</param>
        private void AddMenuButton(RenderTreeBuilder builder, int sequence, bool selected, Action onClick, string iconMarkup, string termKey, bool markCurrent = false)
        {
            // Each button gets its own region, so the inner sequence numbers 0 to 7 can repeat on
            // every call without clashing. The region number passed in must be a fixed literal
            // unique within the list, which is why buttons use 10, 20, 30 and their separators use
            // 11, 21, 31. Computed or reused numbers would confuse the diffing between renders.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.OpenElement(1, "button");
            // When not selected, the class string keeps a trailing space, which browsers ignore.
            builder.AddAttribute(2, "class", "btn btn-trasparent " + (selected ? "selected" : ""));
            // Passing this as the receiver makes the component re-render after the handler runs,
            // on top of the explicit StateHasChanged in SetSubMenu and SetPage.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            if (markCurrent)
            {
                // "page" marks the selected button for assistive technology, and "false" is sent
                // explicitly otherwise.
                builder.AddAttribute(4, "aria-current", selected ? "page" : "false");
            }
            // The icon is inserted as raw markup without encoding, so only fixed markup strings
            // belong here, never user or translated text.
            builder.AddMarkupContent(5, iconMarkup + "\r\n                ");
            builder.OpenElement(6, "span");
            // AddContent encodes the translated label as text, so markup in a translation shows
            // literally instead of being parsed.
            builder.AddContent(7, Globals.Lang.Term(termKey));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
