/*
 * Fetches the signed-in account's profile settings by sending a GET request that carries the
 * account's session cookies, then maps the selected fields of the JSON reply onto a single User.
 * The result is a list that holds that one user on success, or stays empty when the status is not
 * successful or the request throws HttpRequestException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvotiaModels;
using static VelvotiaModels.AccountManager;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;

namespace TorsaVel.Api
{
    public partial class Pinterest
    {
        public async Task<List<User>> GetUserInfoAsync(Account account, string proxy = "")
        {
            List<User> users = new List<User>();
            var request = new HttpRequestMessage(HttpMethod.Get, "resource/UserSettingsResource/get/");
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/javascript"));
            // The low quality of 0.01 makes the wildcard a last resort, so JSON or JavaScript
            // replies are preferred.
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*", 0.01));
            request.Headers.Add("accept-language", "en-US,en;q=0.9,hi;q=0.8");
            request.Headers.Add("x-pinterest-appstate", "active");
            request.Headers.Add("x-pinterest-pws-handler", "www/settings.js");
            request.Headers.Add("x-pinterest-source-url", "/settings/");
            request.Headers.Add("x-requested-with", "XMLHttpRequest");
            // Authenticates as the given account by building the cookie header from its stored
            // values, with the _b value wrapped in single quotes.
            request.Headers.Add("Cookie", $@"_auth=1; _b='{account.Bparam}'; csrftoken={account.CsrfToken}; _pinterest_sess={account.Session}");

            try
            {
                var response = await _httpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // Nested objects come back as Json.NET tokens, so the dynamic access to
                    // resource_response and its data relies on those token types. Only
                    // HttpRequestException is caught, so a missing key or malformed JSON
                    // propagates to the caller.
                    dynamic responseObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                    User user = new User();
                    // Each entry is a name/value pair. Names that are not matched are skipped, and
                    // fields that are absent keep the User's defaults.
                    foreach (var data in responseObject["resource_response"].data)
                    {
                        if (data.Name == "first_name")
                        {
                            user.FirstName = data.Value;
                        }
                        else if (data.Name == "last_name")
                        {
                            user.LastName = data.Value;
                        }
                        else if (data.Name == "id")
                        {
                            user.ID = data.Value;
                        }
                        else if (data.Name == "username")
                        {
                            user.Url = @"https://www.pinterest.com/" + data.Value + "/";
                            user.UName = data.Value;
                        }
                        else if (data.Name == "profile_image_url")
                        {
                            user.ProfileImage = data.Value;
                        }
                        else if (data.Name == "email")
                        {
                            user.Email = data.Value;
                        }
                    }
                    users.Add(user);
                }
            }
            catch (HttpRequestException)
            {
            }
            return users;
        }
    }
}
