/*
 * Presents the sign-in form on the login route. The email and password inputs are bound on change
 * to component properties. Clicking the button runs HandleLogin, which first clears and refills
 * the per-field messages through Validate and calls LoginMgr.Login only when both fields pass. The
 * login returns a success flag and an error string: success navigates to the home route, and
 * failure puts the error in a label under the button. IsLoadingBtnShow switches the button between
 * its normal label and a spinner with an in-progress label, and every exit path sets it back to
 * false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TorsaVel.Api;
using TorsaVel.Services;
using TorsaVel.Classes;
using TorsaVel.Views.Layout;
using System.Text.Json;
using VelvotiaModels;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Mail;
using TorsaVel.Update;

namespace TorsaVel.Views.Pages;

/// <summary>
/// BlankLayout replaces the default layout for this route, so the page renders without the app's
/// usual surrounding layout.
/// </summary>
[Route("/login")]
[Layout(typeof(BlankLayout))]
public class Login : ComponentBase
{
    [Inject] private Updater Updater { get; set; } = default!;
    [Inject] private HttpClient HttpClient { get; set; } = default!;
    [Inject] private VelvotiaAIApi VelvotiaAIApi { get; set; } = default!;
    [Inject] private Pinterest Pinterest { get; set; } = default!;
    [Inject] private LoginMgr LoginMgr { get; set; } = default!;
    [Inject] private AppState AppState { get; set; } = default!;
    [Inject] private LoadingService LoadService { get; set; } = default!;
    [Inject] private TaskRunnerService TaskRunnerService { get; set; } = default!;
    [Inject] private CommunityToolkit.Maui.Storage.IFileSaver FileSaver { get; set; } = default!;
    [Inject] private NavigationService NavService { get; set; } = default!;
    [Inject] private AccountService AccService { get; set; } = default!;
    [Inject] private NavigationManager Navigator { get; set; } = default!;
    [Inject] private InvokeService InvokeService { get; set; } = default!;
    [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private VelvotiaModels.DBManager Db { get; set; } = default!;

    /// <summary>
    /// Bound to the inputs below. The value is updated only when the browser raises change, which
    /// happens when the edit is committed, not on each keystroke.
    /// </summary>
    private string EmailAddress { get; set; } = string.Empty;
    private string Password { get; set; } = string.Empty;
    /// <summary>
    /// Each message string is shown as-is in a red label. An empty string leaves the label blank,
    /// which is how Validate clears old errors.
    /// </summary>
    private string EmailMsg { get; set; } = string.Empty;
    private string PasswordMsg { get; set; } = string.Empty;
    private string LoginResult { get; set; } = string.Empty;
    private string LoginErrorMsg { get; set; } = string.Empty;
    private bool IsLoadingBtnShow { get; set; }

    private async Task HandleLogin()
    {
        // Set before validating. Because the handler awaits LoginMgr.Login, the event's first
        // render happens at that await and shows the spinner while the request is pending.
        IsLoadingBtnShow = true;
        // When validation fails, Validate itself resets the spinner flag and no login call is
        // made. The completed event then re-renders to show the field messages.
        if (Validate(this.EmailAddress, this.Password))
        {
            try
            {
                (bool isLogin, string error) loginResult = await LoginMgr.Login(EmailAddress, Password);
                // NavigateTo with forceLoad and replace both false moves to the home route inside
                // the app and adds a history entry.
                if (loginResult.isLogin)
                    Navigator.NavigateTo("/", false, false);
                else
                    ShowError(loginResult.error);
            }
            finally
            {
                // Runs on success, on failure and when Login throws, so the button never stays in
                // its spinner state. An exception still propagates after this block.
                IsLoadingBtnShow = false;
                StateHasChanged();
            }
        }
    }

    private void ShowError(string error)
    {
        // Sets the error text shown in the label beneath the button and re-renders. HandleLogin's
        // finally block then resets the flag and renders again.
        IsLoadingBtnShow = false;
        LoginErrorMsg = error;
        StateHasChanged();
    }

    private bool Validate(string email, string password)
    {
        // All four messages are cleared first, so errors from a previous attempt don't linger once
        // the inputs are corrected.
        EmailMsg = string.Empty;
        PasswordMsg = string.Empty;
        LoginResult = string.Empty;
        LoginErrorMsg = string.Empty;
        bool isValid = true;
        if (string.IsNullOrEmpty(email))
        {
            EmailMsg = Globals.Lang.Term("login.thisFeildRequired");
            isValid = false;
        }
        else if (!(isValid = MailAddress.TryCreate(email, out MailAddress? validEmail)))
        {
            EmailMsg = "Invalid Email";
        }

        // The password only has to be non-empty. A value made of spaces passes here and is left to
        // LoginMgr.Login.
        if (string.IsNullOrEmpty(password))
        {
            PasswordMsg = Globals.Lang.Term("login.thisFeildRequired");
            isValid = false;
        }

        // Clearing the flag here covers the path where HandleLogin skips its try/finally block.
        if (!isValid)
            IsLoadingBtnShow = false;
        return isValid;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-sec");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "container");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row justify-content-center");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-md-9");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "login-main d-lg-flex ");
        builder.AddMarkupContent(10, "<div class=\"login-left bg-right d-flex align-items-center\"><img src=\"images/login.png\" class=\"w-100 px-5\" alt=\"image\"></div>\r\n                    ");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "login-right text-center");
        builder.AddMarkupContent(13, "<p class=\"text-white login-heading mb-5\">Enter your email id &amp; password to login</p>\r\n                        ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "position-relative mt-3");
        builder.OpenElement(16, "input");
        builder.AddAttribute(17, "type", "email");
        builder.AddAttribute(18, "class", "form-control login-input");
        builder.AddAttribute(19, "placeholder", Globals.Lang.Term("login.enterEmail"));
        // required is added as a boolean attribute with no value, and only the email input carries
        // it.
        builder.AddAttribute(20, "required");
        // The value attribute and the onchange binder form a two-way binding.
        // SetUpdatesAttributeName tells the renderer that this event updates the value attribute,
        // so its diff accounts for the field the browser has already changed.
        builder.AddAttribute(21, "value", BindConverter.FormatValue(EmailAddress));
        builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, value => EmailAddress = value, EmailAddress));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n                            <img src=\"images/mail.png\" class=\"input-icon\" width=\"20\" alt=\"image\">\r\n                            ");
        builder.OpenElement(24, "label");
        builder.AddAttribute(25, "class", "form-label d-block text-danger text-start");
        builder.AddContent(26, EmailMsg);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n                        ");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "position-relative mt-3");
        builder.OpenElement(30, "input");
        builder.AddAttribute(31, "type", "password");
        builder.AddAttribute(32, "class", "form-control login-input");
        builder.AddAttribute(33, "placeholder", Globals.Lang.Term("login.enterPass"));
        builder.AddAttribute(34, "value", BindConverter.FormatValue(Password));
        builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, value => Password = value, Password));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(36, "\r\n                            <img src=\"images/password.png\" class=\"input-icon lock\" width=\"20\" alt=\"image\">\r\n                            ");
        builder.OpenElement(37, "label");
        builder.AddAttribute(38, "class", "form-label d-block text-danger text-start");
        builder.AddContent(39, PasswordMsg);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n                        ");
        builder.AddMarkupContent(41, "<div class=\"d-flex justify-content-between text-small mt-2\"><div><a href=\"https://portal.example/app/forgotpassword\" class=\"text-decoration-none fss-15\">Forgot password?</a></div></div>\r\n                        ");

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "mt-4");
        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "class", "w-100 btn btn-login");
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogin));
        // Only one branch is emitted per render, each with its own sequence numbers. Toggling
        // IsLoadingBtnShow swaps the spinner and in-progress text for the plain login text.
        if (IsLoadingBtnShow)
        {
            builder.AddMarkupContent(47, "<span class=\"spinner-border spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span>");
            builder.AddContent(48, Globals.Lang.Term("login.loggining"));
        }
        else
        {
            builder.AddContent(49, Globals.Lang.Term("login.login"));
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n                        ");

        builder.OpenElement(51, "label");
        builder.AddAttribute(52, "class", "form-label d-block text-danger text-start");
        // Shows the error returned by LoginMgr.Login. The label is blank again after each new
        // Validate call.
        builder.AddContent(53, LoginErrorMsg);
        builder.CloseElement();
        builder.AddMarkupContent(54, "\r\n                        ");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "text-center");
        builder.OpenElement(57, "p");
        builder.AddAttribute(58, "class", "mt-3 ffs text-gray");
        builder.AddContent(59, Globals.Lang.Term("login.notRagistred"));
        builder.AddContent(60, " ");
        builder.OpenElement(61, "a");
        builder.AddAttribute(62, "href", "https://portal.example/");
        builder.AddContent(63, Globals.Lang.Term("login.createAccount"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(64, "\r\n                            ");
        builder.AddMarkupContent(65, "<a href=\"https://valtevia.com/\" target=\"_blank\"><img src=\"images/tfblogo.png\" alt=\"Valtevia\" width=\"200\"></a>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
