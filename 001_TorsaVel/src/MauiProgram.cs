/*
 * Builds the MAUI app with the community toolkit, a font, the Blazor WebView and the dependency
 * container. The container is what supplies App's constructor arguments, such as the connectivity,
 * account, state and task services.
 */
using System.Net.Http;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using VelvotiaModels;

namespace TorsaVel;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
        .UseMauiApp<App>()
        .UseMauiCommunityToolkit()
        .ConfigureFonts(fonts =>
        {
            fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
        });

        // Register Blazor WebView services
        builder.Services.AddMauiBlazorWebView();


        // Each singleton is created once, so every consumer, App included, shares the same
        // instance and its state.
        builder.Services.AddSingleton<DBManager>();
        // Typed clients: Pinterest and VelvotiaAIApi each receive an HttpClient from the HTTP
        // client factory.
        builder.Services.AddHttpClient<Pinterest>();
        builder.Services.AddHttpClient<VelvotiaAIApi>();
        builder.Services.AddSingleton<WorkerPoster>();

        builder.Services.AddScoped<InvokeService>();
        builder.Services.AddSingleton<AccountService>();
        builder.Services.AddSingleton<NavigationService>();
        // Registers the toolkit's existing FileSaver.Default instance instead of letting the
        // container create one.
        builder.Services.AddSingleton<IFileSaver>(FileSaver.Default);
        builder.Services.AddSingleton<InternetConnectivityService>();

        builder.Services.AddSingleton<LoadingService>();
        builder.Services.AddSingleton<AppState>();
        builder.Services.AddSingleton<LoginMgr>();
        builder.Services.AddSingleton<MainPage>();
        builder.Services.AddSingleton<Update.Updater>();
        builder.Services.AddSingleton<AppTask>();
        builder.Services.AddSingleton<TaskRunnerService>();
        // The factory resolves the singleton already registered above, so the hosted service and
        // any injected TaskRunnerService are one object, not two.
        builder.Services.AddHostedService(provider => provider.GetRequiredService<TaskRunnerService>());

        builder.Services.BuildServiceProvider();

        return builder.Build();
    }
}
