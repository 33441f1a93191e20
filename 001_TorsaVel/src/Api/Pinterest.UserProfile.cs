/*
 * Fetches a Pinterest user's public profile on behalf of a stored account and maps the JSON reply
 * onto a FollowUser. The account's session and CSRF token go in as cookies, and the account's
 * proxy is applied when one is enabled. One GET is sent to the UserResource endpoint. The tuple's
 * flag is true only on a success status; a 401 marks the account unauthorized and saves it, while
 * other failures set the shared Globals error fields.
 */
using Newtonsoft.Json;
using TorsaVel.Classes;
using VelvotiaModels;
using static VelvotiaModels.ProxyManager;
using System.Net;

namespace TorsaVel.Api
{
    public partial class Pinterest
    {
        /// <summary>
        /// Returns the populated profile with true, or an empty FollowUser with false when the
        /// request does not succeed.
        /// </summary>
        public async Task<(bool, FollowUserManager.FollowUser)> GetUserProfile(AccountManager.Account account, string userName)
        {
            var cookieContainer = new CookieContainer();
            var baseAddress = new Uri(Globals.PINTEREST_URL);
            // The container scopes these cookies to the base address, so they go out only with
            // requests to that host.
            cookieContainer.Add(baseAddress, new Cookie("_auth", "0"));
            cookieContainer.Add(baseAddress, new Cookie("_pinterest_sess", account.Session));
            cookieContainer.Add(baseAddress, new Cookie("csrftoken", account.CsrfToken));

            var httpClientHandler = new HttpClientHandler()
            {
                CookieContainer = cookieContainer
            };
            // A proxy is used only when the account has a proxy record and that record's UseProxy
            // flag is set.
            var proxy = _db.ProxyMgr.GetProxy(account.Id);
            if (proxy is not null && proxy.UseProxy)
            {
                httpClientHandler.Proxy = Globals.GetProxy(proxy.IP);
                httpClientHandler.UseProxy = true;
            }

            using var client = new HttpClient(httpClientHandler);
            // The payload is built as raw JSON text around userName, then URL-encoded whole so it
            // can travel as the single data query parameter.
            var serializedData = WebUtility.UrlEncode("{\"options\":{\"username\":\"" + userName + "\",\"field_set_key\":\"profile\"},\"context\":{}}");
            var relativeUrl = "/resource/UserResource/get/?data=" + serializedData;

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(baseAddress, relativeUrl));
            request.Headers.Add("X-Pinterest-AppState", "active");
            request.Headers.Add("x-pinterest-pws-handler", "www/[username].js");
            request.Headers.Add("x-pinterest-source-url", $"/{userName}/");
            request.Headers.Add("X-Requested-With", "XMLHttpRequest");

            // This is created before the try block so every failure path still returns a non-null,
            // unpopulated profile.
            var userProfile = new FollowUserManager.FollowUser();

            try
            {
                var response = await client.SendAsync(request);
                var responseBody = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // Nested values come back as Json.NET tokens, so dynamic indexing of a missing
                    // key yields null and that field is skipped.
                    dynamic obj = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseBody);
                    var data = obj["resource_response"]["data"];
                    if (data["id"] != null)
                        userProfile.UserId = data["id"];
                    if (data["username"] != null)
                        userProfile.UserName = data["username"];
                    if (data["first_name"] != null)
                        userProfile.FirstName = data["first_name"];
                    if (data["last_name"] != null)
                        userProfile.LastName = data["last_name"];
                    if (data["full_name"] != null)
                        userProfile.FullName = data["full_name"];
                    if (data["image_small_url"] != null)
                        userProfile.ImageSmallUrl = data["image_small_url"];
                    if (data["image_medium_url"] != null)
                        userProfile.ImageMediumUrl = data["image_medium_url"];
                    if (data["image_large_url"] != null)
                        userProfile.ImageLargeUrl = data["image_large_url"];
                    if (data["image_xlarge_url"] != null)
                        userProfile.ImageXLargeUrl = data["image_xlarge_url"];
                    if (data["follower_count"] != null)
                        userProfile.FollowersCount = data["follower_count"];
                    if (data["pin_count"] != null)
                        userProfile.PinsCount = data["pin_count"];
                    if (data["board_count"] != null)
                        userProfile.BoardCount = data["board_count"];

                    return (true, userProfile);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Flagging the account and persisting it lets other code see that the session
                    // is no longer valid; the method still returns false.
                    account.IsAuthorized = false;
                    _db.AccountMgr.UpdateAccount(account);
                }
                else
                {
                    // The raw response body is kept as the error text.
                    Globals.IsError = true;
                    Globals.ErrorMessage = responseBody;
                }
            }
            catch (HttpRequestException ex)
            {
                Globals.IsError = true;
                Globals.ErrorMessage = ex.Message;
            }

            return (false, userProfile);
        }
    }
}
