// Stand-in for the business data server: it serves the calls of src/Client/ERPIORESTClient.cs:
// sign-in and sign-up, workspaces and logos, dashboards and tile data, data set actions, fields and rows,
// saving and action runs, RSS feeds. Its data comes from seed.json beside it and is kept in memory while it
// runs; every answer is computed from the seed and what was saved since.
// Start: dotnet run --project stubs/DataServer -- --urls http://127.0.0.1:5080
using System.Text;
using System.Xml.Linq;
using DataServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBRIRIO.WEB.Shared.Models;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var store = DataStore.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

// Every handler runs under the store's lock; a refused request becomes {"Message": reason}.
app.Use(async (ctx, next) =>
{
    try { await next(ctx); }
    catch (ProblemException e) { await WriteJson(ctx.Response, new { e.Message }, e.Status); }
    catch (JsonException e) { await WriteJson(ctx.Response, new { Message = "Bad request: " + e.Message }, 400); }
});

// ---------------- sign-in, sign-up ----------------

app.MapPost("/api/login", async (HttpContext ctx) =>
{
    var body = await Body<JObject>(ctx) ?? [];
    var token = store.Locked(() => store.Login((string)body["Username"], (string)body["Password"]));
    var user = store.Locked(() => store.UserOf(token));
    return Json(new { Token = token, UserName = user.UserName });
});

app.MapPost("/api/logout", (HttpContext ctx) =>
{
    store.Locked(() => { store.Logout(ctx.Request.Headers["X-Token"]); return 0; });
    return Results.Ok();
});

app.MapGet("/api/countries", () => Json(store.Locked(() => store.Seed.Countries.OrderBy(c => c.Name).ToList())));

app.MapPost("/api/signup", async (HttpContext ctx) =>
{
    var b = await Body<JObject>(ctx) ?? [];
    var message = store.Locked(() => store.SignUp((string)b["Email"], (string)b["Password"], (string)b["ConfirmPassword"],
                                                  (string)b["Organization"], (string)b["CountryCode"]));
    return Json(new { Message = message });
});

// ---------------- workspaces, dashboards ----------------

app.MapGet("/api/workspaces", (HttpContext ctx) => store.Locked(() =>
{
    var u = User(ctx);
    return Json(store.Seed.Workspaces.Where(w => u.Workspaces.Contains(w.ID))
        .Select(w => new { w.ID, w.Name, w.GIDImage, w.DatCreated }).ToList());
}));

app.MapGet("/api/workspaces/{wid:int}/images/{gid:guid}", (HttpContext ctx, int wid, Guid gid) => store.Locked(() =>
{
    store.Workspace(User(ctx), wid);
    return Results.Bytes(store.Png(gid), "image/png");
}));

app.MapGet("/api/workspaces/{wid:int}/dashboards", (HttpContext ctx, int wid, int? depth) => store.Locked(() =>
{
    store.Workspace(User(ctx), wid);
    var baseUrl = BaseUrl(ctx);
    return Json(store.Seed.Dashboards.Where(d => d.Workspace == wid && (depth is null or <= 0 || d.NavLevel <= depth))
        .Select(d => new sDash
        {
            ID = d.ID, Name = d.Name, NavLevel = d.NavLevel,
            DashItems = [.. d.Items.Select(i => store.ItemDto(i, wid, baseUrl, false, null))]
        }).ToList());
}));

app.MapPost("/api/workspaces/{wid:int}/dashboards/{did:int}/items", async (HttpContext ctx, int wid, int did, bool? withData) =>
{
    var pars = await Body<List<EParams>>(ctx);
    return store.Locked(() =>
    {
        store.Workspace(User(ctx), wid);
        var dash = store.Seed.Dashboards.FirstOrDefault(d => d.ID == did && d.Workspace == wid)
                   ?? throw new ProblemException($"No dashboard {did} in workspace {wid}.", 404);
        return Json(dash.Items.Select(i => store.ItemDto(i, wid, BaseUrl(ctx), withData == true, pars)).ToList());
    });
});

app.MapPost("/api/workspaces/{wid:int}/items/data", async (HttpContext ctx, int wid) =>
{
    var ids = await Body<List<int>>(ctx) ?? [];
    return store.Locked(() =>
    {
        store.Workspace(User(ctx), wid);
        var items = store.Seed.Dashboards.Where(d => d.Workspace == wid).SelectMany(d => d.Items).Where(i => ids.Contains(i.ID));
        return Json(items.Select(i => store.ItemDto(i, wid, BaseUrl(ctx), true, null)).ToList());
    });
});

// ---------------- data sets ----------------

