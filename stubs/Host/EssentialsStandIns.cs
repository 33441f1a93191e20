// Stand-ins for the device parts of MAUI Essentials that the Windows build takes from the OS (on plain
// net10.0 they throw NotImplementedInReferenceAssemblyException): Preferences (a JSON file in the app's
// data folder), Connectivity, Launcher, DeviceDisplay, DeviceInfo and FilePicker (the OS file dialog's stand-in: the
// image files of the folder named by FILE_PICKER_FOLDER). They go in through Essentials' internal setters,
// as a platform head's implementations do.
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using TorsaVel.Classes;

namespace Host;

public static class EssentialsStandIns
{
    public static StandInConnectivity Connectivity { get; } = new();
    public static StandInLauncher Launcher { get; } = new();
    public static StandInFilePicker FilePicker { get; } = new();

    /// <summary>Puts the stand-ins into Essentials (Preferences.Default, Connectivity.Current, ...).</summary>
    public static void Install()
    {
        // The user's application-data folder exists on Windows; GetFolderPath answers "" (and the app's data
        // would land in the working directory) when it does not, as under a fresh HOME.
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify));
        Set(typeof(Preferences), "SetDefault", new StandInPreferences());
        Set(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
        Set(typeof(Microsoft.Maui.ApplicationModel.Launcher), "SetDefault", Launcher);
        Set(typeof(DeviceDisplay), "SetCurrent", new StandInDeviceDisplay());
        Set(typeof(DeviceInfo), "SetCurrent", new StandInDeviceInfo());
        Set(typeof(Microsoft.Maui.Storage.FilePicker), "SetDefault", FilePicker);
    }

    static void Set(Type type, string setter, object implementation) =>
        type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, [implementation]);

    /// <summary>The app's folder, built as Globals.GetAppPath builds it (read each time: tests change HOME).</summary>
    public static string AppPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), Globals.COMPANY_NAME, Globals.APP_NAME);
}

/// <summary>Preferences kept in preferences.json in the app's folder: { sharedName: { key: value } }.</summary>
public sealed class StandInPreferences : IPreferences
{
    static readonly object Gate = new();

    static string FilePath => Path.Combine(EssentialsStandIns.AppPath, "preferences.json");

    static T Change<T>(Func<Dictionary<string, Dictionary<string, string>>, T> change, bool save)
    {
        lock (Gate)
        {
            var all = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(FilePath))
                : new Dictionary<string, Dictionary<string, string>>();
            var result = change(all);
            if (save)
            {
                Directory.CreateDirectory(EssentialsStandIns.AppPath);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
            }
            return result;
        }
    }

    static Dictionary<string, string> Group(Dictionary<string, Dictionary<string, string>> all, string sharedName)
    {
        sharedName ??= "";
        if (!all.TryGetValue(sharedName, out var group))
            all[sharedName] = group = new();
        return group;
    }

    public bool ContainsKey(string key, string sharedName = null) => Change(all => Group(all, sharedName).ContainsKey(key), false);

    public void Remove(string key, string sharedName = null) => Change(all => Group(all, sharedName).Remove(key), true);

    public void Clear(string sharedName = null) => Change(all => all.Remove(sharedName ?? ""), true);

    public void Set<T>(string key, T value, string sharedName = null)
    {
        if (value == null)
        {
            Remove(key, sharedName);
            return;
        }
        string text = value switch
        {
            DateTime dt => dt.ToBinary().ToString(CultureInfo.InvariantCulture),
            DateTimeOffset dto => dto.ToString("O", CultureInfo.InvariantCulture),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };
        Change(all => Group(all, sharedName)[key] = text, true);
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        var text = Change(all => Group(all, sharedName).GetValueOrDefault(key), false);
        if (text == null)
            return defaultValue;
        try
        {
            object value = typeof(T) == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
                : typeof(T) == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return (T)value;
        }
        catch (FormatException)
        {
            return defaultValue;
        }
    }
}

