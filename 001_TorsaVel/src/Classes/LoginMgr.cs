/*
 * Signs the user in against the server API and keeps the session in AppState. Login hashes the
 * typed password, validates it through ValidateLoginAsync, stores the email and the hash in
 * SettingsMgr, then loads credits and level with GetUserInfoAsync. CheckLoggedIn repeats
 * validation with the stored values on later starts. It deletes them only when the server gives a
 * definite rejection, or when an exception reaches its own catch.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using System.Web;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json.Linq;
using VelvotiaModels;
using static VelvotiaModels.SettingsManager;
using Application = Microsoft.Maui.Controls.Application;

namespace TorsaVel.Classes
{
    public class LoginMgr
    {
        private readonly NavigationManager _navigationManager;
        private HttpClient _httpClient;
        private DBManager _db;
        private AppState _appState;

        public LoginMgr(
            NavigationManager navigationManager,
            HttpClient httpClient,
            DBManager db,
            AppState appState)
        {
            _navigationManager = navigationManager;
            _httpClient = httpClient;
            _db = db;
            _appState = appState;
        }

        /// <summary>
        /// Sends the stored hash as is, without hashing it again, so it matches what Login
        /// validated. Returns false when either setting is missing.
        /// </summary>
        public async Task<bool> CheckLoggedIn()
        {
            try
            {
                Settings emailSetting = _db.SettingsMgr.Get("email");
                Settings passSetting = _db.SettingsMgr.Get("password");

                if (emailSetting != null && passSetting != null)
                {
                    string email = emailSetting.Value;
                    string pass = passSetting.Value;

                    // Validate login with API
                    var (isValid, message) = await ValidateLoginAsync(email, pass);

                    if (isValid)
                    {
                        var (credits, level) = await GetUserInfoAsync(email, pass);
                        _appState.SetIdentity(email, pass, credits, level);
                        return true;
                    }
                    else if (message != null && (message.StartsWith("Login failed: ") || message.StartsWith("Invalid server response: ")))
                    {
                        // Server unreachable or unreadable; keep the saved credentials
                        return false;
                    }
                    else
                    {
                        // Invalid credentials, clear them
                        _appState.ClearIdentity();
                        // Reached when the server answered with parseable JSON but refused the
                        // login, or returned a null message. The "Login failed: " and "Invalid
                        // server response: " prefixes above are produced only by
                        // ValidateLoginAsync's error paths. So network trouble or an unreadable
                        // body keeps the saved credentials.
                        _db.SettingsMgr.Delete("email");
                        _db.SettingsMgr.Delete("password");
                        return false;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                // Clear invalid credentials
                _appState.ClearIdentity();
                // Any exception escaping the steps above also clears the identity and the saved
                // credentials.
                _db.SettingsMgr.Delete("email");
                _db.SettingsMgr.Delete("password");
                return false;
            }
        }

        public async Task<(bool success, string message)> Login(string email, string password)
        {
            try
            {
                // Produces the 64-character hex SHA-256 hash, which is what the server receives
                // and what gets stored. The plain password is never saved.
                string hashedPassword = Security.HashIt(password);
                var (isValid, message) = await ValidateLoginAsync(email, hashedPassword);

                if (isValid)
                {
                    Settings emailSetting = new() { Key = "email", Value = email };
                    _db.SettingsMgr.Insert(emailSetting);

                    Settings passSetting = new() { Key = "password", Value = hashedPassword };
                    _db.SettingsMgr.Insert(passSetting);

                    // GetUserInfoAsync returns (0, 0) on any failure, so login still succeeds with
                    // zero credits and level 0.
                    var (credits, level) = await GetUserInfoAsync(email, hashedPassword);
                    _appState.SetIdentity(email, hashedPassword, credits, level);

                    return (true, "Logged in");
                }
                else
                {
                    return (false, message); // Pass API's message to user
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when both the HTTP status is a success and the JSON "success" field is
        /// true. A non-success status passes the server's message through with false.
        /// </summary>
        public async Task<(bool success, string message)> ValidateLoginAsync(string email, string password)
        {
            string url = Globals.API_URL + "validateLogin";
            var requestData = new { email, password };

            string jsonContent = JsonSerializer.Serialize(requestData);
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(jsonContent, System.Text.Encoding.UTF8, "application/json")
            };

            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                using var response = await _httpClient.SendAsync(request);
                var responseString = await response.Content.ReadAsStringAsync();

                try
                {
                    // Try to parse JSON
                    using var jsonResponse = JsonDocument.Parse(responseString);
                    var root = jsonResponse.RootElement;

                    // A missing property or a non-boolean "success" throws an exception that is
                    // not a JsonException. The outer catch handles it, and it comes back with the
                    // "Login failed: " prefix.
                    bool success = root.GetProperty("success").GetBoolean();
                    string message = root.GetProperty("message").GetString();

                    if (response.IsSuccessStatusCode)
                    {
                        return (success, message);
                    }
                    else
                    {
                        return (false, message);
                    }
                }
                catch (JsonException)
                {
                    // Response is not valid JSON, return raw message for debugging
                    return (false, "Invalid server response: " + responseString);
                }
            }
            catch (Exception ex)
            {
                return (false, "Login failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Posts the email and hash as form fields. Returns credits and level from "userInfo" only
        /// when the status is a success and "success" is true; every other outcome, including
        /// exceptions, yields (0, 0).
        /// </summary>
        public async Task<(int credits, int level)> GetUserInfoAsync(string email, string pass)
        {
            try
            {
                string apiUrl = Globals.API_URL + "getuserinfo";
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("email", email),
                    new KeyValuePair<string, string>("pass", pass)
                });

                var response = await _httpClient.PostAsync(apiUrl, content);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var jsonObject = JObject.Parse(json);
                    // The name is read before "success" is checked. A response without "userInfo"
                    // throws here and ends in the catch, and a failed response that still carries
                    // a name updates UserName anyway.
                    _appState.UserName = jsonObject["userInfo"]["name"].ToString();
                    if (jsonObject != null && (bool)jsonObject["success"])
                    {
                        return (Convert.ToInt32(jsonObject["userInfo"]["credits"]), Convert.ToInt32(jsonObject["userInfo"]["level"]));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error fetching credit count: " + ex.Message);
            }

            return (0, 0);
        }

    }
}
