using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using TorsaVel.Services;
using Microsoft.JSInterop;
using CommunityToolkit.Maui.Storage;
using TorsaVel.Update;
using TorsaVel.Classes;
using Language;
using TorsaVel.Api;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using static VelvotiaModels.ProxyManager;
using Microsoft.Maui.ApplicationModel;
using System.Diagnostics;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System.Net;
using CsvHelper;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Playwright;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;

namespace TorsaVel.Views.Layout;

/// <summary>
/// Implements IDisposable because C# events keep a delegate to each subscriber; without Dispose the
/// long-lived AppState and AccountService would keep calling into this layout after it has left the
/// screen.
/// </summary>
public class MainLayout : LayoutComponentBase, IDisposable
{
    #region [HttpClientInterface]
#pragma warning disable CS8618
    [Inject] HttpClient HttpClient { get; set; }
    [Inject] VelvotiaAIApi VelvotiaAIApi { get; set; }
    [Inject] Pinterest Pinterest { get; set; }
    [Inject] LoginMgr LoginMgr { get; set; }
    [Inject] AppState AppState { get; set; }
    [Inject] LoadingService LoadService { get; set; }
    [Inject] TaskRunnerService TaskRunnerService { get; set; }
    [Inject] IFileSaver FileSaver { get; set; }
    [Inject] Updater Updater { get; set; }
    #endregion

    #region [ServiceInterface]
    [Inject] NavigationService NavService { get; set; }
    [Inject] AccountService AccService { get; set; }
    [Inject] Microsoft.AspNetCore.Components.NavigationManager Navigator { get; set; }
    [Inject] InvokeService InvokeService { get; set; }
    [Inject] IJSRuntime JSRuntime { get; set; }
    /// <summary>
    /// Supplies AccountMgr and ProxyMgr, the two stores LogIn_Click writes to once a login
    /// succeeds.
    /// </summary>
    [Inject] DBManager Db { get; set; }
#pragma warning restore CS8618
    #endregion

    #region [Private Variables]    
    /// <summary>
    /// Email, Password and Proxy are two-way bound to the add-account inputs through onchange
    /// binders in BuildRenderTree, and LogIn_Click's finally block clears all three after every
    /// attempt, whether it succeeded, failed or threw.
    /// </summary>
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    /// <summary>
    /// Expected as "host:port", optionally followed by "(user|password)"; an empty value means a
    /// direct connection for both the probe request and the browser.
    /// </summary>
    public string Proxy { get; set; } = string.Empty;
    /// <summary>
    /// Gates the whole update dialog; CheckUpdate sets it, while RemindLater and a successful
    /// InstallUpdate clear it.
    /// </summary>
    public bool IsUpdateAvailable { get; set; }
    /// <summary>
    /// Decides the update dialog's footer: false shows Download or a disabled Downloading button,
    /// true shows Install Update.
    /// </summary>
    public bool IsDownloadDone { get; set; }
    /// <summary>
    /// Holds the raw string last returned by Updater.IsUpdateAvailable, so Update can later tell
    /// whether a download is still due; "download" and "install" are the two values acted on, and
    /// any other non-empty text is shown as an error.
    /// </summary>
    public string IsUpdateAvailResult { get; set; } = string.Empty;
    /// <summary>
    /// Doubles as a re-entry guard for LogIn_Click and as the switch that replaces the login
    /// button's icon with a spinner.
    /// </summary>
    bool _disableLogin = false;
    #endregion

    #region [Initialization Method]
    /// <summary>
    /// The order matters: the language object must exist before the first render reads terms from
    /// it, and the handlers are attached before the awaits so that events raised during the login
    /// or update checks still reach this layout.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Every label in BuildRenderTree goes through Globals.Lang.Term, so this assignment must
        // come before anything can render.
        Globals.Lang = new Lang("en");
        AccService.OnInternetConnected += AccService_OnInternetConnected;
        // StateHasChanged is attached directly, so each sidebar toggle redraws the layout and the
        // container class picks up the new Globals.IsSidebarOpen value.
        AccService.OnSidebarToggle += StateHasChanged;
        AppState.ProgressChanged += AppState_ProgressChanged;
        AppState.StateChanged += AppState_StateChanged;
        AppState.CreditPopupStateChanged += AppState_CreditPopupStateChanged;

        // Awaited first so the redirect below is decided before the slower update check and runner
        // start.
        bool isLoggedIn = await LoginMgr.CheckLoggedIn();

        // Navigating to the login page does not stop initialization. The update check still runs
        // when logged out; the background runner starts only for PRO and ELITE.
        if (!isLoggedIn)
        {
            // NavigateTo only changes the route; the method carries on, so CheckUpdate and
            // StartBackgroundTasks below are reached in the logged-out case as well.
            Navigator.NavigateTo("/login");
        }
        // May show the offline popup or the update dialog; either way the flags it sets are picked
        // up on the render that follows the end of initialization.
        await CheckUpdate();

