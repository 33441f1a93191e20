/*
 * Draws the app's left navigation panel by hand-written render-tree calls: the logo, the list of
 * stored accounts, the feature menu for the chosen account, the footer actions, and three dialogs
 * for deleting an account, editing its settings and confirming exit. Account rows come from the
 * database through LoadAccounts and are reloaded when the account service raises its refresh
 * event. Picking a row fills the account service's selected account and boards, then notifies
 * listeners and resets the page. Dialogs are shown and hidden through InvokeService, then focused
 * after a short delay so their keydown handlers receive Enter and Escape. Proxy edits live in
 * memory, in ProxyAddress and a removal queue, and reach the database only through
 * SaveAccountSettings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorsaVel.Api;
using TorsaVel.Classes;
using TorsaVel.Services;
using TorsaVel.Update;
using VelvotiaModels;
using System.Collections.Generic;
using Account = VelvotiaModels.AccountManager.Account;
using Board = VelvotiaModels.BoardManager.Board;
using Proxy = VelvotiaModels.ProxyManager.Proxy;
namespace TorsaVel.Views.Shared
{
    /// <summary>
    /// Implements IAsyncDisposable, so the framework calls DisposeAsync when the component is
    /// removed. That is where the event handlers added in OnInitialized are detached and open
    /// tooltips are hidden.
    /// </summary>
    public class Sidebar : ComponentBase, IAsyncDisposable
    {
        [Inject] private Updater Updater { get; set; }
        [Inject] private System.Net.Http.HttpClient HttpClient { get; set; }
        [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; } 
        [Inject] private Pinterest Pinterest { get; set; } 
        [Inject] private LoginMgr LoginMgr { get; set; }
        [Inject] private AppState AppState { get; set; }
        [Inject] private LoadingService LoadService { get; set; }
        [Inject] private TaskRunnerService TaskRunnerService { get; set; }
        [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; }
        [Inject] private NavigationService NavService { get; set; }
        [Inject] private AccountService AccService { get; set; }
        [Inject] private NavigationManager Navigator { get; set; }
        [Inject] private InvokeService InvokeService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private DBManager Db { get; set; }

        /// <summary>
        /// Filled by AddElementReferenceCapture in RenderAccountSettingsModal once the modal has
        /// rendered, and null before the first render. OpenAccountSettings focuses it so keystrokes
        /// reach AccountHandleKeyDown.
        /// </summary>
        private ElementReference? _accountSettingsModal = null;
        private ElementReference? _deleteAccountModal = null;
        /// <summary>
        /// One id is shared by the delete and settings dialogs. DeleteAccount and
        /// OpenAccountSettings each overwrite it, and Yes_DeleteAccount, LoadAccountSettings and
        /// SaveAccountSettings act on whichever value was set last.
        /// </summary>
        private int _selectedAccountId = 0;

        #region Props
        /// <summary>
        /// Controls both the rotated class on the arrow image and whether the account rows are
        /// rendered at all; the list starts open.
        /// </summary>
        public bool IsSubmenuVisible { get; set; } = true;
        /// <summary>
        /// Only LoadAccounts assigns this list, and it replaces it wholesale from the database.
        /// RenderFooter treats null or empty as having no accounts and then shows the add-account
        /// button.
        /// </summary>
        public List<Account> Accounts { get; set; } = new List<Account>();
        bool IsUseProxies { get; set; } = false;
        private bool IsAutoPosting { get; set; } = true;
        /// <summary>
        /// Text of the add-proxy field, bound on change. It is cleared after a successful add,
        /// after a failed format check, after a save, and when the account has no stored proxy row.
        /// </summary>
        private string ProxyInput { get; set; } = string.Empty;
        /// <summary>
        /// Working copy of the proxy addresses shown in the settings dialog. AddProxy and
        /// RemoveProxy change only this list; the database follows only when SaveAccountSettings
        /// runs, and LoadAccountSettings refills it from stored rows.
        /// </summary>
        public List<string> ProxyAddress { get; set; } = new List<string>();
        bool IsValidatingProxy { get; set; } = false;
        /// <summary>
        /// Addresses removed in the dialog but not yet deleted from the database.
        /// SaveAccountSettings deletes the stored rows that match and empties it;
        /// LoadAccountSettings empties it without deleting anything, dropping pending removals.
        /// </summary>
        private List<string> _proxiesToRemove = new List<string>();
        #endregion
        #region Handlers
        /// <summary>
        /// Each subscription here has a matching removal in Dispose. Adding one without the other
        /// would leave the long-lived services holding a handler on this component after it is
        /// gone. Accounts are loaded synchronously, so the first render already has the list.
        /// </summary>
        protected override void OnInitialized()
        {
            AccService.OnSidebarToggle += StateHasChanged;
            AccService.OnChange += StateHasChanged;
            AccService.OnRefreshRecords += HandlePageRefresh;
            AppState.OnClickExit += AppState_OnClickExit;
            NavService.OnChangeMenu += StateHasChanged;
            AppState.UserLevelChanged += StateHasChanged;
            LoadAccounts();
        }
        /// <summary>
        /// Tooltip setup runs after the first render because the script needs the sidebar's
        /// elements to exist in the DOM. Later renders skip this call.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeTooltips");
            }
        }
        /// <summary>
        /// Declared async void because it is attached to AppState's OnClickExit event, whose
        /// handlers return nothing. The await only orders the steps inside Exit.
        /// </summary>
        private async void AppState_OnClickExit()
        {
            await Exit(Globals.Lang.Term("sidebar.exitMsg"));
        }
        /// <summary>
        /// Subscribed to the account service's refresh event. A plain C# event does not make the
        /// framework render, so StateHasChanged is called by hand after the reload.
        /// </summary>
        private void HandlePageRefresh()
        {
            LoadAccounts();
            StateHasChanged();
        }
        /// <summary>
        /// CheckAccountLimit returns true for every level other than ELITE and FREE, so the two
        /// upgrade branches are reached only for those levels at their cap. Example: an ELITE user
        /// with 8 stored accounts gets the account-limit popup, a FREE user with 1 gets the
        /// free-version popup, and anyone under the cap gets the login modal.
        /// </summary>
        private async Task AddNewAccount()
        {


            if (CheckAccountLimit())
            {
                await InvokeService.ShowModal("loginModal");
            }
            else if (AppState.UserLevel == AppState.MembershipLevel.ELITE)
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.accountAddLimit"));
            }
            else if (AppState.UserLevel == AppState.MembershipLevel.FREE)
            {
                AppState.ToggleUpgradePopup(true, Globals.Lang.Term("main.freeVersionLimitExe"));
            }

        }
        /// <summary>
        /// Counts accounts fresh from the database, not from the Accounts list. The caps are: ELITE
        /// below 8, and FREE below 1, so a FREE user may add only when none exist. Any other level
        /// has no cap here. Example: ELITE with 7 accounts gives 7 &lt; 8 and true; with 8 it gives
        /// false.
        /// </summary>
        private bool CheckAccountLimit()
        {
            var state = false;
            var accLength = Db.AccountMgr.GetAccounts().Count;
            switch (AppState.UserLevel)
            {
                case AppState.MembershipLevel.ELITE:
                    if (accLength < 8)
                        state = true;

                    break;
                case AppState.MembershipLevel.FREE:
                    if (accLength < 1)
                        state = true;
                    break;
                default:
                    state = true;
                    break;
            }
            return state;
        }

        /// <summary>
        /// Replaces the whole list. Callers that need the change shown must render afterwards, as
        /// HandlePageRefresh does, or run inside an event callback that renders on completion.
        /// </summary>
        private void LoadAccounts()
        {

            Accounts = Db.AccountMgr.GetAccounts();

        }
        /// <summary>
        /// Launcher.CanOpenAsync is asked first, so a URL the platform cannot handle is skipped
        /// quietly and OpenAsync is never called for it.
        /// </summary>
        private async Task OpenAccountInBrowser(string url)
        {
            if (await Launcher.CanOpenAsync(url))
            {
                await Launcher.OpenAsync(url);
            }
        }
        /// <summary>
        /// Only opens the confirmation; nothing is deleted until Yes_DeleteAccount runs. The id is
        /// kept in _selectedAccountId because the dialog's Yes and No buttons take no argument.
        /// </summary>
        private async Task DeleteAccount(int accountId)
        {
            _selectedAccountId = accountId;
            await InvokeService.ShowModal("deleteAccountModal");
            await Task.Delay(50); // i need to wait because modal render after we need to wait the render of thr delete Modal
            // Focus goes to the dialog container, whose tabindex of -1 lets it take focus, so its
            // onkeydown handler receives Enter and Escape without the user clicking first.
            if (_deleteAccountModal != null)
                await _deleteAccountModal.Value.FocusAsync();

        }
        private async Task CancelDeleteAccount()
        {

            await InvokeService.HideModal("deleteAccountModal");

        }
        /// <summary>
        /// When the account being deleted is the selected one, the selection is replaced with an
        /// empty Account and listeners are notified before any rows are removed. The dialog is then
        /// hidden, every per-account store is cleared for the same id, and the list is reloaded for
        /// the render that follows the handler.
        /// </summary>
        private async Task Yes_DeleteAccount()
        {
            if (_selectedAccountId == AccService.SelectedAccount.Id)
            {
                AccService.SelectedAccount = new Account();
                AccService.NotifyClickAccount();
            }
            await InvokeService.HideModal("deleteAccountModal");
            // Every store below is cleared by the same account id in turn. The account row goes
            // first, and the sidebar list is reloaded only after all of them.
            Db.AccountMgr.DeleteAccount(_selectedAccountId);
            Db.AutoPostMgr.DeleteAutoPost(_selectedAccountId);
            Db.BoardMgr.DeleteBoard(_selectedAccountId);
            Db.FollowBoardMgr.DeleteFollowBoards(_selectedAccountId);
            Db.FollowerMgr.DeleteFollowers(_selectedAccountId);
            Db.FollowKeywordMgr.DeleteFollowKeyword(_selectedAccountId);
            Db.FollowUserMgr.DeleteFollowUsers(_selectedAccountId);
            Db.HarddriveImageMgr.DeleteHardDriveImage(_selectedAccountId);
            Db.KeywordMgr.DeleteKeyword(_selectedAccountId);
            Db.PinMgr.DeletePins(_selectedAccountId);
            Db.ProxyMgr.DeleteProxy(_selectedAccountId);
            Db.RepinUrlMgr.DeleteRepinUrl(_selectedAccountId);
            Db.UnfollowBoardMgr.DeleteUnfollowBoards(_selectedAccountId);
            Db.UnfollowUserMgr.DeleteUnfollowUsers(_selectedAccountId);
            LoadAccounts();
        }
        /// <summary>
        /// Runs as a Task-based callback, so the framework renders again when the whole handler
        /// finishes and the reloaded account list is shown.
        /// </summary>
        private async Task HandleAccountDeleteKeyDown(KeyboardEventArgs e)
        {


            // Enter takes the same path as the Yes button and Escape the same as No; any other key
            // does nothing.
            if (e.Key == "Enter")
            {
                await Yes_DeleteAccount();
            }
            else if (e.Key == "Escape")
            {
                await CancelDeleteAccount();
            }
        }
        /// <summary>
        /// Settings are loaded before the modal is shown, so its first render already holds this
        /// account's checkbox values and proxy list. As with delete, a short wait lets the modal
        /// render before focus moves to it for keyboard handling.
        /// </summary>
        private async Task OpenAccountSettings(int accountId)
        {
            _selectedAccountId = accountId;
            LoadAccountSettings();
            await InvokeService.ShowModal("accountSettingsModal");
            await Task.Delay(50);
            if (_accountSettingsModal != null)
                await _accountSettingsModal.Value.FocusAsync();
        }
        /// <summary>
        /// An unauthorized account is not selected. The selection and selected boards are cleared,
        /// listeners are told, and the login modal opens. The feature menu then stays hidden, since
        /// RenderAccountSection needs a selected Id above 0.
        /// </summary>
        private async Task OnSelectAccount(Account account)
        {
            if (!account.IsAuthorized)
            {
                AccService.SelectedAccount = new Account();
                AccService.SelectedBoards = new List<Board>();
                AccService.NotifyClickAccount();
                await InvokeService.ShowModal("loginModal");
                return;
            }
            // Board state is reset before loading, so boards from the previously chosen account
            // cannot linger even when loading finds nothing for this one.
            AccService.SelectedAccount = account;
            AccService.SelectedBoards = new List<Board>();
            AccService.Boards = new List<Board>();
            AccService.CurrentBoard = new Board();

            // Stored boards are preferred. Only when none are stored does it fetch through the
            // Pinterest service, saving the result so the next selection reads from the database.
            // If the fetch also returns none, Boards stays the empty list set above.
            var boards = Db.BoardMgr.GetBoards(AccService.SelectedAccount.Id);
            if (boards.Count == 0)
            {

                var freshBoards = await Pinterest.GetBoards(AccService.SelectedAccount);
                if (freshBoards.Any())
                {
                    Db.BoardMgr.SaveBoards(freshBoards);
                    AccService.Boards = freshBoards;
                }
            }
            else
            {
                AccService.Boards = boards;
            }
            // With no boards picked yet, the board-management modal is opened so the user can
            // choose some. SelectedBoards then stays empty and no current board is set below.
            var selectedBoards = Db.BoardMgr.GetSelectedBoards(account.Id);
            if (selectedBoards.Count == 0)
            {
                await InvokeService.ShowModal("manageBoardModal");
            }
            else
            {
                AccService.SelectedBoards = selectedBoards;
            }
            // The first selected board becomes current only while CurrentBoard.Id is 0, which is
            // the state left by the reset above unless something changed it during the awaits.
            if (AccService.SelectedBoards != null && AccService.SelectedBoards.Any() && AccService.CurrentBoard.Id == 0)
            {
                AccService.CurrentBoard = AccService.SelectedBoards.FirstOrDefault();
            }


            // Listeners are notified last, once the account, boards and current board are all in
            // place. The page is reset as a board pick does, so the view restarts for this account.
            AccService.NotifyClickAccount();
            NavService.ResetToDefaultPage();
        }
        /// <summary>
        /// Public, so other code can open the exit dialog with its own message;
        /// AppState_OnClickExit and the footer's exit button both come here. The text goes into
        /// Globals.ExitPopupTxt, and a render is forced first so the modal shows the new message
        /// when it opens.
        /// </summary>
        public async Task Exit(string message)
        {
            Globals.ExitPopupTxt = message;
            // InvokeAsync runs the render on the renderer's dispatcher, since Exit can be reached
            // from AppState's event rather than from a UI callback.
            await InvokeAsync(() => StateHasChanged());
            await InvokeService.ShowModal("exitModal");
            await Task.Delay(50);
            // AccService.ExitModal is set by the element capture in RenderExitModal. It is kept on
            // the account service rather than in a field here.
            if (AccService.ExitModal != null)
                await AccService.ExitModal.Value.FocusAsync();
        }
        /// <summary>
        /// The steps run in order: the modal is hidden, the background task runner is stopped with
        /// no cancellation token and awaited, and only then is the app quit.
        /// </summary>
        private async Task YesExit()
        {
            await InvokeService.HideModal("exitModal");
            await TaskRunnerService.StopAsync(default);
            Microsoft.Maui.Controls.Application.Current.Quit();
        }
        private async Task NoExit()
        {
            await InvokeService.HideModal("exitModal");
        }
        private void ExitHandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                YesExit();
            }
            else if (e.Key == "Escape")
            {
                NoExit();
            }
        }
        /// <summary>
        /// Only hides the dialog. Unsaved changes stay in the working fields until
        /// LoadAccountSettings refills them on the next open.
        /// </summary>
        private async Task CloseAccountSettings()
        {
            await InvokeService.HideModal("accountSettingsModal");
        }
        /// <summary>
        /// Reads the chosen account fresh from the database and resets the dialog's working state.
        /// ProxyAddress is refilled from the stored IPs and the removal queue emptied, so edits
        /// that were never saved are dropped when the dialog reopens. If the account is missing,
        /// nothing changes and the previous values remain.
        /// </summary>
        private void LoadAccountSettings()
        {
            var account = Db.AccountMgr.GetAccountById(_selectedAccountId);

            if (account != null)
            {
                IsAutoPosting = account.IsAutoPost;
                // Load proxy 
                var proxies = Db.ProxyMgr.GetProxies(account.Id);

                // ProxyAddress is public and settable, so it may hold null; it is recreated before
                // use so Clear and AddRange are safe to call.
                ProxyAddress ??= new List<string>();
                ProxyAddress.Clear();
                _proxiesToRemove.Clear();

                if (proxies != null && proxies.Any())
                {
                    ProxyAddress.AddRange(proxies.Select(p => p.IP));
                }
                var proxy = Db.ProxyMgr.GetProxy(account.Id); // single proxy for useProxy
                // The UseProxy flag is taken from this single row, and only when the row belongs
                // to this account. With no matching row, the flag is turned off and the input
                // cleared.
                if (proxy != null && proxy.AccountId == account.Id)
                {
                    IsUseProxies = proxy.UseProxy;
                }
                else
                {
                    IsUseProxies = false;
                    ProxyInput = string.Empty;
                }

            }
        }
        /// <summary>
        /// Writes the dialog's working state: the auto-post flag on the account, the proxy flag on
        /// every stored proxy row, deletes for queued removals, then inserts for new addresses.
        /// Stored rows are fetched once, before any change, and all matching is done by IP against
        /// that snapshot. Example: with A and B stored, the user removes B and adds C; A and B get
        /// the flag, B is deleted, and C is inserted with the flag.
        /// </summary>
        private async Task SaveAccountSettings()
        {
            try
            {
                var account = Db.AccountMgr.GetAccountById(_selectedAccountId);
                // The account may have been deleted since the dialog opened. In that case nothing
                // is written and an error alert is shown.
                if (account == null)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-error"), Globals.Lang.Term("sidebar.alert-accountNotFound"), "error");
                    return;
                }

                // Update autoposting 
                account.IsAutoPost = IsAutoPosting;
                Db.AccountMgr.UpdateAccount(account);

                // Update useproxy
                var proxies = Db.ProxyMgr.GetProxies(account.Id);
                foreach (var proxy in proxies)
                {
                    proxy.UseProxy = IsUseProxies;
                    Db.ProxyMgr.UpdateProxy(proxy);
                }

                // handel removeProxy records

                foreach (var proxyToRemove in _proxiesToRemove)
                {

                    // Matches the first stored row with that IP. A queued address with no stored
                    // row was added and removed without a save in between, so there is nothing to
                    // delete.
                    var proxy = proxies.FirstOrDefault(p => p.IP == proxyToRemove);
                    if (proxy != null)
                    {
                        Db.ProxyMgr.DeleteProxy(account.Id, proxy.Id);
                    }
                }
                // The removal queue is emptied after a save reaches this point. An early return or
                // exception leaves it intact until the settings are opened again.
                _proxiesToRemove.Clear(); // clear temporory record


                // Save new proxy addresses
                foreach (var proxyAddress in ProxyAddress)
                {

                    // Addresses already among the stored rows are left as they are; only addresses
                    // absent from the snapshot become new rows, carrying the current UseProxy
                    // flag.
                    if (!proxies.Any(p => p.IP == proxyAddress))
                    {
                        var newProxy = new Proxy
                        {
                            IP = proxyAddress,
                            UseProxy = IsUseProxies,
                            AccountId = account.Id
                        };
                        Db.ProxyMgr.SaveProxyDetails(newProxy);

                    }

                }

                ProxyInput = string.Empty;
                await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-success"), Globals.Lang.Term("sidebar.alert-proxySettingsUpdated"), "success") ;
            }
            catch (Exception ex)
            {
                // Any exception raised by the database calls above ends up here, and its message
                // is shown to the user in the alert text.
                await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-error"), $"Failed to save settings: {ex.Message}", "error");
            }
        }
        /// <summary>
        /// Adds an address to the dialog's list only after a format check and a live check through
        /// the Pinterest service; nothing is saved yet. Empty input stops with an info alert, and a
        /// bad format clears the field. A failed live check leaves the text in place so it can be
        /// edited.
        /// </summary>
        private async Task AddProxy()
        {

            if (string.IsNullOrEmpty(ProxyInput))
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-canNotEmpty"), Globals.Lang.Term("sidebar.alert-pleaseEnterProxyaddress"), "info");
                return;
            }

            try
            {
                // Validate proxy format before adding
                if (!IsValidProxyFormat(ProxyInput))
                {
                    ProxyInput = string.Empty;
                    await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-invalidFormat"), Globals.Lang.Term("sidebar.alert-proxyFormatInvalid"), "error");
                    return;
                }


                // The busy flag and a forced render go out before the awaited check, so the dialog
                // shows its busy state while ValidateProxy runs; LoadService shows a wait overlay
                // over the same span.
                IsValidatingProxy = true;
                await InvokeAsync(StateHasChanged);
                LoadService.ShowWait(Globals.Lang.Term("sidebar.pleaseWaitValidatingProxy"));
                var isValid = await Pinterest.ValidateProxy(ProxyInput);
                LoadService.HideWait();
                if (isValid)
                {

                    ProxyAddress.Add(ProxyInput);

                    ProxyInput = string.Empty;
                    await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-success"), Globals.Lang.Term("sidebar.alert-proxyValidated"), "success");
                }
                else
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-validationFailed"), Globals.Lang.Term("sidebar.alert-proxyFailed"), "error");
                }
            }
            catch (Exception ex)
            {
                // HideWait is repeated here because an exception from ValidateProxy skips the
                // HideWait call that follows it.
                LoadService.HideWait();
                await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-error"), $"Failed to validate proxy: {ex.Message}", "error");
            }
            finally
            {
                // The finally block runs on every exit after the try starts, including the early
                // return on a bad format, so the busy flag is reset and the dialog is redrawn.
                IsValidatingProxy = false;
                await InvokeAsync(StateHasChanged);
            }
        }
        private bool IsValidProxyFormat(string proxy)
        {
            try
            {
                // Remove credentials if present for basic validation
                if (proxy.Contains("(") && proxy.EndsWith(")"))
                {
                    // Extract credentials part
                    string credentialsPart = proxy.Substring(proxy.IndexOf("(") + 1);
                    credentialsPart = credentialsPart.Substring(0, credentialsPart.Length - 1);
                    // Split keeps empty entries, so "(|)" yields two empty strings and passes this
                    // count check.
                    string[] credentials = credentialsPart.Split('|');

                    if (credentials.Length != 2)
                        return false;

                    proxy = proxy.Substring(0, proxy.IndexOf("("));
                }

                // Check for IP:PORT format
                var parts = proxy.Split(':');
                // Exactly one colon is accepted, so "host" and "a:b:c" both fail. The host part
                // itself is not examined, and the port only has to parse as an int.
                if (parts.Length != 2)
                    return false;

                // Validate port is a number
                if (!int.TryParse(parts[1], out int port))
                    return false;

                return true;
            }
            catch
            {
                // Any exception, for example from a null input, is reported as an invalid format
                // instead of reaching the caller.
                return false;
            }
        }
        /// <summary>
        /// Changes only the in-memory list and queues the address so SaveAccountSettings can delete
        /// its stored row. List.Remove drops the first equal entry only. An address not in the list
        /// is ignored and not queued.
        /// </summary>
        private void RemoveProxy(string proxy)
        {

            if (ProxyAddress.Contains(proxy))
            {

                ProxyAddress.Remove(proxy);
                _proxiesToRemove.Add(proxy);
            }

        }
        /// <summary>
        /// Checks an address already in the list again without changing the list or the database;
        /// the outcome is only reported in an alert. Unlike AddProxy, input that is only whitespace
        /// is rejected here.
        /// </summary>
        private async Task RevalidateProxy(string proxy)
        {
            if (string.IsNullOrWhiteSpace(proxy))
            {
                await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-error"), Globals.Lang.Term("sidebar.alert-proxyIsEmptyOrInvalid"), "error");
                return;
            }

            try
            {
                // Validate proxy format
                if (!IsValidProxyFormat(proxy))
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-invalidFormat"), Globals.Lang.Term("sidebar.alert-proxyFormatInvalid"), "error");
                    return;
                }

                IsValidatingProxy = true;
                await InvokeAsync(StateHasChanged);

                // Same overlay as in AddProxy, held open only for the span of the ValidateProxy
                // call.
                LoadService.ShowWait("Please wait validating proxy");

                var isValid = await Pinterest.ValidateProxy(proxy);
                LoadService.HideWait();

                if (isValid)
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-success"), $"Proxy '{proxy}' is valid.", "success");
                }
                else
                {
                    await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-validationFailed"), Globals.Lang.Term("sidebar.alert-proxyConnectionFailed"), "error");
                }
            }
            catch (Exception ex)
            {
                // Repeated because an exception from ValidateProxy skips the HideWait call after
                // it, which would otherwise leave the overlay showing.
                LoadService.HideWait();
                await InvokeService.ShowAlert(Globals.Lang.Term("sidebar.alert-error"), $"Failed to validate proxy: {ex.Message}", "error");
            }
            finally
            {
                // Runs on every path after the try starts, so the dialog always leaves its
                // validating state and is redrawn.
                IsValidatingProxy = false;
                await InvokeAsync(StateHasChanged);
            }
        }
        /// <summary>
        /// Declared async void and attached to the settings dialog's onkeydown. Enter saves like
        /// the Save button and Escape closes like the close button.
        /// </summary>
        private async void AccountHandleKeyDown(KeyboardEventArgs e)
        {

            if (e.Key == "Enter")
            {
                await SaveAccountSettings();
            }
            else if (e.Key == "Escape")
            {
                await CloseAccountSettings();
            }

        }
        /// <summary>
        /// Stored login details are deleted before the identity is cleared and the login page
        /// opens. The background runner stops, as on Exit.
        /// </summary>
        private void SignOut()
        {
            TaskRunnerService.StopAsync(default);
            // Clear saved settings
            Db.SettingsMgr.Delete("email");
            Db.SettingsMgr.Delete("password");
            // The identity is cleared before navigating, so the login page opens with no signed-in
            // user and with the stored email and password already removed.
            AppState.ClearIdentity();
            Navigator.NavigateTo("/login");
        }
        /// <summary>
        /// The next render reads this flag both to show or hide the account rows and to rotate the
        /// arrow.
        /// </summary>
        private void ToggleSubmenu()
        {

            IsSubmenuVisible = !IsSubmenuVisible;
        }
        /// <summary>
        /// NavService holds the current menu. StateHasChanged redraws the sidebar at once, so the
        /// highlight moves to the chosen entry.
        /// </summary>
        private void SetSubMenu(NavigationService.Menu menu)
        {
            NavService.SetMenu(menu);

            StateHasChanged();
        }
        /// <summary>
        /// The menu is set before the page. SelectPage passes Menu.None here, which IsPageSelected
        /// needs in order to highlight a page entry.
        /// </summary>
        private void SetPage(NavigationService.Menu menu, Type type)
        {
            NavService.SetMenu(menu);

            NavService.SetPage(type);

            StateHasChanged();
        }

        /// <summary>
        /// Removes the handlers added in OnInitialized, by the same method groups, so the services
        /// drop their references to this component.
        /// </summary>
        public void Dispose()
        {
            AccService.OnSidebarToggle -= StateHasChanged;
            NavService.OnChangeMenu -= StateHasChanged;
            AccService.OnChange -= StateHasChanged;
            AccService.OnRefreshRecords -= HandlePageRefresh;
            AppState.OnClickExit -= AppState_OnClickExit;
            AppState.UserLevelChanged -= StateHasChanged;
        }

        /// <summary>
        /// After unsubscribing, it hides every open tooltip, so none shown for this sidebar stays
        /// on screen once the component is gone.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");

        }
        private async Task HideTooltips()
        {
            await JSRuntime.InvokeVoidAsync("hideAllTooltips");
        }

        #endregion
        #region Rendering
        /// <summary>
        /// The nav container holds the logo, the accounts and the footer, and the three modals
        /// follow as siblings after it. Each helper runs in its own region, so it can number its
        /// frames from 0 without clashing with the numbers used here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Globals.IsSidebarOpen adds active-nav. The class string is rebuilt on every render,
            // so a change to that flag shows at the next render of this component.
            builder.AddAttribute(1, "class", "side-navbar " + (Globals.IsSidebarOpen ? "active-nav" : "") + " flex-wrap flex-column");
            builder.AddAttribute(2, "id", "sidebar");
            builder.OpenRegion(3);
            RenderLogo(builder);
            builder.CloseRegion();
            builder.OpenRegion(4);
            RenderAccountSection(builder);
            builder.CloseRegion();
            builder.OpenRegion(5);
            RenderFooter(builder);
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenRegion(6);
            RenderDeleteAccountModal(builder);
            builder.CloseRegion();
            builder.OpenRegion(7);
            RenderAccountSettingsModal(builder);
            builder.CloseRegion();
            builder.OpenRegion(8);
            RenderExitModal(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// Writes three attributes at sequence, sequence+1 and sequence+2, so a caller must skip
        /// three numbers. For example, in RenderAccountSection the tooltip at 13 uses 13 to 15 and
        /// the next element starts at 16; the one at 28 uses 28 to 30 and onclick takes 31.
        /// </summary>
        private static void AddTooltip(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.AddAttribute(sequence, "data-bs-toggle", "tooltip");
            builder.AddAttribute(sequence + 1, "data-bs-placement", "right");
            builder.AddAttribute(sequence + 2, "data-bs-title", title);
        }

        private Task OpenProductSite()
        {
            return Globals.OpenLinkInBrowser("https://www.product-site.example/");
        }

        /// <summary>
        /// Checks FREE, ELITE and PRO in turn; any other level gets the default logo.
        /// </summary>
        private string GetLogoImage()
        {
            if (AppState.UserLevel == AppState.MembershipLevel.FREE)
                return "images/logo-free.png";
            if (AppState.UserLevel == AppState.MembershipLevel.ELITE)
                return "images/logo-elite.png";
            if (AppState.UserLevel == AppState.MembershipLevel.PRO)
                return "images/logo-pro.png";
            return "images/logo.png";
        }

        /// <summary>
        /// Renders two images that both open the product site, a wide logo with open-menu and a
        /// small icon with close-menu. Their CSS classes decide which one is visible.
        /// </summary>
        private void RenderLogo(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", "#");
            builder.AddAttribute(2, "class", "nav-link h3 text-white my-2 text-center");

            builder.OpenElement(3, "img");
            builder.AddAttribute(4, "src", GetLogoImage());
            builder.AddAttribute(5, "class", "open-menu top-logo mx-auto");
            builder.AddAttribute(6, "alt", "image");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProductSite));
            builder.CloseElement();

            builder.OpenElement(8, "img");
            builder.AddAttribute(9, "src", "images/favicon.ico");
            builder.AddAttribute(10, "width", "50");
            builder.AddAttribute(11, "class", "close-menu");
            builder.AddAttribute(12, "alt", "image");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProductSite));
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The account rows render only while IsSubmenuVisible is true. The feature menu renders
        /// only when a selected account has an Id above 0, so replacing the selection with an empty
        /// Account hides it.
        /// </summary>
        private void RenderAccountSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sidebar-con-sec");

            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "sidebar-ul-1");
            builder.OpenElement(4, "li");
            builder.AddAttribute(5, "class", "nav-link create-memes-toggle align-items-center");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex align-items-center gap-1");
            builder.OpenElement(8, "img");
            builder.AddAttribute(9, "src", "images/addicon.png");
            builder.AddAttribute(10, "class", "sidebar-icon-1");
            builder.AddAttribute(11, "alt", "image");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewAccount));
            AddTooltip(builder, 13, Globals.Lang.Term("menuBar.addAccount"));
            builder.CloseElement();
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "acc-title mb-0");
            builder.AddContent(18, "Your ");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "text-theme");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSubmenu));
            builder.AddContent(22, "Accounts");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(23, "img");
            builder.AddAttribute(24, "src", "images/arrow-down.png");
            builder.AddAttribute(25, "width", "16");
            builder.AddAttribute(26, "class", "side-down " + (IsSubmenuVisible ? "arrow-rotated" : ""));
            builder.AddAttribute(27, "alt", "image");
            AddTooltip(builder, 28, Globals.Lang.Term("menuBar.openOrHide"));
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSubmenu));
            builder.CloseElement();
            builder.CloseElement();

            if (IsSubmenuVisible)
            {
                builder.OpenElement(32, "ul");
                builder.AddAttribute(33, "class", "nav flex-column text-white w-100 sidebar-ul create-memes-submenu");
                // Each account gets its own region at the same sequence number, so
                // RenderAccountItem can number its frames from 0 for every row.
                foreach (var account in Accounts)
                {
                    builder.OpenRegion(34);
                    RenderAccountItem(builder, account);
                    builder.CloseRegion();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            if (AccService?.SelectedAccount != null && AccService.SelectedAccount.Id > 0)
            {
                builder.OpenRegion(35);
                RenderMenu(builder);
                builder.CloseRegion();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// A click anywhere on the row selects the account. The profile image and the option
        /// buttons stop click propagation, so using them does not also select it. The
        /// active-account class marks the row whose Id matches the service's selection.
        /// </summary>
        private void RenderAccountItem(RenderTreeBuilder builder, Account account)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-link " + (account.Id == AccService.SelectedAccount.Id ? "active-account" : ""));
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectAccount(account)));
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex align-items-center gap-1 w-100 side-con");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex align-items-center gap-1");
            // Without a profile image, a person icon is drawn instead, and there is then no link
            // to the account page.
            if (!string.IsNullOrEmpty(account.ProfileImage))
            {
                builder.OpenElement(7, "img");
                builder.AddAttribute(8, "src", account.ProfileImage);
                builder.AddAttribute(9, "class", "img-set sidebar-icon");
                builder.AddAttribute(10, "alt", "Account Image");
                builder.AddEventStopPropagationAttribute(11, "onclick", true);
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAccountInBrowser(account.AccountUrl)));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(13, "<i class=\"bi bi-person img-set sidebar-icon\"></i>");
            }
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "ms-1 acc-name");
            builder.AddContent(16, account.FirstName);
            builder.AddContent(17, " ");
            builder.AddContent(18, account.LastName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "d-flex gap-1 acc-opt");
            // An unauthorized account shows a warning icon with a tooltip, and the delete and
            // settings buttons are still offered next to it.
            if (!account.IsAuthorized)
            {
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "class", "p-0 btn btn-trasparent cust-btn");
                AddTooltip(builder, 23, Globals.Lang.Term("sidebar.notAuthorized"));
                builder.AddMarkupContent(26, "<img src=\"images/unauthorized.png\" class=\"sidebar-opt\" alt=\"image\">");
                builder.CloseElement();
            }
            // The lambdas capture this row's account, so each button acts on its own account id,
            // which the handler then stores in _selectedAccountId.
            builder.OpenRegion(27);
            RenderAccountOption(builder, "images/bin.png", () => DeleteAccount(account.Id), Globals.Lang.Term("sidebar.deleteAccount"));
            builder.CloseRegion();
            builder.OpenRegion(28);
            RenderAccountOption(builder, "images/settings.png", () => OpenAccountSettings(account.Id), Globals.Lang.Term("sidebar.accountsettings"));
            builder.CloseRegion();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// StopPropagation on the image keeps the click from reaching the row's select handler in
        /// RenderAccountItem; the tooltip takes sequence 8 to 10.
        /// </summary>
        private void RenderAccountOption(RenderTreeBuilder builder, string icon, Func<Task> onClick, string tooltip)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "p-0 btn btn-trasparent cust-btn");
            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "src", icon);
            builder.AddAttribute(4, "class", "sidebar-opt");
            builder.AddAttribute(5, "alt", "image");
            builder.AddEventStopPropagationAttribute(6, "onclick", true);
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            AddTooltip(builder, 8, tooltip);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// HideTooltips is started without being awaited, so the menu switch and its render are not
        /// held up while the tooltip over the clicked item is removed.
        /// </summary>
        private void SelectMenu(NavigationService.Menu menu)
        {
            _ = HideTooltips();
            SetSubMenu(menu);
        }

        private void SelectPage(Type page)
        {
            _ = HideTooltips();
            SetPage(NavigationService.Menu.None, page);
        }

        /// <summary>
        /// A page entry counts as selected only when no menu is active, so choosing a menu clears
        /// the highlight on every page entry.
        /// </summary>
        private bool IsPageSelected(Type page)
        {
            return NavService.CurrentMenu == NavigationService.Menu.None && NavService.SelectedPage == page;
        }

        /// <summary>
        /// Menu entries such as Pin, Repin, Upload and the follow and unfollow ones highlight by
        /// NavService.CurrentMenu; page entries highlight through IsPageSelected. Each entry sits
        /// in its own region so RenderMenuItem can reuse sequence numbers from 0.
        /// </summary>
        private void RenderMenu(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "sidebar-ul-2 scrollable");

            builder.OpenRegion(2);
            RenderMenuItem(builder, NavService.CurrentMenu == NavigationService.Menu.Pin, () => SelectMenu(NavigationService.Menu.Pin), "menuBar.pin", "images/Pin-icon.png", "image", "menuBar.pin");
            builder.CloseRegion();
            builder.OpenRegion(3);
            RenderMenuItem(builder, NavService.CurrentMenu == NavigationService.Menu.Repin, () => SelectMenu(NavigationService.Menu.Repin), "menuBar.repinTooltip", "images/Reoin-icon.png", "image", "menuBar.repin");
            builder.CloseRegion();
            builder.OpenRegion(4);
            RenderMenuItem(builder, NavService.CurrentMenu == NavigationService.Menu.Upload, () => SelectMenu(NavigationService.Menu.Upload), "menuBar.uploadTooltip", "images/Upload-icon.png", "image", "menuBar.upload");
            builder.CloseRegion();
            builder.OpenRegion(5);
            RenderMenuItem(builder, IsPageSelected(typeof(Pages.ImageAI.ImageGeneratorAI)), () => SelectPage(typeof(Pages.ImageAI.ImageGeneratorAI)), "menuBar.aiImagesTooltip", "images/ai-icon.png", "image", "menuBar.aiImages");
            builder.CloseRegion();
            builder.OpenRegion(6);
            RenderMenuItem(builder, NavService.CurrentMenu == NavigationService.Menu.FollowBoard, () => SelectMenu(NavigationService.Menu.FollowBoard), "menuBar.followBoardTooltip", "images/F-board-icon.png", "image", "menuBar.followBoard");
            builder.CloseRegion();
            builder.OpenRegion(7);
            RenderMenuItem(builder, NavService.CurrentMenu == NavigationService.Menu.UnfollowBoard, () => SelectMenu(NavigationService.Menu.UnfollowBoard), "menuBar.unfollowBoardTooltip", "images/U-board-icon.png", "image", "menuBar.unfollowBoard");
            builder.CloseRegion();
            builder.OpenRegion(8);
            RenderMenuItem(builder, NavService.CurrentMenu == NavigationService.Menu.FollowUser, () => SelectMenu(NavigationService.Menu.FollowUser), "menuBar.followUserTooltip", "images/follow-icon.png", "image", "menuBar.followUser");
            builder.CloseRegion();
            builder.OpenRegion(9);
            RenderMenuItem(builder, NavService.CurrentMenu == NavigationService.Menu.UnfollowUser, () => SelectMenu(NavigationService.Menu.UnfollowUser), "menuBar.unfollowUserTooltip", "images/Unfollow-icon.png", "image", "menuBar.unfollowUser");
            builder.CloseRegion();
            builder.OpenRegion(10);
            RenderMenuItem(builder, IsPageSelected(typeof(Pages.GroupBoards)), () => SelectPage(typeof(Pages.GroupBoards)), "menuBar.groupBoardTooltip", "images/Group-icon.png", "Group Boards", "menuBar.groupBoard");
            builder.CloseRegion();
            builder.OpenRegion(11);
            RenderMenuItem(builder, IsPageSelected(typeof(Pages.Transactions)), () => SelectPage(typeof(Pages.Transactions)), "menuBar.transactionsTooltip", "images/credit-icon.png", "Transactions", "menuBar.transactions");
            builder.CloseRegion();
            builder.OpenRegion(12);
            RenderMenuItem(builder, IsPageSelected(typeof(Pages.Report)), () => SelectPage(typeof(Pages.Report)), "menuBar.reportTooltip", "images/Report-icon.png", "Report", "menuBar.report");
            builder.CloseRegion();
            builder.OpenRegion(13);
            RenderMenuItem(builder, IsPageSelected(typeof(Pages.Error)), () => SelectPage(typeof(Pages.Error)), "menuBar.errorTooltip", "images/Error-icon.png", "Error", "menuBar.error");
            builder.CloseRegion();

            builder.CloseElement();
        }

        /// <summary>
        /// onClick is a plain Action. EventCallback.Factory.Create wraps it so the framework
        /// renders this component after the click. The tooltip takes sequence 3 to 5, which is why
        /// the image starts at 6.
        /// </summary>
        private void RenderMenuItem(RenderTreeBuilder builder, bool isSelected, Action onClick, string tooltipKey, string icon, string altText, string labelKey)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "cursor-pointer " + (isSelected ? "selected" : ""));
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            AddTooltip(builder, 3, Globals.Lang.Term(tooltipKey));
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", icon);
            builder.AddAttribute(8, "class", "color-icon");
            builder.AddAttribute(9, "alt", altText);
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddContent(11, Globals.Lang.Term(labelKey));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The add-account button appears only when there are no accounts, giving a way to add one
        /// while the list is empty; the sign-out and exit buttons are always drawn.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sidebar-footer");
            if (Accounts == null || Accounts.Count == 0)
            {
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "class", "btn btn-theme mb-3");
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewAccount));
                builder.AddMarkupContent(5, "<img src=\"images/addicon.png\" class=\"img-set sidebar-icon\" alt=\"image\">");
                builder.AddMarkupContent(6, "<span class=\"ms-2\">Add New Account</span>");
                builder.CloseElement();
            }
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex justify-content-center gap-3 mb-2 flex-wrap ft-btn-con");
            builder.OpenRegion(9);
            RenderFooterButton(builder, EventCallback.Factory.Create<MouseEventArgs>(this, SignOut), "menuBar.signOutTooltip", "images/arrow.png", "sidebar.signOut");
            builder.CloseRegion();
            builder.OpenRegion(10);
            // The exit button passes its own message to Exit, while AppState's exit event supplies
            // a different one.
            RenderFooterButton(builder, EventCallback.Factory.Create<MouseEventArgs>(this, () => Exit(Globals.Lang.Term("sidebar.doYouReallyWantToExit"))), "menuBar.exitTheProgramTooltip", "images/power-off.png", "sidebar.exit");
            builder.CloseRegion();
            builder.CloseElement();
            builder.AddMarkupContent(11, "<a href=\"https://www.vendor.example/\"><img src=\"images/logoaboutus.png\" width=\"250\" class=\"open-menu mx-auto\" alt=\"image\">\r\n            <img src=\"images/tf-logo.png\" class=\"close-menu\" width=\"50\" alt=\"image\"></a>");
            builder.AddMarkupContent(12, "<div class=\"d-flex justify-content-center gap-2 mt-2 flex-wrap\"><a href=\"https://www.facebook.com/vendorpage/\"><img src=\"images/facebook.png\" width=\"25\" alt=\"image\"></a>\r\n            <a href=\"https://www.youtube.com/user/vendorchannel\"><img src=\"images/youtube.png\" width=\"25\" alt=\"image\"></a>\r\n            <a href=\"https://x.com/vendorpage\"><img src=\"images/twitter.png\" width=\"25\" alt=\"image\"></a></div>");
            builder.CloseElement();
        }

        /// <summary>
        /// Takes a ready EventCallback rather than a delegate, so each caller builds the callback
        /// for its own handler. The tooltip again takes sequence 3 to 5.
        /// </summary>
        private void RenderFooterButton(RenderTreeBuilder builder, EventCallback<MouseEventArgs> onClick, string tooltipKey, string icon, string labelKey)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-transparent  d-flex align-items-center");
            builder.AddAttribute(2, "onclick", onClick);
            AddTooltip(builder, 3, Globals.Lang.Term(tooltipKey));
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", icon);
            builder.AddAttribute(8, "class", "color-icon");
            builder.AddAttribute(9, "alt", "Clear");
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "ms-2 text-white");
            builder.AddContent(12, Globals.Lang.Term(labelKey));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// When dismissModal is set, Bootstrap's data-bs-dismiss attribute closes the modal on the
        /// client as well as through the handler. The exit dialog's Yes button leaves it off, and
        /// YesExit hides the dialog itself before stopping the runner.
        /// </summary>
        private void RenderModalButton(RenderTreeBuilder builder, string cssClass, Func<Task> onClick, bool dismissModal, string labelKey)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", cssClass);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            if (dismissModal)
                builder.AddAttribute(4, "data-bs-dismiss", "modal");
            builder.AddContent(5, Globals.Lang.Term(labelKey));
            builder.CloseElement();
        }

        /// <summary>
        /// tabindex -1 lets the dialog take focus for HandleAccountDeleteKeyDown, and the element
        /// capture fills _deleteAccountModal so DeleteAccount can focus it.
        /// </summary>
        private void RenderDeleteAccountModal(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show modal-cust");
            builder.AddAttribute(2, "id", "deleteAccountModal");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "aria-labelledby", "deleteAccountModalLabel");
            builder.AddAttribute(5, "aria-modal", "true");
            builder.AddAttribute(6, "role", "dialog");
            builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleAccountDeleteKeyDown));
            builder.AddElementReferenceCapture(8, element => _deleteAccountModal = element);
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal-content");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "modal-header py-1");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "d-flex gap-2 align-items-center gap-1");
            builder.AddMarkupContent(17, "<img src=\"images/app-icon.png\" width=\"50\" alt=\"image\">");
            builder.OpenElement(18, "h5");
            builder.AddAttribute(19, "class", "mb-0 text-white");
            builder.AddContent(20, Globals.Lang.Term("sidebar.deleteAccount"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "data-bs-dismiss", "modal");
            builder.AddAttribute(25, "aria-label", "Close");
            builder.OpenElement(26, "img");
            builder.AddAttribute(27, "src", "images/close.png");
            builder.AddAttribute(28, "width", "18");
            builder.AddAttribute(29, "alt", "close icon");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeleteAccount));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "modal-body");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(35, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">");
            builder.OpenElement(36, "p");
            builder.AddAttribute(37, "class", "mb-0 modal-para");
            builder.AddContent(38, Globals.Lang.Term("sidebar.areYouSureToDeleteAccount"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "modal-footer text-end");
            builder.OpenRegion(41);
            RenderModalButton(builder, "btn btn-cls m-0 me-1", CancelDeleteAccount, true, "button.no");
            builder.CloseRegion();
            builder.OpenRegion(42);
            RenderModalButton(builder, "btn btn-sch m-0", Yes_DeleteAccount, true, "button.yes");
            builder.CloseRegion();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderCheckbox(RenderTreeBuilder builder, string id, bool value, Action<bool> setValue, string labelKey)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-form-int-con mb-3");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "form-check-input cust-check-input");
            builder.AddAttribute(4, "type", "checkbox");
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "checked", BindConverter.FormatValue(value));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.OpenElement(8, "label");
            builder.AddAttribute(9, "for", id);
            builder.AddContent(10, Globals.Lang.Term(labelKey));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The remove button edits only the working list and queues a delete for the next save. The
        /// validate button checks this address again without changing anything.
        /// </summary>
        private void RenderProxyItem(RenderTreeBuilder builder, string proxy)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "url-item-con-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "url-title-2");
            builder.AddContent(4, proxy);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex gap-2");
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "btn btn-transparent p-0 cursor-pointer");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveProxy(proxy)));
            AddTooltip(builder, 10, Globals.Lang.Term("sidebar.removeProxy"));
            builder.AddMarkupContent(13, "<img src=\"images/remove.png\" width=\"24\" alt=\"image\">");
            builder.CloseElement();
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "btn btn-transparent p-0 cursor-pointer");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RevalidateProxy(proxy)));
            builder.OpenElement(17, "img");
            builder.AddAttribute(18, "src", "images/validate.png");
            builder.AddAttribute(19, "width", "24");
            builder.AddAttribute(20, "alt", "image");
            AddTooltip(builder, 21, Globals.Lang.Term("sidebar.validateAgain"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Its checkboxes and proxy list read IsAutoPosting, IsUseProxies, ProxyInput and
        /// ProxyAddress, which LoadAccountSettings fills before the modal shows. Nothing here
        /// writes to the database until the Save button calls SaveAccountSettings.
        /// </summary>
        private void RenderAccountSettingsModal(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show modal-theme");
            builder.AddAttribute(2, "id", "accountSettingsModal");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "aria-labelledby", "accountSettingsLabel");
            builder.AddAttribute(5, "aria-modal", "true");
            builder.AddAttribute(6, "role", "dialog");
            builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, AccountHandleKeyDown));
            builder.AddElementReferenceCapture(8, element => _accountSettingsModal = element);
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-dialog modal-dialog-centered modal-lg");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal-content");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "modal-header py-1");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "d-flex gap-2 align-items-center gap-1");
            builder.AddMarkupContent(17, "<img src=\"images/app-icon.png\" width=\"50\" alt=\"App Icon\">");
            builder.OpenElement(18, "h5");
            builder.AddAttribute(19, "class", "mb-0");
            builder.AddContent(20, Globals.Lang.Term("sidebar.accountsettings"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAccountSettings));
            builder.AddAttribute(25, "aria-label", "Close");
            builder.AddMarkupContent(26, "<img src=\"images/close-dark.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "modal-body");
            builder.OpenElement(29, "div");
            builder.OpenElement(30, "p");
            builder.AddAttribute(31, "class", "mb-2 modal-para-top fw-600");
            builder.AddContent(32, Globals.Lang.Term("sidebar.enterAccountDetails"));
            builder.CloseElement();
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "mdoal-form-con");

            builder.OpenRegion(35);
            RenderCheckbox(builder, "autoPosting", IsAutoPosting, value => IsAutoPosting = value, "sidebar.autoPosting");
            builder.CloseRegion();
            builder.OpenRegion(36);
            RenderCheckbox(builder, "useProxies", IsUseProxies, value => IsUseProxies = value, "sidebar.useProxy");
            builder.CloseRegion();

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "modal-form-int-con mb-2 flex-column align-items-start gap-1");
            builder.OpenElement(39, "label");
            builder.AddAttribute(40, "class", "w-350");
            builder.AddContent(41, Globals.Lang.Term("sidebar.addproxy"));
            builder.CloseElement();
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "form-int");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "int-wbtn");
            builder.OpenElement(46, "input");
            builder.AddAttribute(47, "type", "text");
            builder.AddAttribute(48, "class", "form-control int-pro");
            builder.AddAttribute(49, "placeholder", Globals.Lang.Term("sidebar.enterProxyAddressHere"));
            builder.AddAttribute(50, "value", BindConverter.FormatValue(ProxyInput));
            // Bound on change, not on input, so ProxyInput is updated when the field loses
            // focus, not on every keystroke.
            builder.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ProxyInput = value, ProxyInput));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(52, "button");
            builder.AddAttribute(53, "class", "btn btn-theme-2 btn-width-200 clear-btn");
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddProxy));
            builder.AddMarkupContent(55, "<img src=\"images/addicon.png\" width=\"22\" alt=\"image\">");
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "clear-txt");
            builder.AddContent(58, Globals.Lang.Term("sidebar.addproxy"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "modal-form-int-con mb-2 flex-column align-items-start gap-1");
            builder.AddMarkupContent(61, "<label class=\"w-350\"></label>");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "form-int");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "url-con-sec-2");
            // When ProxyAddress is null or empty, the list box renders with no items.
            if (ProxyAddress != null && ProxyAddress.Any())
            {
                foreach (var proxy in ProxyAddress)
                {
                    // Reusing the same region number for each address lets RenderProxyItem number
                    // its frames from 0 for every item.
                    builder.OpenRegion(66);
                    RenderProxyItem(builder, proxy);
                    builder.CloseRegion();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "modal-form-int-con");
            builder.OpenElement(69, "button");
            builder.AddAttribute(70, "type", "button");
            builder.AddAttribute(71, "class", "btn btn-theme-2 btn-width-200 clear-btn");
            builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAccountSettings));
            builder.AddMarkupContent(73, "<img src=\"images/save-icon.png\" width=\"22\" alt=\"Submit\">");
            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "clear-txt");
            builder.AddContent(76, Globals.Lang.Term("sidebar.save"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "modal-form-int-con mt-3");
            builder.OpenElement(79, "p");
            builder.AddAttribute(80, "class", "para-con-top text-gray");
            builder.AddContent(81, Globals.Lang.Term("sidebar.proxyExample"));
            builder.AddMarkupContent(82, " <br>");
            builder.AddContent(83, Globals.Lang.Term("sidebar.proxyExample1"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The captured element is stored on AccService.ExitModal, and Exit focuses it so
        /// ExitHandleKeyDown receives keys. The message comes from Globals.ExitPopupTxt, which Exit
        /// sets before showing the modal.
        /// </summary>
        private void RenderExitModal(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "exitModal");
            builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ExitHandleKeyDown));
            builder.AddAttribute(3, "class", "modal fade");
            builder.AddAttribute(4, "tabindex", "-1");
            builder.AddAttribute(5, "role", "dialog");
            builder.AddAttribute(6, "aria-labelledby", "exitModalLabel");
            builder.AddAttribute(7, "aria-hidden", "true");
            builder.AddElementReferenceCapture(8, element => AccService.ExitModal = element);
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-dialog modal-dialog-centered");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal-content");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "modal-header py-1");
            builder.AddMarkupContent(15, "<img src=\"images/logo.png\" width=\"150\" alt=\"Velvotia Logo\">");
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "btn btn-transparent py-0 px-0");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "data-bs-dismiss", "modal");
            builder.AddAttribute(20, "aria-label", "Close");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NoExit));
            builder.AddMarkupContent(22, "<img src=\"images/close.png\" width=\"18\" alt=\"Close\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "modal-body");
            builder.OpenElement(25, "div");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "d-flex gap-2 align-items-center");
            builder.AddMarkupContent(28, "<img src=\"images/question-mark.png\" width=\"80\" alt=\"Question\">");
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "mb-0 modal-para");
            // Wrapping the text in MarkupString inserts it as HTML markup rather than as escaped
            // text.
            builder.AddContent(31, new MarkupString(Globals.ExitPopupTxt));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "modal-footer text-end");
            builder.OpenRegion(34);
            RenderModalButton(builder, "btn btn-no m-0 me-1", NoExit, true, "button.no");
            builder.CloseRegion();
            builder.OpenRegion(35);
            RenderModalButton(builder, "btn btn-yes m-0", YesExit, false, "button.yes");
            builder.CloseRegion();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion

    }
}
