// The outside servers' stand-ins, on one Kestrel process bound to 127.0.0.1:
//   dotnet run --project stubs/Servers -- --port 5100
// Pinterest (Pinterest/), the maker's account, AI and update API and the time API (Maker/).
// Each file says at its top what it stands in for.
using Servers;

var port = 5100;
for (var i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--port")
    {
        port = int.Parse(args[i + 1]);
    }
}

var app = StandIns.Build(port);
await app.StartAsync();
Console.WriteLine($"LISTENING http://127.0.0.1:{port}/");
await app.WaitForShutdownAsync();

namespace Servers
{
    public static class StandIns
    {
        /// <summary>
        /// Builds the stand-in servers on 127.0.0.1:port (0 picks a free port; read it back with
        /// BaseUrl after StartAsync). Tests start it in-process the same way.
        /// </summary>
        public static WebApplication Build(int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapPinterest();
            app.MapPinterestFollow();
            app.MapMaker();
            return app;
        }

        public static string BaseUrl(WebApplication app) =>
            app.Urls.First().TrimEnd('/') + "/";
    }
}
