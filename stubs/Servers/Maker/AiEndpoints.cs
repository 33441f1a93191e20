// Stand-in for the maker's AI service, aiservice.example/app/ (setting VELVOTIA_AI_URL, called by
// Api/VelvotiaAIApi.cs). Every call posts a form with email and pass (SHA-256 hex); the answers carry
// the fields VelvotiaAIApi reads: writeTitle -> title, cost; writeDescription -> description, cost;
// genImageWithTitleDesc -> title, description, image, cost; genUniqueImage -> image, cost. "image" is
// base64 for the GPT_Image_1 model and otherwise a URL that this stand-in serves. Text is made from
// the input and images are drawn by Png.cs. Each call takes its cost from the account's credits and
// records a transaction; an unknown account is refused with 401 and too few credits with 402, each
// with a message in the body (VelvotiaAIApi shows a non-2xx body as the error text).
using System.Collections.Concurrent;
using System.Globalization;
using Servers.Maker;

namespace Servers;

public static class AiEndpoints
{
    private static readonly ConcurrentDictionary<string, byte[]> Images = new();

    public static void MapMakerAi(this WebApplication app)
    {
        app.MapPost("/app/writeTitle", async (HttpRequest req) =>
        {
            var form = await MakerEndpoints.ReadForm(req);
            string title = form["title"];
            return Answer(form, string.IsNullOrWhiteSpace(title) ? "A title is required." : null,
                TextCost(form["textAIModel"]), "AI: rewrite title",
                () => new { title = $"{TitleCase(title)}: Fresh Ideas to Try Today" });
        });

        app.MapPost("/app/writeDescription", async (HttpRequest req) =>
        {
            var form = await MakerEndpoints.ReadForm(req);
            string description = form["description"];
            return Answer(form, string.IsNullOrWhiteSpace(description) ? "A description is required." : null,
                2 * TextCost(form["textAIModel"]), "AI: rewrite description",
                () => new { description = $"{char.ToUpper(description.Trim()[0])}{description.Trim()[1..].TrimEnd('.')}. Save this pin for later and find more ideas like it." });
        });

        app.MapPost("/app/genImageWithTitleDesc", async (HttpRequest req) =>
        {
            var form = await MakerEndpoints.ReadForm(req);
            string prompt = form["prompt"], style = form["imageStyle"], ratio = form["imageRatio"], model = form["imageAIModel"];
            return Answer(form, string.IsNullOrWhiteSpace(prompt) ? "A prompt is required." : null,
                ImageCost(model) + 3 * TextCost(form["textAIModel"]), $"AI: image with title and description ({model})",
                () => new
                {
                    title = $"{TitleCase(prompt)}: {TitleCase(style)} Inspiration".Replace(":  ", ": "),
                    description = $"A {style} picture of {prompt.Trim()}, made for a {ratio} pin. Save it for later and find more ideas like it.",
                    image = Image(req, model, prompt + style + ratio + Guid.NewGuid(), ratio)
                });
        });

        app.MapPost("/app/genUniqueImage", async (HttpRequest req) =>
        {
            var form = await MakerEndpoints.ReadForm(req);
            string source = form["base64Image"], ratio = form["imageRatio"], model = form["imageAIModel"];
            var valid = !string.IsNullOrEmpty(source) && Convert.TryFromBase64String(source, new byte[source.Length], out _);
            return Answer(form, valid ? null : "base64Image must hold the source image as base64.",
                ImageCost(model), $"AI: unique image ({model})",
                () => new { image = Image(req, model, source + form["imageStyle"] + ratio + Guid.NewGuid(), ratio) });
        });

        app.MapGet("/ai/images/{name}.png", (string name) =>
            Images.TryGetValue(name, out var png) ? Results.File(png, "image/png") : Results.NotFound());
    }

    /// <summary>Signs the form's account in, checks the input, takes the cost and answers the made fields plus cost.</summary>
    private static IResult Answer(IFormCollection form, string inputError, int cost, string reason, Func<object> make)
    {
        var account = MakerEndpoints.SignedIn(form);
        if (account == null)
        {
            return Results.Text("Unknown email or password. Please sign in again.", statusCode: 401);
        }
        if (inputError != null)
        {
            return Results.Text(inputError, statusCode: 400);
        }
        if (!MakerStore.Spend(account, cost, reason))
        {
            return Results.Text($"Not enough credits: this needs {cost} credits and you have {account.Credits}. Please buy more credits.", statusCode: 402);
        }
        var answer = System.Text.Json.JsonSerializer.SerializeToNode(make()).AsObject();
        answer["cost"] = cost;
        return Results.Json(answer);
    }

    private static int TextCost(string model) => model == "gpt-4o" ? 10 : 5;

    private static int ImageCost(string model) => model switch
    {
        "GPT_Image_1" => 120,
        "IdeogramV2a" => 80,
        _ => 40
    };

    /// <summary>The drawn PNG: base64 for GPT_Image_1, otherwise a URL on this stand-in.</summary>
    private static string Image(HttpRequest req, string model, string seed, string ratio)
    {
        var (width, height) = Png.Size(ratio);
        var png = Png.Draw(seed, width, height);
        if (model == "GPT_Image_1")
        {
            return Convert.ToBase64String(png);
        }
        var name = Guid.NewGuid().ToString("N");
        Images[name] = png;
        return $"{req.Scheme}://{req.Host}/ai/images/{name}.png";
    }

    private static string TitleCase(string text) =>
        CultureInfo.InvariantCulture.TextInfo.ToTitleCase((text ?? "").Trim().ToLowerInvariant());
}