        // Runs last, after the update check has finished, whatever the login result was.
        await StartBackgroundTasks();
    }

    /// <summary>
    /// Mirrors the subscriptions made in OnInitializedAsync, so a layout made after the next
    /// sign-in is the only one that handles them.
    /// </summary>
    public void Dispose()
    {
        AccService.OnInternetConnected -= AccService_OnInternetConnected;
        AccService.OnSidebarToggle -= StateHasChanged;
        AppState.ProgressChanged -= AppState_ProgressChanged;
        AppState.StateChanged -= AppState_StateChanged;
        AppState.CreditPopupStateChanged -= AppState_CreditPopupStateChanged;
    }
    #endregion

    #region [Local Methods]

    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's context, so AppState may raise the
    /// credit-popup event from any thread, including background work.
    /// </summary>
    private void AppState_CreditPopupStateChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Calls StateHasChanged directly, so AppState must raise this event on the renderer's context;
    /// Blazor throws if StateHasChanged is called from another thread.
    /// </summary>
    private void AppState_StateChanged()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Adds or refreshes an account: optional proxy probe, browser login, cookie capture, user-info
    /// lookup, then an insert or update in the database. Every exit, including the early return
    /// after a failed proxy probe, passes through the finally block, which hides the modal and
    /// resets the form.
    /// </summary>
    public async Task LogIn_Click()
    {
        // A click that arrives while an attempt is still running is ignored rather than queued.
        if (!_disableLogin)
        {
            try
            {
                _disableLogin = true;
                // Forces a render before the first await so the spinner and the "logging in" text
                // appear while the slow steps run.
                StateHasChanged();
                if (!string.IsNullOrEmpty(Proxy))
                {
                    // Redirect signals failure only by returning a cookie named "Message"; any
                    // other cookie list, even an empty one, lets the login carry on.
                    var redirectIssue = (await Redirect(Proxy)).FirstOrDefault(c => c.Name == "Message");
                    if (redirectIssue != null)
                    {
                        await InvokeService.ShowAlert("Error", redirectIssue.Value, "OK");
                        return;
                    }
                }
                // Asks Playwright to install its browsers before launching one; a non-zero exit
                // code ends the whole process with that code instead of raising an exception.
                var exitCode = Microsoft.Playwright.Program.Main(new[] { "install" });
                if (0 != exitCode)
                {
                    Console.WriteLine("Failed to install browser");
                    Environment.Exit(exitCode);
                }

                // Now create an instance of the browser and load Pinterest
                string proxyUsername = "";
                string proxyPassword = "";
                string server = "";

                if (!string.IsNullOrEmpty(Proxy))
                {
                    var proxy = Proxy;
                    if (proxy.Contains("(") && proxy.EndsWith(")"))
                    {
                        // Takes everything after the first "(", and the next line drops the final
                        // ")" that the check above guarantees is there.
                        var proxyCredentials = proxy.Substring(proxy.IndexOf("(") + 1);
                        proxyCredentials = proxyCredentials.Substring(0, proxyCredentials.Length - 1);
                        // Empty pieces are removed, so "(|pw1)" gives a single element and reading
                        // credentialParts[1] throws; the catch below turns that into an error
                        // alert.
                        var credentialParts = proxyCredentials.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                        proxyUsername = credentialParts[0];
                        proxyPassword = credentialParts[1];

                        proxy = proxy.Substring(0, proxy.IndexOf("("));
                    }
                    // Only the first two colon-separated pieces are used, so "host:port:extra"
                    // becomes "host:port"; text without a port gives one piece, and the index
                    // throws into the catch.
                    var hostAndPort = proxy.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    server = $"{hostAndPort[0]}:{hostAndPort[1]}";
                }

                // Built even without a proxy, but the launch below passes it only when Proxy is
                // non-empty, so the blank Server value never reaches Chromium.
                var browserProxy = new Microsoft.Playwright.Proxy
                {
                    Server = server,
                    Username = proxyUsername,
                    Password = proxyPassword
                };
                // The using declarations release the browser and the Playwright driver when the
                // try block is left, including when a later step throws.
                using var playwright = await Playwright.CreateAsync();
                // Headless is off, so a real window opens where the user can watch the login;
                // SlowMo adds one second before each Playwright operation.
                await using var browser = string.IsNullOrEmpty(Proxy) ? await playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions { Headless = false, SlowMo = 1000 }) :
                    await playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions { Headless = false, SlowMo = 1000, Proxy = browserProxy });

                var context = await browser.NewContextAsync();
                var page = await context.NewPageAsync();
                // The login address is formed by appending "login/" to Globals.PINTEREST_URL, so
                // that constant must end with a slash.
                await page.GotoAsync(Globals.PINTEREST_URL + "login/");
                
                // Fill in the login form
                await page.FillAsync("input[name='id']", Email);
                // The selectors target the site's own field names, so a change to that form makes
                // FillAsync wait and then time out, which the catch reports.
                await page.FillAsync("input[name='password']", Password);
                
                // Click on the login button
                await page.ClickAsync("button[type='submit']");
                
                // Wait for the login to complete and navigate away from the login page
                await page.WaitForNavigationAsync(new PageWaitForNavigationOptions { WaitUntil = WaitUntilState.Load, Timeout = 300000 });
                
                // Retrieve cookies from the browser context
                var cookiesList = await browser.Contexts[0].CookiesAsync();
                
                // Close the browser
                await browser.CloseAsync();
                
                // The typed email is only a starting value; a successful user-info lookup below
                // replaces UserName with the email the service reports.
                Account account = new Account
                {
                    Password = Password,
                    UserName = Email,
                    IsAuthorized = true
                };
                
                if (cookiesList != null)
                {
                    // Extract the desired cookies
                    string? csrfToken = null;
                    string? session = null;
                    string? bParam = null;
                    
                    // Only the first cookie with each name is kept, and double quotes are removed
                    // from its value, so a cookie stored as "\"abc\"" is saved as abc.
                    foreach (var cookie in cookiesList)
                    {
                        if (cookie.Name == "csrftoken")
                        {
                            if (csrfToken == null)
                            {
                                csrfToken = cookie.Value.Replace("\"", "");
                                account.CsrfToken = csrfToken;
                            }
                        }
                        else if (cookie.Name == "_pinterest_sess")
                        {
                            if (session == null)
                            {
                                session = cookie.Value.Replace("\"", "");
                                account.Session = session;
                            }
                        }
                        else if (cookie.Name == "_b")
                        {
                            if (bParam == null)
                            {
                                bParam = cookie.Value.Replace("\"", "");
                                account.Bparam = bParam;
                            }
                        }
                    }
                
                    // The CSRF token and the session cookie are both required; without either, the
                    // user gets the generic "something went wrong" alert.
                    if (!string.IsNullOrEmpty(account.CsrfToken) && !string.IsNullOrEmpty(account.Session))
                    {
                        if (string.IsNullOrEmpty(account.Bparam))
                        {
                            // A missing _b cookie becomes an empty string instead of null before
                            // the account is passed to GetUserInfoAsync.
                            account.Bparam = "";
                        }
                        // The result is dynamic, so Count and the [0] members are resolved at run
                        // time; a result lacking them throws into the catch instead of failing to
                        // compile.
                        dynamic loginValue = await Pinterest.GetUserInfoAsync(account, Proxy);
                        if (loginValue.Count > 0)
                        {
                            account.UserName = loginValue[0].Email;
                            account.FirstName = loginValue[0].FirstName;
                            account.LastName = loginValue[0].LastName;
                            account.AccountUrl = loginValue[0].Url;
                            account.UserID = loginValue[0].ID;
                            account.ProfileImage = loginValue[0].ProfileImage;
                            account.UName = loginValue[0].UName;
                            account.IsAutoPost = true;

                            // Accounts are matched on the remote user ID, not on the typed email,
                            // so logging in again to a known account updates its stored row and
                            // keeps the existing database Id.
                            if (Db.AccountMgr.IsAccountExist(account.UserID))
                            {
                                account.Id = Db.AccountMgr.GetAccountIdByUserId(account.UserID);
                                Db.AccountMgr.UpdateAccount(account);
                                // Keeps the currently selected account in step with the row just
                                // updated, so the rest of the app sees the new tokens at once.
                                if (AccService.SelectedAccount.UserID == account.UserID)
                                    AccService.SelectedAccount = account;
                                // Only the update path shows a success alert; a newly added
                                // account is announced only by the page refresh below.
                                await InvokeService.ShowAlert(Globals.Lang.Term("main.alert-updated"), Globals.Lang.Term("main.alert-yourAccountDetailsUpdate"), "success");
                            }
                            else
                            {
                                Db.AccountMgr.AddAccount(account);
                            }

                            // Read back after the insert or update because AddAccount's result is
                            // not used, and the proxy row needs the database Id.
                            var accountId = Db.AccountMgr.GetAccountIdByUserId(account.UserID);
                            AccService.RefreshPage();

                            // The proxy row stores the whole typed string, credentials included,
                            // and is linked to the account through accountId.
                            if (!string.IsNullOrEmpty(Proxy))
                            {
                                VelvotiaModels.ProxyManager.Proxy accountProxy = new VelvotiaModels.ProxyManager.Proxy
                                {
                                    IP = Proxy,
                                    UseProxy = true,
                                    AccountId = accountId
                                };
                                Db.ProxyMgr.SaveProxyDetails(accountProxy);
                                // InvokeAsync is used here because this code runs after many
                                // awaits, and the render must happen on the renderer's context.
                                await InvokeAsync(StateHasChanged);
                            }
                        }
                        else
                        {
                            await InvokeService.ShowAlert(Globals.Lang.Term("main.alert-error"), Globals.Lang.Term("main.alert-somethingWrongTryAgain"), "info");
                        }
                    }
                    else
                    {
                        await InvokeService.ShowAlert(Globals.Lang.Term("main.alert-error"), Globals.Lang.Term("main.alert-somethingWrongTryAgain"), "info");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in the flow, from a bad proxy string to a login timeout or a
                // failed lookup, ends up here as an alert showing the exception's message.
                await InvokeService.ShowAlert(Globals.Lang.Term("main.alert-error"), ex.Message, "error");
            }
            finally
            {
                // Runs on every path, so the modal always closes and the form is always cleared;
                // the spinner flag is reset here too, ready for the next attempt.
                await InvokeService.HideModal("loginModal");
                _disableLogin = false;
                Proxy = string.Empty;
                Email = string.Empty;
                Password = string.Empty;
            }
        }
    }

    /// <summary>
    /// Probes the site's home page, going through the proxy when one is given. On 200 it returns
    /// the cookies the response set; on any other status it returns a list holding one cookie named
    /// "Message" whose value is the text to show the user.
    /// </summary>
    public async Task<IList<System.Net.Cookie>> Redirect(string proxy = "")
    {
        // The handler records the response's Set-Cookie headers in this container, which the
        // success branch then reads back for the probed URL.
        CookieContainer cookieContainer = new CookieContainer();
        HttpMessageHandler handler;
        if (!string.IsNullOrEmpty(proxy))
        {
            // Turns the typed proxy string into the proxy object the handler needs; the parsing is
            // done by Globals.GetProxy, not by the splitting code in LogIn_Click.
            var proxyInfo = Globals.GetProxy(proxy);

            handler = new HttpClientHandler
            {
                Proxy = proxyInfo,
                UseProxy = true,
                CookieContainer = cookieContainer
            };
        }
        else
        {
            handler = new HttpClientHandler()
            {
                CookieContainer = cookieContainer
            };

        }

        // The HttpClient takes ownership of the handler and disposes it together with itself when
        // the using scope ends.
        using var client = new HttpClient(handler);
        client.DefaultRequestHeaders.Add("Accept", "application/json,text/javascript,*/*; q=0.01");
        Uri url = new Uri(Globals.PINTEREST_URL);
        HttpRequestMessage requestMsg = new HttpRequestMessage(HttpMethod.Get, url);
        var response = await client.SendAsync(requestMsg);
        // Only 200 counts as success; redirects are followed by the handler, so this checks the
        // final response.
        if (response.StatusCode == HttpStatusCode.OK)
        {
            List<System.Net.Cookie> cookies = new List<System.Net.Cookie>();
            foreach (System.Net.Cookie cookie in cookieContainer.GetCookies(url))
            {
                cookies.Add(cookie);
            }
            return cookies;
        }
        else
        {
            List<System.Net.Cookie> cookies = new List<System.Net.Cookie>();
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                // Assumes a JSON body with resource_response.error.message; a body with any other
                // shape throws at run time, and that exception reaches LogIn_Click's catch.
                dynamic resData = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                string msg = "(Internal Error:-" + resData.resource_response.error.message + ")";
                System.Net.Cookie cookie = new System.Net.Cookie("Message", (response.ReasonPhrase + Environment.NewLine + msg));
                cookies.Add(cookie);
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                dynamic resData = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                string msg = "(Internal Error:-" + resData.resource_response.error.message + ")";
                System.Net.Cookie cookie = new System.Net.Cookie("Message", (response.ReasonPhrase + Environment.NewLine + msg));
                cookies.Add(cookie);
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // Here the message is the status name itself, so the user sees "NotFound".
                System.Net.Cookie cookie = new System.Net.Cookie("Message", (response.StatusCode.ToString()));
                cookies.Add(cookie);
            }
            else if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                System.Net.Cookie cookie = new System.Net.Cookie("Message", response.ReasonPhrase);
                cookies.Add(cookie);
            }
            else if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // Proxy-auth failures are told apart by their body text rather than by status
                // alone.
                var errorResult = await response.Content.ReadAsStringAsync();
                if (errorResult.Contains("407\n"))
                {
                    System.Net.Cookie cookie = new System.Net.Cookie("Message", (response.ReasonPhrase));
                    cookies.Add(cookie);
                }
                else
                {
                    // Bodies of 121 characters or fewer give an empty detail; a 150-character body
                    // keeps its last 29 characters, and the closing tags shown are then removed.
                    var errorDetail = (errorResult.Length > 121 ? errorResult.Substring(121) : "").Replace("</h3></body></html>", "");
                    var errorMessage = "(Internal Error:-" + errorDetail + ")";
                    System.Net.Cookie cookie = new System.Net.Cookie("Message", (response.ReasonPhrase + Environment.NewLine + errorMessage));
                    cookies.Add(cookie);
                }
            }
            else if (response.ReasonPhrase == "Too Many Requests")
            {
                dynamic resData = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                var errorDetail = resData.resource_response.error.message;
                string errorMessage = "(Internal Error:-" + errorDetail + ")";
                System.Net.Cookie cookie = new System.Net.Cookie("Message", (response.ReasonPhrase + Environment.NewLine + errorMessage));
                cookies.Add(cookie);
            }
            else
            {
                // Any other status produces a message containing only the reason phrase.
                System.Net.Cookie cookie = new System.Net.Cookie("Message", response.ReasonPhrase);
                cookies.Add(cookie);
            }
            return cookies;
        }
    }

    /// <summary>
    /// Starts a new process from this executable's path and then asks MAUI to quit the current one,
    /// giving the user a fresh start after a connection loss.
    /// </summary>
    private void RestartApp_Click()
    {
        string exeName = Process.GetCurrentProcess().MainModule.FileName;
        System.Diagnostics.Process.Start(exeName);
        Microsoft.Maui.Controls.Application.Current.Quit();
    }

    private void OkInternet_Click()
    {
        // Only hides the popup; the connection is not checked again here.
        AccService.CloseInternetConnectionIssuePopup();
    }

    /// <summary>
    /// The re-render comes first so the connection dialog updates before the optional "back online"
    /// alert, which shows only when AccountService's flag asks for it.
    /// </summary>
    private async void AccService_OnInternetConnected()
    {
        await InvokeAsync(StateHasChanged);
        if(AccService.IsShowInternetIsBackAlert)
        {
            await InvokeService.ShowAlert(Globals.Lang.Term("main.alert-online"), Globals.Lang.Term("main.alert-internetIsBack"), "success");
        }
    }

    /// <summary>
    /// Turns the Updater's result string into the dialog flags: "download" shows the dialog at step
    /// one, "install" shows it ready to install, an empty string hides it, and any other text hides
    /// it and shows that text as an error.
    /// </summary>
    async Task CheckUpdate()
    {
        // Without internet access the check is skipped and no flag changes; the popup is opened
        // through the MAUI main-thread dispatcher.
        if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                AccService.OpenInternetConnectionIssuePopup();
            });
            return;
        }
        var updateResult = await Updater.IsUpdateAvailable();
        // Stored before branching so Update, called later from the dialog, works from the same
        // result.
        IsUpdateAvailResult = updateResult;
        if (updateResult.Equals("download"))
        {
            // The check has removed any earlier download, so the dialog starts again from Download.
            Globals.PercentUpdate = 0;
            IsUpdateAvailable = true;
        }
        else if (updateResult.Equals("install"))
        {
            IsUpdateAvailable = true;
            // Both flags are set, so the dialog opens straight on the Install Update button.
            IsDownloadDone = true;
        }
        else
        {
            IsUpdateAvailable = false;
            // An empty result means nothing to do, so nothing is shown.
            if (!string.IsNullOrEmpty(updateResult))
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("alert-LivecasterUpdateError"), updateResult, "error");
            }
        }
    }

    /// <summary>
    /// Acts only when the last check reported "download". The download runs in the background and
    /// this method returns at once. The dialog follows Globals.PercentUpdate, which AppState_ProgressChanged
    /// sets.
    /// </summary>
    public async Task Update()
    {
        // The same connectivity test as in CheckUpdate, but the popup is opened directly, since
        // this runs from a button click on the renderer's context.
        if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
        {
            AccService.OpenInternetConnectionIssuePopup();
            return;
        }

        // With an "install" result the method does nothing, because the footer then shows Install
        // instead of Download.
        if (IsUpdateAvailResult.Equals("download"))
        {
            Globals.IsHideProgressBarUpdate = false;
            // The download folder lives under the system temp path and is created on demand, so
            // the first update on a machine does not fail on a missing directory.
            string tempFolderPath = Path.Combine(Path.GetTempPath(), Globals.TEMP_DOWNLOAD_FOLDER);
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }
            // The archive is named after Globals.APP_NAME with a .zip extension, and a later
            // download writes to the same path.
            string downloadPath = Path.Combine(tempFolderPath, $"{Globals.APP_NAME}.zip");

            // The task is discarded, so any exception thrown by DownloadUpdate is not seen by this
            // method.
            _ = Task.Run(async () =>
            {
                await Updater.DownloadUpdate(downloadPath);
            });
        }
    }

    /// <summary>
    /// Launcher.OpenAsync gives the link to the operating system's default handler, usually the
    /// browser, rather than opening it inside the app.
    /// </summary>
    public async Task OpenMembership()
    {
        var url = "https://vendor.example/members/yourproducts";
        // The address is a constant, so the console branch is reached only if that constant is
        // edited into something that is not an absolute URI.
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            await Launcher.OpenAsync(uri);
        }
        else
        {
            Console.WriteLine("Invalid URL: " + url);
        }
    }   

    /// <summary>
    /// Receives download progress as a percentage. Reaching 100 waits two seconds before switching
    /// the footer to Install, and the finally block re-renders after every progress value so the
    /// bar moves.
    /// </summary>
    private async void AppState_ProgressChanged(double progress)
    {
        try
        {
            Globals.PercentUpdate = progress;
            // Uses >= because the last report may overshoot; a report of 100.0 or 100.4 both set
            // IsDownloadDone.
            if (Globals.PercentUpdate >= 100)
            {
                await Task.Delay(2000);
                IsDownloadDone = true;
            }
        }
        finally
        {
            // In finally, so the dialog is redrawn even if setting the flags throws; InvokeAsync
            // is needed since progress arrives from the background download.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// On success the dialog is hidden; on failure the download flag is cleared and CheckUpdate
    /// runs again, which reselects Download or Install from the Updater's fresh answer.
    /// </summary>
    public async Task InstallUpdate()
    {
        bool installResult = Updater.InstallUpdate();
        if (installResult)
        {
            IsUpdateAvailable = false;
        }
        else
        {
            IsDownloadDone = false;
            await CheckUpdate();
        }

        // Called directly, so InstallUpdate must run on the renderer's context, which holds for
        // the button click that triggers it.
        StateHasChanged();
    }

    public void RemindLater()
    {
        // Only hides the dialog; IsDownloadDone and Globals.PercentUpdate keep their values, and
        // CheckUpdate is not called again here.
        IsUpdateAvailable = false;
    }

    /// <summary>
    /// Closes the upgrade popup before opening the browser, then picks the destination from the
    /// membership level: ELITE members get a different page from everyone else.
    /// </summary>
    async Task openUrl()
    {
        AppState.ToggleUpgradePopup(false, "");
       
        if (AppState.UserLevel == AppState.MembershipLevel.ELITE)
        {
            await Globals.OpenLinkInBrowser("http://vendor.example/velvotiapro");
        }
        else
        {
            await Globals.OpenLinkInBrowser("http://vendor.example");
        }
    }

    void Cancel()
    {
        AppState.ToggleUpgradePopup(false, "");
    }

    /// <summary>
    /// Lets Enter confirm and Escape dismiss the upgrade dialog; its root element has the onkeydown
    /// handler and tabindex -1, so it only receives keys while it has focus.
    /// </summary>
    private async Task UpgradeHandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await openUrl();
        }
        else if (e.Key == "Escape")
        {
            Cancel();
        }
    }

    
    #endregion

    #region [BackgroundTask Runner]
    /// <summary>
    /// Uses CancellationToken.None: only a later start or Exit ends the runner's loop.
    /// </summary>
    async Task StartBackgroundTasks()
    {
        // A fresh CancellationToken.None is passed on every call, so nothing in this layout can
        // cancel the runner it starts.
        await TaskRunnerService.StartAsync(CancellationToken.None); // Start the background task asynchronously
    }
    #endregion

    #region [Credit Methods]
    /// <summary>
    /// Lower-cases the stored user name and email, hides the credit popup, and only then opens the
    /// purchase page with both values in its query string.
    /// </summary>
    async Task BuyCredits()
    {
        var userName = AppState.UserName.ToLower();
        var email = AppState.Email.ToLower();
        
        AppState.HideCreditPopup();

        // TryCreate guards the link; if the interpolated values make it invalid, the popup is
        // already hidden and no page opens.
        if(Uri.TryCreate($"https://credits.example/credits/buycredits?email={email}&name={userName}&appname=velvotia", UriKind.Absolute, out var uri))
        {
            await Launcher.OpenAsync(uri); 
        }
    }
    void CancelBuyCredit()
    {
        AppState.HideCreditPopup();
    }

    /// <summary>
    /// The same Enter and Escape mapping as the upgrade dialog, bound to the buy and cancel
    /// actions.
    /// </summary>
    private async Task CreditModalKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await BuyCredits();
        }
        else if (e.Key == "Escape")
        {
            CancelBuyCredit();
        }
    }
    #endregion

    #region [Layout]
    /// <summary>
    /// Builds the layout by hand. Each position keeps a constant sequence number, and each
    /// conditional block uses its own range (110, 170, 230, 300 and up), so Blazor's diff can match
    /// frames between renders when a dialog appears or disappears.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TorsaVel.Views.Shared.Sidebar>(0);
        builder.CloseComponent();
        builder.OpenElement(1, "div");
        // The extra class is present only while Globals.IsSidebarOpen is true; the OnSidebarToggle
        // handler re-renders so this expression is evaluated again.
        builder.AddAttribute(2, "class", "my-container " + (Globals.IsSidebarOpen ? "active-cont" : ""));
        builder.AddContent(3, Body);
        builder.CloseElement();

        // Add account dialog
        builder.OpenElement(10, "div");
        // The add-account modal is rendered on every pass and stays hidden; it is opened through
        // Bootstrap's data attributes elsewhere and closed by
        // InvokeService.HideModal("loginModal") when a login ends.
        builder.AddAttribute(11, "class", "modal fade show modal-theme");
        builder.AddAttribute(12, "id", "loginModal");
        builder.AddAttribute(13, "tabindex", "-1");
        builder.AddAttribute(14, "aria-labelledby", "loginModalLabel");
        builder.AddAttribute(15, "aria-modal", "true");
        builder.AddAttribute(16, "role", "dialog");
        builder.AddAttribute(17, "aria-hidden", "true");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "modal-dialog modal-dialog-centered modal-lg");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "modal-content");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "modal-header py-1");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "d-flex gap-2 align-items-center gap-1");
        builder.AddMarkupContent(26, "<img src=\"images/app-icon.png\" width=\"50\" height=\"50\" alt=\"app icon\" class=\"img-fluid\">");
        builder.OpenElement(27, "h5");
        builder.AddAttribute(28, "class", "mb-0 text-dark");
        builder.AddContent(29, Globals.Lang.Term("main.addPintrestAccount"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(30, "<button type=\"button\" class=\"btn btn-transparent p-0\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><img src=\"images/close-dark.png\" width=\"18\" height=\"18\" alt=\"close\"></button>");
        builder.CloseElement();
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "modal-body");
        builder.OpenElement(33, "div");
        builder.OpenElement(34, "p");
        builder.AddAttribute(35, "class", "mb-2 modal-para-top");
        builder.AddContent(36, Globals.Lang.Term("main.fillDetailsForLogin"));
        builder.CloseElement();
        builder.OpenElement(37, "p");
        builder.AddAttribute(38, "class", "mb-3 modal-para-top");
        builder.AddContent(39, Globals.Lang.Term("main.whenLoginWindowOpen"));
        builder.CloseElement();
        builder.OpenElement(40, "a");
        builder.AddAttribute(41, "href", "https://vimeo.com/575408638");
        builder.AddAttribute(42, "target", "_blank");
        builder.AddAttribute(43, "class", "modal-para-top text-decoration-none mb-3");
        builder.AddContent(44, Globals.Lang.Term("main.watchThisVideoToSeeWork"));
        builder.CloseElement();
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "mdoal-form-con");

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "modal-form-int-con mb-2");
        builder.OpenElement(49, "label");
        builder.AddAttribute(50, "class", "form-label text-dark mb-1");
        builder.AddContent(51, Globals.Lang.Term("main.emailId"));
        builder.CloseElement();
        builder.OpenElement(52, "input");
        builder.AddAttribute(53, "type", "text");
        builder.AddAttribute(54, "class", "form-control modal-cust-form py-2 px-3");
        builder.AddAttribute(55, "id", "username");
        builder.AddAttribute(56, "placeholder", Globals.Lang.Term("main.emailId"));
        builder.AddAttribute(57, "value", BindConverter.FormatValue(Email));
        // The binder writes Email when the input fires change, normally on blur, not on each
        // keystroke; SetUpdatesAttributeName tells the renderer that this event updates the value
        // attribute.
        builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder(this, value => Email = value, Email));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "modal-form-int-con mb-2");
        builder.OpenElement(61, "label");
        builder.AddAttribute(62, "class", "form-label text-dark mb-1");
        builder.AddContent(63, Globals.Lang.Term("main.password"));
        builder.CloseElement();
        builder.OpenElement(64, "input");
        builder.AddAttribute(65, "type", "password");
        builder.AddAttribute(66, "class", "form-control modal-cust-form py-2 px-3");
        builder.AddAttribute(67, "id", "password");
        builder.AddAttribute(68, "placeholder", Globals.Lang.Term("main.password"));
        builder.AddAttribute(69, "value", BindConverter.FormatValue(Password));
        // Same binding pattern as the email field; the value is cleared together with the others
        // after each login attempt.
        builder.AddAttribute(70, "onchange", EventCallback.Factory.CreateBinder(this, value => Password = value, Password));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "modal-form-int-con mb-2");
        builder.OpenElement(73, "label");
        builder.AddAttribute(74, "class", "form-label text-dark mb-1");
        builder.AddContent(75, Globals.Lang.Term("main.proxy"));
        builder.CloseElement();
        builder.OpenElement(76, "input");
        builder.AddAttribute(77, "type", "text");
        builder.AddAttribute(78, "class", "form-control modal-cust-form py-2 px-3");
        builder.AddAttribute(79, "id", "proxy");
        builder.AddAttribute(80, "placeholder", Globals.Lang.Term("main.proxyEmp"));
        builder.AddAttribute(81, "value", BindConverter.FormatValue(Proxy));
        builder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, value => Proxy = value, Proxy));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "modal-form-int-con");
        builder.OpenElement(85, "button");
        builder.AddAttribute(86, "class", "btn btn-theme-2 btn-width-200 clear-btn ");
        // Create wraps the Task-returning handler so Blazor awaits it and re-renders when it
        // completes, in addition to the explicit renders inside LogIn_Click.
        builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LogIn_Click));
        // The button stays clickable while the spinner shows; the _disableLogin check inside
        // LogIn_Click is what blocks a second attempt.
        if (_disableLogin)
        {
            builder.AddMarkupContent(88, "<span class=\"spinner-border spinner-login me-2\" role=\"status\" aria-hidden=\"true\"></span>");
            builder.OpenElement(89, "span");
            builder.AddAttribute(90, "class", "clear-txt");
            builder.AddContent(91, Globals.Lang.Term("main.loggining"));
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(92, "<img src=\"images/login.png\" width=\"22\" height=\"22\" alt=\"login\">");
            builder.OpenElement(93, "span");
            builder.AddAttribute(94, "class", "clear-txt");
            builder.AddContent(95, Globals.Lang.Term("main.login"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "modal-form-int-con mt-3");
        builder.AddMarkupContent(98, "<label></label>");
        builder.OpenElement(99, "p");
        builder.AddAttribute(100, "class", "para-con-top text-gray");
        builder.AddContent(101, Globals.Lang.Term("main.proxyExample"));
        builder.AddMarkupContent(102, " <br>");
        builder.AddContent(103, Globals.Lang.Term("main.proxyExample2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Upgrade dialog
        if (AppState.ShowUpgradedPopup)
        {
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "id", "upgradeModel");
            builder.AddAttribute(112, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, UpgradeHandleKeyDown));
            builder.AddAttribute(113, "class", "modal fade show");
            builder.AddAttribute(114, "tabindex", "-1");
            builder.AddAttribute(115, "role", "dialog");
            builder.AddAttribute(116, "aria-labelledby", "upgradeModelLabel");
            builder.AddAttribute(117, "aria-hidden", "true");
            builder.AddAttribute(118, "style", "display:block");
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "modal-content");
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "modal-header py-1");
            builder.AddMarkupContent(125, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">");
            builder.OpenElement(126, "button");
            builder.AddAttribute(127, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(128, "type", "button");
            builder.AddAttribute(129, "data-bs-dismiss", "modal");
            builder.AddAttribute(130, "aria-label", "Close");
            builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddMarkupContent(132, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(133, "div");
            builder.AddAttribute(134, "class", "modal-body");
            builder.OpenElement(135, "div");
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(138, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">");
            builder.OpenElement(139, "div");
            builder.OpenElement(140, "h5");
            builder.AddAttribute(141, "class", "mb-2 modal-para");
            // Falls back to the fixed text "Limit Exceeded" when AppState holds no message, so the
            // heading is never blank.
            builder.AddContent(142, string.IsNullOrEmpty(AppState.UpgradePopupMessage) ? "Limit Exceeded" : AppState.UpgradePopupMessage);
            builder.CloseElement();
            builder.OpenElement(143, "p");
            builder.AddAttribute(144, "class", "mb-0 modal-para");
            builder.AddContent(145, Globals.Lang.Term("main.wouldYouLikeToRemoveLimit"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(146, "div");
            builder.AddAttribute(147, "class", "modal-footer text-end gap-2");
            builder.OpenElement(148, "button");
            builder.AddAttribute(149, "type", "button");
            builder.AddAttribute(150, "class", "btn btn-yes m-0");
            builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, openUrl));
            builder.AddContent(152, Globals.Lang.Term("button.yes"));
            builder.CloseElement();
            builder.OpenElement(153, "button");
            builder.AddAttribute(154, "type", "button");
            builder.AddAttribute(155, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(156, "data-bs-dismiss", "modal");
            builder.AddAttribute(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddContent(158, Globals.Lang.Term("button.no"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Internet connection dialog
        if (AccService.IsShowInternetConnectionIssuePopup)
        {
            builder.OpenElement(170, "div");
            builder.AddAttribute(171, "class", "modal fade video-modal show");
            builder.AddAttribute(172, "tabindex", "-1");
            builder.AddAttribute(173, "role", "dialog");
            builder.AddAttribute(174, "aria-labelledby", "myExtraLargeModal");
            builder.AddAttribute(175, "aria-hidden", "true");
            builder.AddAttribute(176, "style", "display: block;");
            builder.OpenElement(177, "div");
            builder.AddAttribute(178, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(179, "div");
            builder.AddAttribute(180, "class", "modal-content");
            builder.OpenElement(181, "div");
            builder.AddAttribute(182, "class", "modal-header py-1");
            builder.OpenElement(183, "div");
            builder.AddAttribute(184, "class", "d-flex gap-2 align-items-center gap-1");
            builder.AddMarkupContent(185, "<img src=\"images/app-icon.png\" width=\"50\" alt=\"image\">");
            builder.OpenElement(186, "h5");
            builder.AddAttribute(187, "class", "mb-0 text-white");
            builder.AddContent(188, Globals.Lang.Term("main.internetConnectivityIssue"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(189, "button");
            builder.AddAttribute(190, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(191, "type", "button");
            builder.AddAttribute(192, "data-bs-dismiss", "modal");
            builder.AddAttribute(193, "aria-label", "Close");
            builder.OpenElement(194, "img");
            builder.AddAttribute(195, "src", "images/close.png");
            builder.AddAttribute(196, "width", "18");
            builder.AddAttribute(197, "alt", "close icon");
            builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OkInternet_Click));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "modal-body");
            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(203, "<img src=\"images/warning.png\" width=\"80\" alt=\"Warning\">");
            builder.OpenElement(204, "p");
            builder.AddAttribute(205, "class", "mb-0 modal-para");
            builder.AddContent(206, Globals.Lang.Term("main.weReSorryButSeemsLikeIssueWithInternetConnection"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(207, "div");
            builder.AddAttribute(208, "class", "modal-footer text-end");
            builder.OpenElement(209, "button");
            builder.AddAttribute(210, "type", "button");
            builder.AddAttribute(211, "class", "btn btn-dark fw-600");
            builder.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RestartApp_Click));
            builder.AddContent(213, Globals.Lang.Term("main.restartApp"));
            builder.CloseElement();
            builder.OpenElement(214, "button");
            builder.AddAttribute(215, "type", "button");
            builder.AddAttribute(216, "class", "btn btn-sch m-0");
            builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OkInternet_Click));
            builder.AddContent(218, Globals.Lang.Term("main.ok"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Update dialog
        if (IsUpdateAvailable)
        {
            builder.OpenElement(230, "div");
            builder.AddAttribute(231, "class", "modal fade show");
            builder.AddAttribute(232, "id", "updateModal");
            builder.AddAttribute(233, "tabindex", "-1");
            builder.AddAttribute(234, "role", "dialog");
            builder.AddAttribute(235, "aria-labelledby", "updateModalLabel");
            builder.AddAttribute(236, "aria-hidden", "true");
            builder.AddAttribute(237, "style", "display: block;");
            builder.OpenElement(238, "div");
            builder.AddAttribute(239, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(240, "div");
            builder.AddAttribute(241, "class", "modal-content");
            builder.AddMarkupContent(242, "<div class=\"modal-header py-1\"><img src=\"images/logo.png\" width=\"150\" alt=\"Logo\"><button class=\"btn btn-transparent py-0 px-0\" type=\"button\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><img src=\"./images/close.png\" width=\"18\" alt=\"image\"></button></div>");
            builder.OpenElement(243, "div");
            builder.AddAttribute(244, "class", "modal-body");
            builder.OpenElement(245, "div");
            builder.OpenElement(246, "p");
            builder.AddAttribute(247, "class", "para-con fw-600 h6 mb-3");
            builder.AddContent(248, Globals.Lang.Term("main.updateAvailable"));
            builder.CloseElement();
            builder.OpenElement(249, "div");
            builder.AddAttribute(250, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(251, "<img src=\"images/update.png\" width=\"120\" alt=\"image\">");
            builder.OpenElement(252, "p");
            builder.AddAttribute(253, "class", "mb-0");
            builder.AddContent(254, Globals.Lang.Term("main.pleaseDownloadNewVersion"));
            builder.CloseElement();
            builder.CloseElement();
            // The bar appears only after the first progress report, and both its width and its
            // label are rounded: 42.6 shows as 43% and is drawn 43% wide.
            if (Globals.PercentUpdate > 0)
            {
                builder.OpenElement(255, "div");
                builder.AddAttribute(256, "class", "pro-bar");
                builder.OpenElement(257, "div");
                builder.AddAttribute(258, "class", "pro-fill");
                builder.AddAttribute(259, "style", "width: " + Math.Round(Globals.PercentUpdate).ToString() + "%;");
                builder.CloseElement();
                builder.OpenElement(260, "div");
                builder.AddAttribute(261, "class", "pro-per");
                builder.AddContent(262, Math.Round(Globals.PercentUpdate));
                builder.AddContent(263, "%");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(264, "div");
            builder.AddAttribute(265, "class", "modal-footer text-end gap-2 d-flex justify-content-end");
            // The footer has three states: Download while nothing has arrived, a disabled
            // Downloading button while progress is above zero, and Install Update once
            // IsDownloadDone is set.
            if (!IsDownloadDone)
            {
                if (Globals.PercentUpdate > 0)
                {
                    builder.OpenElement(266, "button");
                    builder.AddAttribute(267, "type", "button");
                    builder.AddAttribute(268, "class", "btn btn-sch m-0 w-auto");
                    builder.AddAttribute(269, "disabled", true);
                    builder.AddContent(270, Globals.Lang.Term("main.downloading"));
                    builder.AddContent(271, "...");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(272, "button");
                    builder.AddAttribute(273, "type", "button");
                    builder.AddAttribute(274, "class", "btn btn-sch m-0 w-auto");
                    builder.AddAttribute(275, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Update));
                    builder.AddContent(276, Globals.Lang.Term("main.download"));
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(277, "button");
                builder.AddAttribute(278, "type", "button");
                builder.AddAttribute(279, "class", "btn btn-sch m-0 w-auto");
                builder.AddAttribute(280, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InstallUpdate));
                builder.AddContent(281, Globals.Lang.Term("main.installUpdate"));
                builder.CloseElement();
            }
            builder.OpenElement(282, "button");
            builder.AddAttribute(283, "type", "button");
            builder.AddAttribute(284, "class", "btn btn-cls m-0 w-auto");
            builder.AddAttribute(285, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemindLater));
            builder.AddContent(286, Globals.Lang.Term("main.remindMeLater"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Low credit dialog
        if (AppState.ShowInsufficientCreditPopup)
        {
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "id", "exitModal");
            builder.AddAttribute(302, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, CreditModalKeyDown));
            builder.AddAttribute(303, "class", "modal fade show");
            builder.AddAttribute(304, "tabindex", "-1");
            builder.AddAttribute(305, "role", "dialog");
            builder.AddAttribute(306, "aria-labelledby", "exitModalLabel");
            builder.AddAttribute(307, "aria-hidden", "true");
            builder.AddAttribute(308, "style", "display:block");
            // Stores the element reference on AppState on each render, where code outside this
            // layout can reach the dialog element.
            builder.AddElementReferenceCapture(309, value => AppState.CreditModal = value);
            builder.OpenElement(310, "div");
            builder.AddAttribute(311, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(312, "div");
            builder.AddAttribute(313, "class", "modal-content");
            builder.OpenElement(314, "div");
            builder.AddAttribute(315, "class", "modal-header py-1");
            builder.AddMarkupContent(316, "<div class=\"text-white h4 d-flex justify-content-center gap-2 align-items-center mb-0\"><img src=\"images/favicon.ico\" width=\"40\" alt=\"Velvotia Logo\">\r\n                        Low Credit\r\n                    </div>");
            builder.OpenElement(317, "button");
            builder.AddAttribute(318, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(319, "type", "button");
            builder.AddAttribute(320, "data-bs-dismiss", "modal");
            builder.AddAttribute(321, "aria-label", "Close");
            builder.AddAttribute(322, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelBuyCredit));
            builder.AddMarkupContent(323, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(324, "div");
            builder.AddAttribute(325, "class", "modal-body");
            builder.OpenElement(326, "div");
            builder.OpenElement(327, "div");
            builder.AddAttribute(328, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(329, "<img src=\"images/exclamation.png\" width=\"80\" alt=\"Question\">");
            builder.OpenElement(330, "p");
            builder.AddAttribute(331, "class", "mb-0 modal-para");
            builder.AddContent(332, AppState.InsufficientCreditMessage);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(333, "div");
            builder.AddAttribute(334, "class", "modal-footer text-end");
            builder.OpenElement(335, "button");
            builder.AddAttribute(336, "type", "button");
            builder.AddAttribute(337, "class", "btn btn-no m-0 me-1");
            builder.AddAttribute(338, "data-bs-dismiss", "modal");
            builder.AddAttribute(339, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelBuyCredit));
            builder.AddContent(340, "Cancel");
            builder.CloseElement();
            builder.OpenElement(341, "button");
            builder.AddAttribute(342, "type", "button");
            builder.AddAttribute(343, "class", "btn btn-yes m-0 w-auto px-3");
            builder.AddAttribute(344, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BuyCredits));
            builder.AddContent(345, "Buy Credits");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
    #endregion
}
