// Stand-in for the Windows head's ApplicationHandler: Application.Quit invokes its "Terminate" command,
// which ends the app on Windows and ends the Host here. Nothing else of the application is mapped.
using Microsoft.Maui;

namespace Host;

public sealed class QuitHandler(Action quit) : IElementHandler
{
    public object PlatformView => null;

    public IElement VirtualView { get; private set; }

    public IMauiContext MauiContext { get; private set; }

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

    public void SetVirtualView(IElement view) => VirtualView = view;

    public void UpdateValue(string property) { }

    public void Invoke(string command, object args = null)
    {
        if (command == "Terminate")
            quit();
    }

    public void DisconnectHandler() { }
}
