/*
 * Holds app-wide settings, limits, service addresses and helper routines shared across the app as
 * static members: proxy selection, text spinning, Pinterest URL checks, content types, random
 * delays and a free-tier daily use quota. The URL fields read environment variables once, and each
 * falls back to a built-in default when its variable is unset. UserName, FormState and UserEmail
 * persist through MAUI Preferences, so their values survive restarts. IsFeatureAllowed links the
 * other parts of the quota: it stores per-feature counts through DBManager's FreeUseMgr and takes
 * its date from GetCurrentTimeAsync, caching that date in lastExecutionTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Language;
using Microsoft.Maui.ApplicationModel;
using VelvotiaModels;
using CommunityToolkit.Maui;

namespace TorsaVel.Classes
{
    public class Globals
    {
        public static bool IsSidebarOpen = true;
        public static readonly string APP_NAME = "Velvotia";

        public static readonly string APP_NAME_WITH_VERSION = "Velvotia v3.0";


        public const int ELITE_ACCOUNT_COUNT = 8;
        public const int FREE_ACCOUNT_COUNT = 1;
        public const int ELITE_BOARD_COUNT = 10;
        public const int FREE_BOARD_COUNT = 1;

        public const string COMPANY_NAME = "Valtevia";

        /// <summary>
        /// Static readonly initializers run once when the class is first used, so changing the
        /// environment variable afterwards has no effect until the process restarts.
        /// </summary>
        public static readonly string API_URL = Environment.GetEnvironmentVariable("VELVOTIA_API_URL") ?? "https://app-api.example/app/";
        public static readonly string SERVICE_URL = Environment.GetEnvironmentVariable("VELVOTIA_SERVICE_URL") ?? "https://service.example/app/";
        public static readonly string AI_URL = Environment.GetEnvironmentVariable("VELVOTIA_AI_URL") ?? "https://aiservice.example/app/";
        public static readonly string PINTEREST_URL = Environment.GetEnvironmentVariable("PINTEREST_URL") ?? "https://www.pinterest.com/";
        public static readonly string TIME_API_URL = Environment.GetEnvironmentVariable("TIME_API_URL") ?? "https://timeapi.io/api/Time/current/zone?timeZone=utc";
        
        public static string ExitPopupTxt = "";
        public static int Maxjlength = 50000000;
        public static bool cancelled = false;

        public static Lang Lang { get; set; }

        /// <summary>
        /// Holds the time last fetched by IsFeatureAllowed, so the time service is only called
        /// again once the local date has moved past this value's date.
        /// </summary>
        private static DateTime? lastExecutionTime = null;
        /// <summary>
        /// Shared by SpinText across calls, unlike GetProxy and GetRandomTime, which create a fresh
        /// Random on each call.
        /// </summary>
        private static readonly Random _random = new Random();

        public static int TotalCounts = 0;

        public static bool IsError = false;
        public static string ErrorMessage = string.Empty;
        public static string ProdCode = string.Empty;
        public static string SaleCode = string.Empty;
        public static string Licensekey = string.Empty;
        public static bool IsUpgradedPopup = false;

        public static bool IsHideProgressBarUpdate = false;
        public static double PercentUpdate = 0.0;

        public static string WIN_VERSION_STRING = "3.0";
        public static string MAC_VERSION_STRING = "3.0";
        public static string APP_CAST_URL = Environment.GetEnvironmentVariable("VELVOTIA_APPCAST_URL") ?? "https://updates.example/appcasts/velvotia.json";
        public static string TEMP_DOWNLOAD_FOLDER = "VelvotiaUpdates";

        public static bool IsShowWelcomeMsg = true;
        public static bool IsShowTutorialMsg = true;

        /// <summary>
        /// Builds the per-user application data folder from COMPANY_NAME and then APP_NAME.
        /// GetDataPath appends DataFolder below it.
        /// </summary>
        private static string GetAppPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), COMPANY_NAME, APP_NAME);
        }

        public static string DataFolder = "Data";
        public static string GetDataPath()
        {
            return Path.Combine(GetAppPath(), DataFolder);
        }

        /// <summary>
        /// Any TaskType value without a case here, including values added to the enum later, shows
        /// as "Unknown".
        /// </summary>
        public static string GetTaskTypeDisplayName(DBGlobals.TaskType type)
        {
            switch (type)
            {
                case DBGlobals.TaskType.PIN:
                    return "Pin";
                case DBGlobals.TaskType.UPLOAD:
                    return "Upload";
                case DBGlobals.TaskType.FOLLOW_BOARD:
                    return "Follow Board";
                case DBGlobals.TaskType.UNFOLLOW_BOARD:
                    return "Unfollow Board";
                case DBGlobals.TaskType.FOLLOW_USER:
                    return "Follow User";
                case DBGlobals.TaskType.UNFOLLOW_USER:
                    return "Unfollow User";
                case DBGlobals.TaskType.RE_PIN:
                    return "Re Pin";
                case DBGlobals.TaskType.PIN_AI:
                    return "Pin AI Generated Image";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Silently does nothing for null, empty or non-absolute URLs, or when the platform reports
        /// that no handler can open the URL.
        /// </summary>
        public static async Task OpenLinkInBrowser(string url)
        {

            if (string.IsNullOrEmpty(url))
                return;

            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return;

            if (await Microsoft.Maui.ApplicationModel.Launcher.CanOpenAsync(url))
                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(url);
        }

        /// <summary>
        /// Takes newline-separated proxy lines and picks one non-blank line at random. Each line
        /// has the form host[:port][(user|password)]. For example, "host:8080(user|pw)" yields a
        /// proxy for host on port 8080 with credentials user/pw. When there are no usable lines, it
        /// returns a WebProxy with no address.
        /// </summary>
        public static WebProxy GetProxy(string proxy)
        {
            string[] proxyLines = proxy.Split('\n');
            List<string> proxies = new List<string>();
            foreach (string proxyLine in proxyLines)
            {
                if (!string.IsNullOrWhiteSpace(proxyLine))
                    proxies.Add(proxyLine);
            }

            if (proxies.Count > 0)
            {
                int selectedIndex = new Random().Next(proxies.Count);
                // Trim also strips a trailing "\r", so input with Windows line endings still
                // parses.
                string selectedProxy = proxies[selectedIndex].Trim();

                proxies.RemoveAt(selectedIndex);

                if (!string.IsNullOrEmpty(selectedProxy))
                {
                    string password = "", username = "";

                    // Credentials are parsed only when "(" is present and the line ends with ")".
                    // The text between them is split on "|". The address part is then cut back to
                    // everything before "(".
                    if (selectedProxy.Contains("(") && selectedProxy.EndsWith(")"))
                    {
                        string credentialText = selectedProxy.Substring(selectedProxy.IndexOf("(") + 1);
                        credentialText = credentialText.Substring(0, credentialText.Length - 1);

                        // Needs at least two non-empty "|" parts. "(user)" alone leaves
                        // credentialParts with one entry, and reading index 1 throws.
                        string[] credentialParts = credentialText.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        username = credentialParts[0];
                        password = credentialParts[1];
                        selectedProxy = selectedProxy.Substring(0, selectedProxy.IndexOf("("));
                    }
                    // Split the proxy into parts
                    string[] proxyParts = selectedProxy.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

                    //create proxy

                    WebProxy webProxy = new WebProxy();

                    // With no ":" the whole string goes to the address constructor. Otherwise the
                    // second part must be numeric, because Convert.ToInt32 throws on a port such
                    // as "abc". Parts after the second are ignored.
                    if (proxyParts.Count() == 1)
                    {
                        webProxy = new WebProxy(proxyParts[0]);
                    }
                    else
                    {
                        webProxy = new WebProxy(proxyParts[0], Convert.ToInt32(proxyParts[1]));
                    }

                    if (!string.IsNullOrEmpty(username))
                    {
                        // Set the proxy credentials
                        var credentials = new NetworkCredential(username, password);
                        webProxy.Credentials = credentials;
                    }
                    return webProxy;
                }
            }

            return new WebProxy();
        }


        /// <summary>
        /// Replaces each innermost {a|b|c} group with one option chosen at random. For example, "Hi
        /// {there|friend}" gives "Hi there" or "Hi friend". The pattern excludes braces inside a
        /// group, so one call reduces "{a|{b|c}}" only to "{a|b}" or "{a|c}". An empty "{}" becomes
        /// an empty string.
        /// </summary>
        public static string SpinText(string input)
        {
            return Regex.Replace(input, @"\{([^{}]*)\}", match =>
            {
                string[] options = match.Groups[1].Value.Split('|');
                return options[_random.Next(options.Length)];
            });
        }

        /// <summary>
        /// Matches the extension case-insensitively. Extensions not listed, or no extension at all,
        /// map to the generic binary type.
        /// </summary>
        public static string GetContentType(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower();
            switch (extension)
            {
                case ".png":
                    return "image/png";
                case ".jpg":
                    return "image/jpeg";
                case ".jpeg":
                    return "image/jpeg";
                case ".gif":
                    return "image/gif";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// Returns a whole number of minutes in the range [start, end), with end excluded. For
        /// example, start 30 and end 90 gives totalMinutes 60, randomMinutes 0..59, and a result of
        /// 30..89.
        /// </summary>
        public static int GetRandomTime(int start, int end)
        {
            try
            {


                Random random = new Random();
                TimeSpan startTime = TimeSpan.FromMinutes(start);
                TimeSpan endTime = TimeSpan.FromMinutes(end);

                TimeSpan randomTime = default;

                int totalMinutes = (int)(endTime - startTime).TotalMinutes;
                // When start equals end, Next(0) returns 0, so the result is start. When end is
                // before start, the negative count makes Next throw, and the catch leads to the
                // fixed 70.
                int randomMinutes = random.Next(totalMinutes);

                randomTime = startTime.Add(TimeSpan.FromMinutes(randomMinutes));
                return Convert.ToInt32(randomTime.TotalMinutes);
            }
            catch (Exception)
            {
            }

            return 70;
        }


        /// <summary>
        /// Each read and write goes straight to Preferences under the property's own name. Unset
        /// values come back as an empty string.
        /// </summary>
        public static string UserName
        {
            get
            {
                return Preferences.Get(nameof(UserName), string.Empty);
            }
            set
            {
                Preferences.Set(nameof(UserName), value);
            }
        }

        public static string FormState
        {
            get
            {
                // Returned until a FormState value has been saved.
                return Preferences.Get(nameof(FormState), "0, 0, 1563, 864");
            }
            set
            {
                Preferences.Set(nameof(FormState), value);
            }
        }

        public static string UserEmail
        {
            get
            {
                return Preferences.Get(nameof(UserEmail), string.Empty);
            }
            set
            {
                Preferences.Set(nameof(UserEmail), value);
            }
        }

        public static string GetUserNameFromUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                var parts = uri.AbsolutePath.Trim('/').Split('/');
                if (parts.Length > 0)
                {
                    return parts[0];
                }
            }
            return string.Empty;
        }

        public static string GetPathFromUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return uri.AbsolutePath.Trim('/');
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the URL is acceptable, and otherwise the first failing check's
        /// message. isProfileUrl selects the profile rules (exactly one path segment) or the board
        /// rules (two or more segments, or a boardId query). When existingUrls is given, duplicates
        /// and the maxUrls limit are also checked.
        /// </summary>
        public static string? ValidatePinterestUrl(string url, List<string>? existingUrls = null, int maxUrls = 5, bool isProfileUrl = true)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return "Enter your pinterest.com url.";
            }

            // Trim and remove any extraneous spaces
            url = url.Trim();

            // Special case: the bare URL is rejected (error message depends on context)
            if (url.Equals("https://pinterest.com/", StringComparison.OrdinalIgnoreCase) ||
                url.Equals("https://in.pinterest.com/", StringComparison.OrdinalIgnoreCase))
            {
                return isProfileUrl ? "This url is invalid, please enter profile url." : "This url is invalid, please enter board url.";
            }
            if (!url.Contains("pinterest.com/", StringComparison.OrdinalIgnoreCase))
            {
                return isProfileUrl ? "You have entered an invalid Pinterest Profile URL." : "You have entered an invalid Pinterest Board URL.";
            }

            // Check the URL format
            if (!url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return "The Pinterest URL is invalid. Please enter a valid Pinterest.com URL.";
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult))
            {
                return isProfileUrl ? "You have entered an invalid Pinterest Profile URL." : "You have entered an invalid Pinterest Board URL.";
            }

            // check id for board
            if (isProfileUrl == false && uriResult.Query.Contains("boardId=", StringComparison.OrdinalIgnoreCase))
            {
                // Takes the text after the first "=" in the query. "?boardId=1234567890" gives
                // "1234567890". Any further parameter, as in "?boardId=123&x=1", leaves "123&x" in
                // the id, which fails to parse.
                string id = uriResult.Query.Split('=')[1];
                // The minimum id length comes from ELITE_BOARD_COUNT (10), so only numeric ids of
                // 10 to 20 characters pass.
                if (!long.TryParse(id, out long numericId) || id.Length < Globals.ELITE_BOARD_COUNT || id.Length > 20)
                {
                    return "The Pinterest URL is invalid. Please enter a valid Pinterest.com URL.";
                }
            }
            else
            {
                // Now perform a sanity check of each URL part...
                var segments = uriResult.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                // For a profile URL, we expect exactly 1 segment (the username)
                // and for a board URL, we expect at least 2 segments (username + boardname, and maybe more).
                if (isProfileUrl)
                {
                    if (segments.Length != 1)
                    {
                        return "You have entered an invalid Pinterest Profile URL.";
                    }
                }
                else
                {
                    if (segments.Length < 2)
                    {
                        return "You have entered an invalid Pinterest Board URL.";
                    }
                }

                // Check the first two segments since they represent username and board name.
                var partsToCheck = isProfileUrl ? segments : segments.Take(2);
                // For boards only the first two segments get the character check; segments after
                // them may hold any characters.
                foreach (var part in partsToCheck)
                {
                    if (part.Length == 0)
                    {
                        return "The Pinterest URL is invalid. Please enter a valid Pinterest.com URL.";
                    }
                    // Use a simple pattern: allow letters, digits, underscore, and dash.
                    foreach (char c in part)
                    {
                        // char.IsLetterOrDigit also accepts non-ASCII letters and digits, not just
                        // A–Z and 0–9.
                        if (!char.IsLetterOrDigit(c) && c != '_' && c != '-')
                        {
                            return "The Pinterest URL is invalid. Please enter a valid Pinterest.com URL.";
                        }
                    }
                }
            }


            // At this point the URL meets the general requirements.
            // Normalize it (e.g. remove any trailing slashes)
            string normalizedUrl = url.TrimEnd('/');

            // Check for duplicates if a list is provided
            if (existingUrls != null && existingUrls.Any(existing =>
                    existing.TrimEnd('/').Equals(normalizedUrl, StringComparison.OrdinalIgnoreCase)))
            {
                // The duplicate test ignores trailing slashes and case on both sides. It comes
                // before the limit test, so a duplicate in a full list gets the duplicate message.
                return isProfileUrl ? "This profile url has already been added." : "This board url has already been added.";
            }

            // Check if the maximum number of URLs is already reached
            if (existingUrls != null && existingUrls.Count >= maxUrls)
            {
                // Count is compared before the new URL is added. With maxUrls 5 and five URLs
                // already present, the sixth is refused.
                return $"You can add up to {maxUrls} {(isProfileUrl ? "profile" : "board")} URLs.";
            }

            return null;
        }


        /// <summary>
        /// Paid levels always pass. For the free level, useCount is the daily limit per feature,
        /// and 0 always refuses. Each allowed call records one use in FreeUseMgr.
        /// </summary>
        public static async Task<bool> IsFeatureAllowed(string feature, int useCount, AppState appState, DBManager db)
        {
            if (appState.UserLevel != AppState.MembershipLevel.FREE) return true;
            if (useCount == 0) return false;


            bool featureAvailable = false;

            // Reuses the cached time while its date equals today's local date. Otherwise it
            // fetches the time again and stores it in lastExecutionTime. Within one day, every
            // call therefore sees the first fetched time.
            DateTime currentDate = lastExecutionTime?.Date == DateTime.Now.Date ? lastExecutionTime.Value : (lastExecutionTime = await GetCurrentTimeAsync()).Value;

            var record = db.FreeUseMgr.GetFreeUse(feature);
            if (record == null)
            {
                record = new FreeUseManager.FreeUse
                {
                    DateUsed = currentDate,
                    Feature = feature,
                    UseCount = 1
                };
                db.FreeUseMgr.Add(record);
                featureAvailable = true;
            }
            else
            {
                // With useCount 3, the first three calls on one day are allowed (counts 1, 2, 3)
                // and the fourth is refused. A later date resets the count to 1. A record dated
                // after currentDate matches neither branch and is refused.
                if (record.DateUsed.Date == currentDate.Date && record.UseCount < useCount)
                {

                    record.UseCount++;
                    record.DateUsed = currentDate;
                    db.FreeUseMgr.Update(record);
                    featureAvailable = true;
                }
                else if (record.DateUsed.Date < currentDate.Date)
                {

                    record.UseCount = 1;
                    record.DateUsed = currentDate;
                    db.FreeUseMgr.Update(record);
                    featureAvailable = true;
                }
            }

            return featureAvailable;
        }

        /// <summary>
        /// Reads the "dateTime" string from the JSON object returned by TIME_API_URL. A failed
        /// request, a non-success status, a missing key or any exception falls back to the local
        /// clock.
        /// </summary>
        private static async Task<DateTime> GetCurrentTimeAsync()
        {
            try
            {
                using var client = new HttpClient();
                var response = await client.GetAsync(TIME_API_URL);

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    if (data != null && data.TryGetValue("dateTime", out var dateTimeString))
                    {
                        // DateTime.Parse uses the current culture and throws on unparseable text.
                        // That exception is caught below, so the local time is returned instead.
                        return DateTime.Parse(dateTimeString);
                    }
                }
            }
            catch { }

            return DateTime.Now;
        }

    }
}