app.MapGet("/api/workspaces/{wid:int}/datasets/{sid:int}/actions", (HttpContext ctx, int wid, int sid) => store.Locked(() =>
{
    store.Workspace(User(ctx), wid);
    var set = store.DataSet(wid, sid);
    return Json(store.Seed.Actions.Where(a => a.Set == set.ID).Select(a => a.ToDto()).ToList());
}));

app.MapGet("/api/workspaces/{wid:int}/datasets/{sid:int}/model", (HttpContext ctx, int wid, int sid) => store.Locked(() =>
{
    store.Workspace(User(ctx), wid);
    return Json(store.DataSet(wid, sid).Fields);
}));

app.MapPost("/api/workspaces/{wid:int}/datasets/{sid:int}/data", async (HttpContext ctx, int wid, int sid) =>
{
    var q = await Body<DataQuery>(ctx) ?? new DataQuery();
    return store.Locked(() =>
    {
        store.Workspace(User(ctx), wid);
        var set = store.DataSet(wid, sid);
        var (rows, count) = store.Query(set, q);
        return Json(new { Rows = rows.Select(r => store.RecordDto(set, r, BaseUrl(ctx))).ToList(), Count = count });
    });
});

app.MapPost("/api/workspaces/{wid:int}/save", async (HttpContext ctx, int wid) =>
{
    var p = await Body<aPars>(ctx) ?? throw new ProblemException("Nothing to save.");
    return store.Locked(() =>
    {
        var u = User(ctx);
        store.Workspace(u, wid);
        return Json(new { Result = store.Save(u, wid, p).ToString() });
    });
});

app.MapGet("/api/results/{id:guid}", (HttpContext ctx, Guid id) => store.Locked(() =>
{
    User(ctx);
    return Json(store.Run(id));
}));

// ---------------- RSS and public images ----------------

app.MapGet("/api/rss", (HttpContext ctx) => store.Locked(() =>
{
    User(ctx);
    return Json(new JSONObririoRssItems
    {
        Result = [.. store.Seed.Feeds.Select(f => new TWRss { Name = f.Name, rssurl = $"{BaseUrl(ctx)}/rss/{f.ID}" })]
    });
}));

app.MapGet("/rss/{id:int}", (HttpContext ctx, int id) => store.Locked(() =>
{
    var feed = store.Seed.Feeds.FirstOrDefault(f => f.ID == id) ?? throw new ProblemException("No such feed.", 404);
    if (feed.Error != null)
        return Results.Text(feed.Error, "text/plain", Encoding.UTF8, 503);
    var baseUrl = BaseUrl(ctx);
    var rss = new XElement("rss", new XAttribute("version", "2.0"),
        new XElement("channel",
            new XElement("title", feed.Name),
            new XElement("link", $"{baseUrl}/rss/{feed.ID}"),
            new XElement("description", $"{feed.Name} ({feed.Items.Count} items)"),
            feed.Items.OrderByDescending(i => i.PubDate).Select(i => new XElement("item",
                new XElement("title", i.Title),
                new XElement("link", i.Link),
                new XElement("description", i.Description),
                new XElement("pubDate", i.PubDate.ToUniversalTime().ToString("r")),
                new XElement("guid", i.Link),
                i.Image == null ? null : new XElement("enclosure",
                    new XAttribute("url", DataStore.ImageUrl(baseUrl, i.Image.Value)),
                    new XAttribute("type", "image/png"),
                    new XAttribute("length", store.Png(i.Image.Value).Length))))));
    return Results.Text(new XDocument(new XDeclaration("1.0", "utf-8", null), rss).Declaration + "\n" + rss, "application/rss+xml", Encoding.UTF8);
}));

// Pictures that image fields and feed items point at (an image control or feed reader sends no token).
app.MapGet("/img/{gid:guid}.png", (Guid gid) => store.Locked(() => Results.Bytes(store.Png(gid), "image/png")));

app.Run();

// ---------------- helpers ----------------

SeedUser User(HttpContext ctx) => store.UserOf(ctx.Request.Headers["X-Token"]) ?? throw new ProblemException("Not signed in.", 401);

static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

static async Task<T> Body<T>(HttpContext ctx)
{
    using var reader = new StreamReader(ctx.Request.Body);
    var text = await reader.ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text);
}

static IResult Json(object o) => Results.Content(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8);

static Task WriteJson(HttpResponse r, object o, int status)
{
    r.StatusCode = status;
    r.ContentType = "application/json; charset=utf-8";
    return r.WriteAsync(JsonConvert.SerializeObject(o));
}

public partial class Program { }