/// <summary>The machine's network state: Internet until <see cref="Set"/> says otherwise.</summary>
public sealed class StandInConnectivity : IConnectivity
{
    public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        NetworkAccess == NetworkAccess.None ? [] : [ConnectionProfile.Ethernet];

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    /// <summary>Changes the network state; a change raises ConnectivityChanged on the UI thread, as MAUI does.</summary>
    public void Set(NetworkAccess access)
    {
        if (access == NetworkAccess)
            return;
        NetworkAccess = access;
        var args = new ConnectivityChangedEventArgs(access, ConnectionProfiles);
        if (MauiThread.Dispatcher is { } dispatcher)
            dispatcher.Dispatch(() => ConnectivityChanged?.Invoke(null, args));
        else
            ConnectivityChanged?.Invoke(null, args);
    }
}

/// <summary>Opening a URL or file is logged to the console and handed to xdg-open where present.</summary>
public sealed class StandInLauncher : ILauncher
{
    readonly List<string> _opened = [];

    /// <summary>Everything opened so far, in order.</summary>
    public IReadOnlyList<string> Opened { get { lock (_opened) return _opened.ToList(); } }

    /// <summary>Whether xdg-open is run (tests turn it off so no real browser opens).</summary>
    public bool UseXdgOpen { get; set; } = true;

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri != null && uri.IsAbsoluteUri);

    public Task<bool> OpenAsync(Uri uri) => Task.FromResult(Open(uri.AbsoluteUri));

    public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(Open(request.File.FullPath));

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

    bool Open(string target)
    {
        lock (_opened)
            _opened.Add(target);
        Console.WriteLine($"LAUNCH {target}");
        var xdgOpen = !UseXdgOpen ? null : (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':')
            .Select(dir => Path.Combine(dir, "xdg-open")).FirstOrDefault(File.Exists);
        if (xdgOpen != null)
        {
            try { Process.Start(new ProcessStartInfo(xdgOpen, [target]) { UseShellExecute = false })?.Dispose(); }
            catch (Exception e) { Console.WriteLine($"LAUNCH failed: {e.Message}"); }
        }
        return true;
    }
}

/// <summary>One 1920x1080 landscape display at density 1.</summary>
public sealed class StandInDeviceDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    public DisplayInfo MainDisplayInfo { get; } =
        new(1920, 1080, 1, DisplayOrientation.Landscape, DisplayRotation.Rotation0, 60);

    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
}

/// <summary>The Windows desktop the app is built for (FilePickerFileType picks its file types by platform).</summary>
public sealed class StandInDeviceInfo : IDeviceInfo
{
    public string Model => "Desktop";
    public string Manufacturer => "";
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.VersionString;
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => DevicePlatform.WinUI;
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>
/// The OS file dialog's stand-in: "picks" the image files (png, jpg, jpeg, gif, bmp, webp) of the folder in
/// <see cref="Folder"/> (default: the FILE_PICKER_FOLDER setting), sorted by name; none when it is unset.
/// </summary>
public sealed class StandInFilePicker : IFilePicker
{
    static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp"];

    public string Folder { get; set; } = Environment.GetEnvironmentVariable("FILE_PICKER_FOLDER");

    public async Task<FileResult> PickAsync(PickOptions options = null) =>
        (await PickMultipleAsync(options)).FirstOrDefault();

    public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
    {
        IEnumerable<FileResult> files = [];
        if (!string.IsNullOrEmpty(Folder) && Directory.Exists(Folder))
        {
            files = Directory.GetFiles(Folder)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Order(StringComparer.Ordinal)
                .Select(f => new FileResult(f))
                .ToList();
        }
        Console.WriteLine($"FILE PICKER {Folder ?? "(FILE_PICKER_FOLDER unset)"}: {files.Count()} image(s)");
        return Task.FromResult(files);
    }
}
