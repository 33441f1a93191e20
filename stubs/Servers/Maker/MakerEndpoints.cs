// Stand-in for the maker's account service: app-api.example/app/ (Globals.API_URL, setting
// VELVOTIA_API_URL: validateLogin and getuserinfo, called by LoginMgr) and service.example/app/
// (setting VELVOTIA_SERVICE_URL: getuserinfo from Header.UpdateCredits, gettransactions from the
// Transactions page). Both hosts use the same /app/ paths, so one mapping serves both. Written from
// what those callers send and read. MapMaker also maps the AI service (AiEndpoints.cs), the update
// feed and the time API (UpdateEndpoints.cs).
using Microsoft.AspNetCore.Http.Features;
using Servers.Maker;

namespace Servers;

public static class MakerEndpoints
{
    public static void MapMaker(this WebApplication app)
    {
        // LoginMgr.ValidateLoginAsync posts JSON {email, password (SHA-256 hex)} and reads "success" and "message".
        app.MapPost("/app/validateLogin", async (HttpRequest req) =>
        {
            var body = await req.ReadFromJsonAsync<Dictionary<string, string>>();
            body.TryGetValue("email", out var email);
            body.TryGetValue("password", out var password);
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
            {
                return Results.Json(new { success = false, message = "Email and password are required." });
            }
            return MakerStore.Find(email, password) == null
                ? Results.Json(new { success = false, message = "Invalid email or password." })
                : Results.Json(new { success = true, message = "Login successful." });
        });

        // LoginMgr.GetUserInfoAsync and Header.UpdateCredits post the form email, pass and read
        // success, userInfo.name, userInfo.credits and userInfo.level.
        app.MapPost("/app/getuserinfo", async (HttpRequest req) =>
        {
            var account = SignedIn(await ReadForm(req));
            if (account == null)
            {
                return Refused();
            }
            lock (MakerStore.Lock)
            {
                return Results.Json(new
                {
                    success = true,
                    userInfo = new { name = account.Name, email = account.Email, credits = account.Credits, level = account.Level }
                });
            }
        });

        // Transactions.LoadTransactions posts page, pageSize, search, sortBy (DateTransacted, Impact,
        // Reason, Qty or empty), sortDir (asc/desc), email, pass and reads Items[] and Total.
        app.MapPost("/app/gettransactions", async (HttpRequest req) =>
        {
            var form = await ReadForm(req);
            var account = SignedIn(form);
            if (account == null)
            {
                return Refused();
            }
            var page = Math.Max(1, int.TryParse(form["page"], out var p) ? p : 1);
            var pageSize = Math.Clamp(int.TryParse(form["pageSize"], out var s) ? s : 10, 1, 100);
            string search = form["search"];
            Func<MakerTransaction, object> key = (string)form["sortBy"] switch
            {
                "Impact" or "CreditType" => t => t.CreditType,
                "Reason" => t => t.Reason,
                "Qty" or "CreditQty" => t => t.CreditQty,
                _ => t => t.DateTransacted
            };
            lock (MakerStore.Lock)
            {
                var found = account.Transactions.Where(t => string.IsNullOrWhiteSpace(search)
                    || t.Reason.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)
                    || (t.CreditType == 1 ? "Add" : "Subtract").Contains(search.Trim(), StringComparison.OrdinalIgnoreCase));
                var sorted = form["sortDir"] == "asc" ? found.OrderBy(key).ThenBy(t => t.Id) : found.OrderByDescending(key).ThenByDescending(t => t.Id);
                var list = sorted.ToList();
                return Results.Json(new { success = true, items = list.Skip((page - 1) * pageSize).Take(pageSize).ToList(), total = list.Count });
            }
        });

        app.MapMakerAi();
        app.MapUpdateFeed();
    }

    /// <summary>The posted form; the AI calls carry a whole image as base64, so no value length limit.</summary>
    internal static async Task<IFormCollection> ReadForm(HttpRequest req)
    {
        req.HttpContext.Features.Set<IFormFeature>(new FormFeature(req, new FormOptions { ValueLengthLimit = int.MaxValue }));
        return await req.ReadFormAsync();
    }

    /// <summary>The account named by the form's email and pass (SHA-256 hex), or null.</summary>
    internal static MakerAccount SignedIn(IFormCollection form) => MakerStore.Find(form["email"], form["pass"]);

    internal static IResult Refused() =>
        Results.Json(new { success = false, message = "Unknown email or password. Please sign in again." }, statusCode: 401);
}
