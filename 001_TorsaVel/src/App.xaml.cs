/*
 * Hosts the app's single window and keeps its position, size and maximized flag in
 * Globals.FormState, reacts to connectivity changes, intercepts the window close on Windows, and
 * appends unhandled exceptions to a log. On Windows, CreateWindow hooks the window events:
 * Window_Created restores the saved bounds and may maximize, then subscribes SizeChanged so later
 * resizes are saved, and Stopped saves once more. RestoreWindowState must run before the maximize
 * check, because it is what sets _shouldMaximize.
 */
using System.Runtime.InteropServices;
using TorsaVel.Classes;
using TorsaVel.Services;

namespace TorsaVel;

public partial class App : Application
{
    /// <summary>
    /// Mirrors the Win32 WINDOWPLACEMENT layout so GetWindowPlacement can fill it in place, and
    /// length must hold the struct's size before the call; only showCmd is read here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public System.Drawing.Point ptMinPosition;
        public System.Drawing.Point ptMaxPosition;
        public System.Drawing.Rectangle rcNormalPosition;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool GetWindowPlacement(IntPtr hWnd, 
                                                  ref WINDOWPLACEMENT lpwndpl);

    /// <summary>
    /// Win32 show command 3 is used both to maximize through ShowWindow and to recognise a
    /// maximized window in placement.showCmd.
    /// </summary>
    private const int SW_MAXIMIZE = 3;
    private bool _shouldMaximize;

    InternetConnectivityService _internetConnectivityService;
    AccountService _accountService;
    AppState _appState;
    AppTask _appTask;
    /// <summary>
    /// Starting at Internet means a first event that reports Internet shows no alert; only a change
    /// from the last seen value does.
    /// </summary>
    NetworkAccess _lastNetworkAccess = NetworkAccess.Internet;

    public App(MainPage mainPage, 
               InternetConnectivityService internetConnectivityService, 
               AccountService accountService,
               AppState appState,
               AppTask appTask)
	{
		InitializeComponent();

        _accountService = accountService;
        _internetConnectivityService = internetConnectivityService;
        _appState = appState;
        _appTask = appTask;

        _internetConnectivityService.ConnectivityChanged += OnConnectivityChanged;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    }

    private async void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        if (e.NetworkAccess != _lastNetworkAccess)
        {
            _lastNetworkAccess = e.NetworkAccess;

            // Unknown and None both count as disconnected, while other values such as Local only
            // update _lastNetworkAccess and show nothing.
            if (e.NetworkAccess == NetworkAccess.Unknown || e.NetworkAccess == NetworkAccess.None)
            {
                _accountService.OpenInternetConnectionIssuePopup();
            }
            else if (e.NetworkAccess == NetworkAccess.Internet)
            {
                _accountService.ShowInternetConnectedAlert();
            }
        }
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var window = new Window(new MainPage()) 
        {
            Title = Globals.APP_NAME_WITH_VERSION
        };

