// Stand-in for the update feed, updates.example/appcasts/velvotia.json (setting VELVOTIA_APPCAST_URL,
// read by Update/Updater.cs with Newtonsoft: Name, WinVersion, MacVersion, WinDownloadURL,
// MacDownloadURL), with the versions from Data/appcast.json and download URLs that point at this
// stand-in's /downloads/Velvotia.zip (a zip made in memory holding one placeholder file); and for
// the time API, timeapi.io/api/Time/current/zone?timeZone=utc (setting TIME_API_URL, read by
// Globals.GetCurrentTimeAsync into a string dictionary: dateTime, now in UTC).
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace Servers;

public static class UpdateEndpoints
{
    private static JsonObject Appcast() =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "appcast.json"))).AsObject();

    public static void MapUpdateFeed(this WebApplication app)
    {
        app.MapGet("/appcasts/velvotia.json", (HttpRequest req) =>
        {
            var appcast = Appcast();
            var zip = $"{req.Scheme}://{req.Host}/downloads/Velvotia.zip";
            appcast["WinDownloadURL"] ??= zip;
            appcast["MacDownloadURL"] ??= zip;
            return Results.Json(appcast);
        });

        app.MapGet("/downloads/Velvotia.zip", () =>
        {
            using var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("placeholder.txt").Open()))
            {
                writer.Write($"Placeholder for the Velvotia {Appcast()["WinVersion"]} update (stand-in download).");
            }
            return Results.File(zip.ToArray(), "application/zip", "Velvotia.zip");
        });

        app.MapGet("/api/Time/current/zone", () =>
            Results.Json(new Dictionary<string, string>
            {
                ["dateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffffff"),
                ["timeZone"] = "UTC"
            }));
    }
}
