// Stand-in for the Microsoft.AspNetCore.Components.WebView.Maui package (not served here; its
// native handlers need the MAUI workload and WebView2). It keeps what MainPage.xaml and
// MauiProgram name: the BlazorWebView view with its host page and root components, and
// AddMauiBlazorWebView(), which registers the real Blazor WebView core services. Showing the view
// is the platform head's part (stubs/Host here).
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components.WebView;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class RootComponent
    {
        public string Selector { get; set; }

        public Type ComponentType { get; set; }

        public IDictionary<string, object> Parameters { get; set; }
    }

    public class RootComponentsCollection : ObservableCollection<RootComponent>
    {
    }

    public class BlazorWebView : Microsoft.Maui.Controls.View
    {
        public string HostPage { get; set; }

        public RootComponentsCollection RootComponents { get; } = new();
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            services.AddBlazorWebView();
            return services;
        }
    }
}