        if (OperatingSystem.IsWindows())
        {
            window.Created += Window_Created;
            window.Stopped += Window_Stopped;

            // The close handler needs the native AppWindow, which can only be reached once the
            // platform view exists, so it is wired inside Created.
            window.Created += (s, e) =>
            {
                var windowHandle = WinRT.Interop.WindowNative.GetWindowHandle(window.Handler.PlatformView);
                var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(windowHandle);
                var appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(windowId);
                appWindow.Closing += (sender, args) =>
                {
                    // The close is always cancelled, so the window only goes away through the
                    // explicit Quit below.
                    args.Cancel = true;

                    if (_appState.LoggedIn && _appTask.IsTaskRunning)
                    {
                        // A logged-in user with a running task keeps the window open, and AppState
                        // is told about the exit click instead.
                        _appState.NotifyClickExit();
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.Quit();
                        });
                    }
                };
            };
        }

        return window;
    }

    private async void Window_Created(object sender, EventArgs e)
    {
        if (sender is Window window)
        {
            RestoreWindowState(window);

            if (_shouldMaximize)
            {
                MaximizeWindow(window);
            }

            window.SizeChanged += Window_SizeChanged;
        }
    }

    void RestoreWindowState(Window window)
    {
        var segments = Globals.FormState.Split(',').Select(str => str.Trim()).ToArray();

        // Falls back to the defaults when there are fewer than five parts or one of the first four
        // is blank, so "10, 20" gives 0, 0, 1563, 864, maximized. A blank fifth part passes this
        // check and then parses as false.
        if (segments.Length < 5 || segments.Take(4).Any(p => string.IsNullOrWhiteSpace(p)))
        {
            segments = ["0", "0", "1563", "864", "true"];
        }

        // A part that is not an integer becomes 0, which the range checks below then correct or
        // keep.
        var numbers = segments.Take(4).Select(p => int.TryParse(p, out int number) ? number : 0).ToArray();
        _shouldMaximize = bool.TryParse(segments.ElementAtOrDefault(4), out bool parsedShouldMaximize) && parsedShouldMaximize;

        DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
        // Converts pixels to device-independent units to match Window bounds; 2560 px at density
        // 1.5 gives about 1706.7.
        var screenWidth = displayInfo.Width / displayInfo.Density;
        var screenHeight = displayInfo.Height / displayInfo.Density;

        // Only the origin has to lie on the screen; a window that starts on screen may still reach
        // past its edge.
        if(numbers[0] < 0 || numbers[0] > screenWidth)
        {
            numbers[0] = 0;
        }

        if (numbers[1] < 0 || numbers[1] > screenHeight)
        {
            numbers[1] = 0;
        }

        // A width below 120 or wider than the screen resets to 1563, so a saved 1920 on that
        // 1706.7-wide screen becomes 1563.
        if (numbers[2] < 120 || numbers[2] > screenWidth)
        {
            numbers[2] = 1563;
        }

        if (numbers[3] < 120 || numbers[3] > screenHeight)
        {
            numbers[3] = 864;
        }

        window.X = numbers[0];
        window.Y = numbers[1];
        window.Width = numbers[2];
        window.Height = numbers[3];
        window.Title = Globals.APP_NAME_WITH_VERSION;
    }

    private void Window_SizeChanged(object? sender, EventArgs e)
    {
        if (sender is Window window)
        {
            SaveWindowState(window);
        }
    }

    private void Window_Stopped(object? sender, EventArgs e)
    {
        if (sender is Window window)
        {
            SaveWindowState(window);
        }
    }

    private void MaximizeWindow(Window window)
    {
        // Handler is null until the platform window exists, in which case nothing is maximized.
        if (window.Handler?.PlatformView is object platformWindow)
        {
            ShowWindow(WinRT.Interop.WindowNative.GetWindowHandle(platformWindow), SW_MAXIMIZE);
        }
    }

    /// <summary>
    /// Writes Globals.FormState as "x, y, width, height, maximized". While maximized the window's
    /// bounds are the screen's, so the last normal bounds are kept and only the flag changes.
    /// </summary>
    private void SaveWindowState(Window window)
    {
        var placement = new WINDOWPLACEMENT { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
        // If GetWindowPlacement fails, the window is treated as not maximized and its current
        // bounds are saved.
        bool isMaximized = window.Handler?.PlatformView is object platformWindow
            && GetWindowPlacement(WinRT.Interop.WindowNative.GetWindowHandle(platformWindow), ref placement)
            && placement.showCmd == SW_MAXIMIZE;

        if (isMaximized)
        {
            // "100, 50, 1200, 800, false" becomes "100, 50, 1200, 800, true"; if the stored value
            // has fewer than four parts, fewer parts are written back.
            var bounds = Globals.FormState.Split(',').Select(part => part.Trim()).Take(4);
            Globals.FormState = string.Join(", ", bounds) + ", true";
        }
        else
        {
            // The casts truncate, so X = 100.7 is stored as 100.
            Globals.FormState = $"{(int)window.X}, {(int)window.Y}, {(int)window.Width}, {(int)window.Height}, false";
        }
    }

    /// <summary>
    /// Appends the exception to error.log in the data folder before the process ends.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Only IOException is caught here; any other exception raised while writing the log still
        // leaves this handler.
        try
        {
            Directory.CreateDirectory(Globals.GetDataPath());
            File.AppendAllText(Path.Combine(Globals.GetDataPath(), "error.log"), $"{DateTime.Now:u} {e.ExceptionObject}{Environment.NewLine}");
        }
        catch (IOException)
        {
        }
    }
}
