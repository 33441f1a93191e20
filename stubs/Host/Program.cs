// Stand-in for the app's Windows head (001_TorsaVel/src/WinUI: the WinUI application that calls
// MauiProgram.CreateMauiApp(), opens App's window and shows MainPage's BlazorWebView in WebView2).
// Here the window is any browser pointed at the printed URL:
//   dotnet run --project stubs/Host -- --port 5000      (--port 0 takes a free port)
// On stdin, "offline" / "online" change the stand-in network state (ConnectivityChanged).
using Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Networking;
using TorsaVel;
using BlazorWebView = Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView;

var port = 5000;
for (var i = 0; i < args.Length - 1; i++)
    if (args[i] == "--port")
        port = int.Parse(args[i + 1]);

// 1. The UI thread with MAUI's dispatcher, and the device parts of Essentials.
var dispatcher = MauiThread.Start();
EssentialsStandIns.Install();

// 2. The project's own start, on the UI thread: MauiProgram → App → its window → MainPage's BlazorWebView.
var (mauiApp, webView) = MauiThread.Invoke(() =>
{
    var app = MauiProgram.CreateMauiApp();
    var window = app.Services.GetRequiredService<IApplication>().CreateWindow(null);
    var view = ((IVisualTreeElement)window).GetVisualTreeDescendants().OfType<BlazorWebView>().First();
    return (app, view);
});

// 3. The web view: Kestrel on loopback. The host page's folder (wwwroot) is the app's static web assets,
//    served at "/" (the build's static web assets manifest, or wwwroot beside the exe when published).
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.WebHost.UseStaticWebAssets();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var web = builder.Build();

BrowserWebViewManager manager = null;
web.UseWebSockets();
web.Run(context =>
{
    if (manager != null)
        return context.Request.Path == BrowserWebViewManager.SocketPath ? manager.ConnectAsync(context) : manager.ServeAsync(context);
    context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
    return Task.CompletedTask;
});
await web.StartAsync();

var address = web.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
var baseUri = new Uri(address.TrimEnd('/') + "/");
var hostPageRelativePath = Path.GetRelativePath(Path.GetDirectoryName(webView.HostPage) ?? "", webView.HostPage);
// Quit (Exit, "Install update", "Restart app") ends the Host, as the Windows head's application handler ends the app.
MauiThread.Invoke(() => ((Microsoft.Maui.Controls.Element)mauiApp.Services.GetRequiredService<IApplication>()).Handler = new QuitHandler(web.Lifetime.StopApplication));
manager = new BrowserWebViewManager(mauiApp.Services, dispatcher, baseUri, web.Environment.WebRootFileProvider, hostPageRelativePath);

await MauiThread.Invoke(async () =>
{
    foreach (var root in webView.RootComponents)
    {
        var parameters = root.Parameters == null ? ParameterView.Empty : ParameterView.FromDictionary(root.Parameters);
        await manager.AddRootComponentAsync(root.ComponentType, root.Selector, parameters);
    }
    manager.Navigate("/");
});

Console.WriteLine($"LISTENING {baseUri}");

// 4. Keep running. The stand-in network state can be changed from the console.
_ = Task.Run(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        if (line.Trim() == "offline")
            EssentialsStandIns.Connectivity.Set(NetworkAccess.None);
        else if (line.Trim() == "online")
            EssentialsStandIns.Connectivity.Set(NetworkAccess.Internet);
    }
});
await web.WaitForShutdownAsync();
// Not disposing the web view: its components' disposal calls into a page that may be gone, and would wait for it.
