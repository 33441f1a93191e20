// Stand-in for WebView2 and BlazorWebView's WebView2WebViewManager: the same WebViewManager core, with a
// browser over loopback as the web view. Kestrel serves the static content through TryGetResponseContent
// and a WebSocket carries the messages; the host page gets the window.external shim that WebView2 would
// inject (sendMessage / receiveMessage). A click on a link to another origin is handed to the Launcher, as
// the platform's web view opens such links in the system browser.
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using BlazorDispatcher = Microsoft.AspNetCore.Components.Dispatcher;
using IMauiDispatcher = Microsoft.Maui.Dispatching.IDispatcher;

namespace Host;

public sealed class BrowserWebViewManager : WebViewManager
{
    public const string SocketPath = "/_host";
    const string OpenPrefix = "__host:open:";

    // What the Windows web view manager injects, with a WebSocket in place of window.chrome.webview.
    const string Shim = """
        <script>
        (function () {
          var pending = [], listeners = [];
          var socket = new WebSocket((location.protocol === 'https:' ? 'wss://' : 'ws://') + location.host + '/_host');
          socket.onopen = function () { pending.forEach(function (m) { socket.send(m); }); pending = null; };
          socket.onmessage = function (e) { listeners.forEach(function (cb) { cb(e.data); }); };
          socket.onclose = function () { console.warn('The host closed the connection.'); };
          window.external = {
            sendMessage: function (message) { if (pending) pending.push(message); else socket.send(message); },
            receiveMessage: function (callback) { listeners.push(callback); }
          };
          document.addEventListener('click', function (e) {
            var a = e.target.closest && e.target.closest('a[href]');
            if (a && /^https?:$/.test(a.protocol) && a.origin !== location.origin) {
              e.preventDefault();
              window.external.sendMessage('__host:open:' + a.href);
            }
          }, true);
          // The host page loads blazor.webview.js with autostart="false"; the platform starts it.
          window.addEventListener('DOMContentLoaded', function () { Blazor.start(); });
        })();
        </script>
        """;

    readonly Uri _baseUri;
    readonly IMauiDispatcher _dispatcher;
    Channel<string> _outgoing = Channel.CreateUnbounded<string>();
    WebSocket _socket;

    public BrowserWebViewManager(IServiceProvider services, IMauiDispatcher dispatcher, Uri baseUri,
        IFileProvider fileProvider, string hostPageRelativePath)
        : base(services, new MauiBlazorDispatcher(dispatcher), baseUri, fileProvider, new JSComponentConfigurationStore(), hostPageRelativePath)
    {
        _baseUri = baseUri;
        _dispatcher = dispatcher;
    }

    /// <summary>The browser is pointed at the URL by whoever opens it; only logged here.</summary>
    protected override void NavigateCore(Uri absoluteUri) => Console.WriteLine($"NAVIGATE {absoluteUri}");

    /// <summary>Queued in order; one writer sends them to the page's socket.</summary>
    protected override void SendMessage(string message) => _outgoing.Writer.TryWrite(message);

    /// <summary>Answers a request for static content (the host page with the shim put in).</summary>
    public async Task ServeAsync(HttpContext context)
    {
        var path = context.Request.Path.Value ?? "/";
        var uri = new Uri(_baseUri, path.TrimStart('/') + context.Request.QueryString).AbsoluteUri;
        // A path without a file extension is a page of the app: the host page answers it.
        var allowFallback = !Path.HasExtension(path);
        if (!TryGetResponseContent(uri, allowFallback, out var status, out var statusMessage, out var content, out var headers))
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }
        context.Response.StatusCode = status;
        foreach (var (name, value) in headers)
            context.Response.Headers[name] = value;
        await using (content)
        {
            if (headers.TryGetValue("Content-Type", out var type) && type.StartsWith("text/html"))
            {
                var html = await new StreamReader(content).ReadToEndAsync();
                // Right after <head ...>, before any script of the page, as WebView2 runs its own at document creation.
                var head = html.IndexOf("<head", StringComparison.OrdinalIgnoreCase);
                var at = head < 0 ? 0 : html.IndexOf('>', head) + 1;
                html = html.Insert(at, "\n" + Shim);
                context.Response.Headers.ContentLength = null;
                await context.Response.WriteAsync(html);
            }
            else
            {
                await content.CopyToAsync(context.Response.Body);
            }
        }
    }

    /// <summary>The page's message channel. Only a page served from the base URI's origin may connect.</summary>
    public async Task ConnectAsync(HttpContext context)
    {
        var origin = _baseUri.GetLeftPart(UriPartial.Authority);
        if (!context.WebSockets.IsWebSocketRequest || context.Request.Headers.Origin != origin)
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return;
        }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        Console.WriteLine("PAGE connected");

        // One window: a new page (reload, another tab) takes over, and the previous one is closed with its queue.
        var outgoing = Channel.CreateUnbounded<string>();
        Interlocked.Exchange(ref _outgoing, outgoing).Writer.TryComplete();
        Interlocked.Exchange(ref _socket, socket)?.Abort();
        var writer = Task.Run(async () =>
        {
            try
            {
                await foreach (var message in outgoing.Reader.ReadAllAsync())
                    await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e) when (e is WebSocketException or ObjectDisposedException)
            {
            }
        });

        var buffer = new byte[64 * 1024];
        var received = new MemoryStream();
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, context.RequestAborted);
                if (result.MessageType == WebSocketMessageType.Close)
                    break;
                received.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                var message = Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
                received.SetLength(0);
                // In arrival order on the UI thread, as WebView2's WebMessageReceived arrives.
                if (message.StartsWith(OpenPrefix))
                    _dispatcher.Dispatch(() => Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(message[OpenPrefix.Length..])));
                else
                    _dispatcher.Dispatch(() => MessageReceived(_baseUri, message));
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or ObjectDisposedException)
        {
        }
        outgoing.Writer.TryComplete();
        await writer;
        Interlocked.CompareExchange(ref _socket, null, socket);
    }

    /// <summary>Blazor's Dispatcher over the MAUI dispatcher (BlazorWebView's MauiDispatcher does the same).</summary>
    sealed class MauiBlazorDispatcher(IMauiDispatcher dispatcher) : BlazorDispatcher
    {
        public override bool CheckAccess() => !dispatcher.IsDispatchRequired;

        public override Task InvokeAsync(Action workItem) => InvokeAsync(() => { workItem(); return Task.FromResult(0); });

        public override Task InvokeAsync(Func<Task> workItem) => InvokeAsync(async () => { await workItem(); return 0; });

        public override Task<TResult> InvokeAsync<TResult>(Func<TResult> workItem) => InvokeAsync(() => Task.FromResult(workItem()));

        public override Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> workItem)
        {
            if (CheckAccess())
            {
                try { return workItem(); }
                catch (Exception e) { return Task.FromException<TResult>(e); }
            }
            var done = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            dispatcher.Dispatch(async () =>
            {
                try { done.SetResult(await workItem()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }
}
