using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using TorsaVel.Services;
using static VelvotiaModels.FollowUserManager;

namespace TorsaVel.Api
{
    public partial class Pinterest
    {
        /// <summary>
        /// This method builds its own handler instead of using AccountHandler, because it needs
        /// extra cookies and decompression. Every failure returns a null cursor, which ends the
        /// caller's paging.
        /// </summary>
        private async Task<UserPageResult> GetUsersPageAsync(VelvotiaModels.AccountManager.Account account, string keyword, string cursor, CancellationToken token)
        {
            List<FollowUser> users = new List<FollowUser>();

            var cookies = new CookieContainer();
            var uri = new Uri(TorsaVel.Classes.Globals.PINTEREST_URL);
            cookies.Add(uri, new System.Net.Cookie("csrftoken", account.CsrfToken));
            cookies.Add(uri, new System.Net.Cookie("g_state", "{\"i_l\":0}"));
            cookies.Add(uri, new System.Net.Cookie("_b", account.Bparam));
            cookies.Add(uri, new System.Net.Cookie("sessionFunnelEventLogged", "1"));
            cookies.Add(uri, new System.Net.Cookie("_auth", "1"));
            cookies.Add(uri, new System.Net.Cookie("_pinterest_sess", account.Session));

            var handler = new HttpClientHandler()
            {
                CookieContainer = cookies,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };

            // Same proxy rule as AccountHandler: no row, or UseProxy off, sends the request
            // directly.
            var proxy = _db.ProxyMgr.GetProxy(account.Id);
            if (proxy is not null && proxy.UseProxy)
            {
                handler.Proxy = TorsaVel.Classes.Globals.GetProxy(proxy.IP);
                handler.UseProxy = true;
            }

            using var client = new HttpClient(handler)
            {
                BaseAddress = uri
            };

            // The leading "/" resolves against the host root, so any path in PINTEREST_URL is
            // dropped.
            var request = new HttpRequestMessage(HttpMethod.Post, "/_/graphql/");
            request.Headers.TryAddWithoutValidation("authority", "in.pinterest.com");
            request.Headers.TryAddWithoutValidation("accept", "application/json");
            request.Headers.TryAddWithoutValidation("accept-language", "en,hi;q=0.9,en-US;q=0.8");
            request.Headers.TryAddWithoutValidation("origin", TorsaVel.Classes.Globals.PINTEREST_URL.TrimEnd('/'));
            request.Headers.Referrer = uri;
            request.Headers.TryAddWithoutValidation("sec-ch-ua", "\"Not_A Brand\";v=\"8\", \"Chromium\";v=\"120\", \"Google Chrome\";v=\"120\"");
            request.Headers.TryAddWithoutValidation("sec-ch-ua-full-version-list", "\"Not_A Brand\";v=\"8.0.0.0\", \"Chromium\";v=\"120.0.6099.111\", \"Google Chrome\";v=\"120.0.6099.111\"");
            request.Headers.TryAddWithoutValidation("sec-ch-ua-mobile", "?1");
            request.Headers.TryAddWithoutValidation("sec-ch-ua-model", "\"Nexus 5\"");
            request.Headers.TryAddWithoutValidation("sec-ch-ua-platform", "\"Android\"");
            request.Headers.TryAddWithoutValidation("sec-ch-ua-platform-version", "\"6.0\"");
            request.Headers.TryAddWithoutValidation("sec-fetch-dest", "empty");
            request.Headers.TryAddWithoutValidation("sec-fetch-mode", "cors");
            request.Headers.TryAddWithoutValidation("sec-fetch-site", "same-origin");
            request.Headers.TryAddWithoutValidation("x-csrftoken", account.CsrfToken);
            request.Headers.TryAddWithoutValidation("x-pinterest-appstate", "active");

            // The query name must match the body built below: the first page sends the search
            // form, later pages the pagination form with a cursor.
            if (string.IsNullOrEmpty(cursor))
            {
                request.Headers.TryAddWithoutValidation("x-pinterest-graphql-name", "UserSearchQuery");
            }
            else
            {
                request.Headers.TryAddWithoutValidation("x-pinterest-graphql-name", "UserSearchPaginationQuery");
            }

            request.Headers.TryAddWithoutValidation("x-pinterest-pws-handler", "www/search/[scope].js");

            // The keyword goes into this header without escaping.
            var sourceUrl = "/search/users/?q=" + keyword;
            request.Headers.TryAddWithoutValidation("x-pinterest-source-url", sourceUrl);
            request.Headers.TryAddWithoutValidation("x-requested-with", "XMLHttpRequest");

            string reqBody;
            if (string.IsNullOrEmpty(cursor))
            {
                // The keyword and cursor are placed into the JSON as they are, so neither may
                // contain a quote or a backslash.
                reqBody = "{\"queryHash\":\"1cc9222ce647650f53827dd64e4e3950bee91c3f03c2414b26408dc4e04053c1\",\"variables\":{\"query\":\"" + keyword + "\",\"debD\":null,\"rs\":null}}";
            }
            else
            {
                // Later pages ask for 100 users. The first page leaves the size to the server.
                reqBody = "{\"queryHash\":\"1cc9222ce647650f53827dd64e4e3950bee91c3f03c2414b26408dc4e04053c1\",\"variables\":{\"count\":100,\"cursor\":\"" + cursor + "\",\"debD\":null,\"query\":\"" + keyword + "\",\"rs\":null}}";
            }

            request.Content = new StringContent(reqBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                var responseMessage = await client.SendAsync(request, token);
                if (!responseMessage.IsSuccessStatusCode)
                {
                    if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        account.IsAuthorized = false;
                        _db.AccountMgr.UpdateAccount(account);
                    }

                    // Any error status ends paging with no users. A 401 also marks the account, as
                    // in SendResourceAsync.
                    return new UserPageResult() { Users = users, NextCursor = null };
                }

                var responseString = await responseMessage.Content.ReadAsStringAsync();
                dynamic jsonResponse = JsonConvert.DeserializeObject(responseString);
                // An answer without this path throws a binder exception out of the method, because
                // only HttpRequestException is caught below.
                foreach (var edge in jsonResponse.data.v3SearchUsersWithStoriesQuery.data.connection.edges)
                {
                    dynamic user = edge.node;
                    // Create FollowUser object and add to list
                    FollowUser followUser = new FollowUser()
                    {
                        FullName = user.fullName,
                        UserName = user.username,
                        UserId = user.entityId,
                        FollowersCount = user.followerCount
                    };

                    // All three sizes take the medium URL. Without it, they stay null.
                    if (user.imageMediumUrl != null)
                    {
                        followUser.ImageSmallUrl = user.imageMediumUrl;
                        followUser.ImageMediumUrl = user.imageMediumUrl;
                        followUser.ImageLargeUrl = user.imageMediumUrl;
                    }

                    users.Add(followUser);
                }

                // Extract endCursor from pageInfo
                var pageInfo = jsonResponse.data.v3SearchUsersWithStoriesQuery.data.connection.pageInfo;
                // A missing pageInfo or endCursor is read as the last page.
                string nextCursor = pageInfo != null && pageInfo.endCursor != null ? pageInfo.endCursor.ToString() : null;

                return new UserPageResult { Users = users, NextCursor = nextCursor };
            }
            catch (HttpRequestException ex)
            {
                // Handle exceptions
                Console.WriteLine("Error: " + ex.Message);
                return new UserPageResult { Users = users, NextCursor = null }; // Return null cursor in case of error
            }
        }
    }
}
