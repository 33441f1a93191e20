/*
 * Holds shared session and UI state: the logged-in identity, credit balance, membership level, and
 * the visibility and text of the upgrade and insufficient-credit popups. Each mutator writes its
 * state first and then raises the matching event, so subscribers read values that are already
 * updated. Setting Credits raises CreditsChanged, SetIdentity raises UserLevelChanged, the upgrade
 * popup raises StateChanged, and the credit popup raises CreditPopupStateChanged. ProgressUpdate
 * stores nothing and only forwards a value to ProgressChanged listeners.
 */
using Microsoft.AspNetCore.Components;

namespace TorsaVel.Classes
{
    public class AppState
    {
        /// <summary>
        /// SetIdentity casts a plain int to this enum, so a value outside 1 to 3 is stored as an
        /// unnamed level without any error.
        /// </summary>
        public enum MembershipLevel
        {
            ELITE = 1,
            PRO = 2,
            FREE = 3
        }

        public bool LoggedIn { get; set; } = false;

        private int _credits;
        
        public int Credits
        {
            get => _credits;
            set
            {
                // CreditsChanged fires on every assignment, even when the new value equals the old
                // one.
                _credits = value;
                CreditsChanged?.Invoke();
            }
        }
        
        public string UserName { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Pass { get; set; } = string.Empty;
        public MembershipLevel UserLevel { get; set; }
        public bool ShowUpgradedPopup { get; private set; } = false;
        public string UpgradePopupMessage { get; private set; } = "Limit";

        public bool ShowInsufficientCreditPopup { get; private set; } = false;
        public string InsufficientCreditMessage { get; private set; } = "You do not have enough credits to perform this action. Please purchase more credits to continue.";
        public ElementReference? CreditModal { get; set; } = null;
        public event Action? OnClickExit;
        public event Action? StateChanged;
        public event Action? UserLevelChanged;
        public event Action? CreditPopupStateChanged;
        public event Action? CreditsChanged;
        public event Action<double>? ProgressChanged;

        public void SetIdentity(string email, string password, int credits, int userLevel)
        {
            Email = email;
            Pass = password;
            // Assigning through the property means CreditsChanged fires here, before
            // UserLevelChanged at the end of the method.
            Credits = credits;
            UserLevel = (MembershipLevel)userLevel;
            LoggedIn = true;
            UserLevelChanged?.Invoke();
        }

        public void ClearIdentity()
        {
            // Only Email, Pass and LoggedIn are reset; Credits, UserLevel and UserName keep their
            // values, and no event is raised.
            Email = null;
            Pass = null;
            LoggedIn = false;
        }

        public void NotifyClickExit()
        {
            OnClickExit?.Invoke();
        }

        public void ToggleUpgradePopup(bool isShow = true, string message = "")
        {
            ShowUpgradedPopup = isShow;
            // Because message defaults to an empty string, ToggleUpgradePopup(false) also clears
            // the text, replacing the initial "Limit".
            UpgradePopupMessage = message;
            StateChanged?.Invoke();
        }

        public void ShowCreditPopup(string message = "You do not have enough credits to perform this action. Please purchase more credits to continue.")
        {
            ShowInsufficientCreditPopup = true;
            InsufficientCreditMessage = message;
            CreditPopupStateChanged?.Invoke();
        }

        public void HideCreditPopup()
        {
            ShowInsufficientCreditPopup = false;
            CreditPopupStateChanged?.Invoke();
        }

        public void ProgressUpdate(double? progress)
        {
            // A null progress is reported to listeners as 0.
            ProgressChanged?.Invoke(progress.GetValueOrDefault());
        }
    }
}
