/*
 * Keeps an injected HTTP client, pointed at the Pinterest URL, and a database manager, plus public
 * last-added-bookmark and search-count fields.
 */
using VelvotiaModels;
using System;
using System.Net.Http;

namespace TorsaVel.Api
{
    public partial class Pinterest
    {
        private readonly HttpClient _httpClient;
        private readonly DBManager _db;
        public string LastAddedBookmark = string.Empty;
        public int SearchCount = 1;

        public Pinterest(HttpClient httpClient, DBManager db)
        {
            _httpClient = httpClient;
            // This changes the caller's client, so its relative request URIs resolve against this
            // URL. HttpClient throws if BaseAddress is set after it has sent a request.
            _httpClient.BaseAddress = new Uri(Classes.Globals.PINTEREST_URL);
            _db = db;
        }
    }
}
