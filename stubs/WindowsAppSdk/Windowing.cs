// Stand-in for the few Windows App SDK / WinUI / CsWinRT members that App.xaml.cs names in its
// Windows-only branch (window handle -> WindowId -> AppWindow, and AppWindow.Closing). On Windows
// the real Microsoft.WindowsAppSDK package provides them; here nothing runs that branch, so these
// only let the project compile. GetFromWindowId refuses, as there is no native window here.
namespace WinRT.Interop
{
    public static class WindowNative
    {
        public static IntPtr GetWindowHandle(object target) => IntPtr.Zero;
    }
}

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Microsoft.UI
{
    public struct WindowId
    {
        public ulong Value;
    }

    public static class Win32Interop
    {
        public static WindowId GetWindowIdFromWindow(IntPtr hwnd) => new WindowId { Value = (ulong)hwnd };
    }
}

namespace Microsoft.UI.Windowing
{
    public class AppWindowClosingEventArgs
    {
        public bool Cancel { get; set; }
    }

    public class AppWindow
    {
        public event Windows.Foundation.TypedEventHandler<AppWindow, AppWindowClosingEventArgs> Closing;

        public static AppWindow GetFromWindowId(Microsoft.UI.WindowId windowId) =>
            throw new PlatformNotSupportedException("AppWindow exists only in the Windows App SDK.");
    }
}
