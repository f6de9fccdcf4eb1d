// Stand-in for the remote Biometric REST server, which cannot be had here. It stores what is posted
// (in memory, and in the data file when one is given) and serves it back; its licence routes always refuse.
// Start: dotnet run --project stubs/BiometricServer -- <port> [data-file] [--user name:password]
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Biometric.Stubs;

public static class BiometricServer
{
    /// <summary>The stored resources, one a line: the path and whether its list is paged
    /// (<c>{count,next,previous,results}</c>) or a bare array.</summary>
    private static readonly (string Path, bool Paged)[] Resources =
    [
        ("personalshift", true),
        ("employee", true),
        ("face", true),
        ("finger", true),
        ("unconfirmed_face", true),
        ("role", true),
        ("access_rights", false),
        ("controller", true),
        ("controller_group", true),
        ("organization", true),
        ("organization_settings", true),
        ("terminal_group/group", true),
        ("terminal_group/terminal", true),
        ("terminal_group/settings", true),
        ("eventlog", true),
        // the plug-ins' client (BiometricApiClient): bare arrays
        ("acl/employee", false),
        ("acl/face", false),
        ("acl/fingerprint", false),
        ("acl/role", false),
        ("acl/event", false),
        ("controllers", false),
        ("org_auth/organization", false),
        ("org_auth/server", false),
        ("org_auth/org_access", false),
        ("org_structure/org_unit", false),
        ("org_structure/zone", false),
        // the old server that OldSettingsLoader moves employees and fingerprints from: bare arrays
        ("old/employees", false),
        ("old/fingerprints", false),
    ];

    /// <summary>Licence routes, one a line: they always refuse.</summary>
    private static readonly string[] Refused =
    [
        "license/{**rest}",
        "device_license/{**rest}",
        "controller/{id:int}/take_license",
        "controller/{id:int}/free_license",
        "token_by_license",
        "org_auth/organization/{id:int}/update_licenses",
        "controllers/free_license/{id:int}",
        "resto/api/licence/{**rest}",
    ];

    public static void Main(string[] args)
    {
        var u = Array.IndexOf(args, "--user");
        var plain = u < 0 ? args : args[..u].Concat(args[(u + 2)..]).ToArray();
        using var app = Start(int.Parse(plain[0]), plain.ElementAtOrDefault(1), u < 0 ? null : args[u + 1]);
        Console.WriteLine($"Biometric server stand-in on {app.Urls.First()}/ (data: {plain.ElementAtOrDefault(1) ?? "memory"})");
        app.WaitForShutdown();
    }

    /// <summary>Starts the server on 127.0.0.1:port; <paramref name="user"/> ("name:password") is added to
    /// the stored users. The <see cref="Store"/> is in <c>Services</c>.</summary>
    public static WebApplication Start(int port, string? dataFile = null, string? user = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var store = new Store(dataFile);
        if (user is not null)
            store.SetUser(user[..user.IndexOf(':')], user[(user.IndexOf(':') + 1)..]);
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");
        app.Use(async (ctx, next) =>
        {
            store.LastHeaders = ctx.Request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            var path = ctx.Request.Path;
            // the POS server's API (resto/api) checks its own key
            if (path.StartsWithSegments("/token") || path.StartsWithSegments("/old/token") || path.StartsWithSegments("/token_by_license") || path.StartsWithSegments("/resto") || store.IsIssued(ctx.Request.Headers.Authorization.ToString()))
                await next();
            else
                await Results.Json(new { detail = "Authentication credentials were not provided or are not valid." }, statusCode: 401).ExecuteAsync(ctx);
        });

        app.MapPost("token", (JsonObject body) => store.Login((string?)body["username"], (string?)body["password"]));
        foreach (var (path, paged) in Resources)
        {
            app.MapGet(path, (HttpRequest req) => store.List(path, req, paged));
            app.MapGet(path + "/{id:int}", (int id, bool? includeDeleted) => store.Get(path, id, includeDeleted == true));
            app.MapGet(path + "/deleted_list_ids", () => store.DeletedIds(path));
            app.MapPost(path, (JsonObject body) => store.Create(path, body));
            app.MapMethods(path + "/{id:int}", ["PATCH", "PUT"], (int id, JsonObject body) => store.Update(path, id, body));
            app.MapDelete(path + "/{id:int}", (int id) => store.Delete(path, id));
        }
        app.MapGet("organization/get_settings", () => store.Settings("organization_settings", null));
        app.MapGet("terminal_group/group/{id:int}/get_settings", (int id) => store.Settings("terminal_group/settings", id));
        app.MapGet("org_auth/user/{name}", (string name) => store.UserId(name));
        app.MapDelete("org_auth/user/{id:int}", (int id) => store.Delete("user", id));
        // the old server's token: by the password of its user "old" alone
        app.MapPost("old/token", (JsonObject body) => store.Login("old", (string?)body["password"]));
        // the POS server's REST API: a key from auth (login, SHA-1 of the password of a stored user), XML bodies
        app.MapPost("resto/api/auth", (string login, string pass) => store.RestoLogin(login, pass));
        app.MapPost("resto/api/logout", (string key) => store.RestoLogout(key));
        app.MapPost("resto/api/employees/attendance/create", (string key, HttpRequest req) => store.RestoSave(key, req, create: true));
        app.MapPost("resto/api/employees/attendance/update", (string key, HttpRequest req) => store.RestoSave(key, req, create: false));
        app.MapGet("resto/api/employees/attendance/byEmployee/{id}", (string id, DateTime from, DateTime to, string key) => store.RestoAttendances(key, id, from, to));
        app.MapDelete("resto/api/employees/attendance/byId/{id:int}", (int id, string key) => store.RestoIssued(key) ? store.Delete("resto_attendance", id) : Results.Unauthorized());
        app.MapGet("resto/api/employees", (string key) => store.RestoIssued(key) ? store.Xml("employees", "employee", "resto_employee", _ => true) : Results.Unauthorized());
        app.MapGet("resto/api/corporation/departments", (string key) => store.RestoIssued(key) ? store.Xml("corporateItemDtoes", "corporateItemDto", "resto_department", _ => true) : Results.Unauthorized());
        app.MapPost("resto/api/employees/byId/{id}", (string id, string key, HttpRequest req) => store.RestoSetCard(key, id, req));
        foreach (var path in Refused)
            app.Map(path, () => Results.Json(new { detail = "No licence: this stand-in grants none." }, statusCode: 403));

        app.Start();
        return app;
    }
}

/// <summary>Per resource name a list of JSON objects, each with an <c>id</c> and an <c>is_deleted</c> flag;
/// users are the <c>user</c> resource (<c>{username,password}</c>), which no route serves.</summary>
public sealed class Store
{
    private readonly string? _file;
    private readonly Dictionary<string, List<JsonObject>> _data;
    private readonly HashSet<string> _tokens = [];

    /// <summary>Items per page of a paged list; small, so that callers page.</summary>
    public const int PageSize = 2;

    public Store(string? file)
    {
        _file = file;
        _data = file is not null && File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, List<JsonObject>>>(File.ReadAllText(file))!
            : [];
    }

    /// <summary>The headers of the last request, names case-insensitive.</summary>
    public IReadOnlyDictionary<string, string> LastHeaders { get; set; } = new Dictionary<string, string>();

    /// <summary>How many access tokens have been issued.</summary>
    public int IssuedTokens { get { lock (_data) return _tokens.Count; } }

    private List<JsonObject> Of(string name) => _data.TryGetValue(name, out var list) ? list : _data[name] = [];

    private JsonObject? Find(string name, int id) => Of(name).Find(o => (int?)o["id"] == id);

    private static bool Deleted(JsonObject o) => (bool?)o["is_deleted"] == true;

    private static IResult Json(object value, int status = 200) =>
        Results.Content(JsonSerializer.Serialize(value), "application/json", null, status);

    private void Save()
    {
        if (_file is null)
            return;
        // Written beside and renamed over the file, so a reader never sees it half written.
        File.WriteAllText(_file + ".tmp", JsonSerializer.Serialize(_data, new JsonSerializerOptions { WriteIndented = true }));
        File.Move(_file + ".tmp", _file, overwrite: true);
    }

    public void SetUser(string name, string password)
    {
        lock (_data)
            Of("user").RemoveAll(o => (string?)o["username"] == name);
        Create("user", new JsonObject { ["username"] = name, ["password"] = password });
    }

    public bool IsIssued(string authorization)
    {
        lock (_data)
            return authorization.StartsWith("Bearer ") && _tokens.Contains(authorization["Bearer ".Length..]);
    }

    public IResult Login(string? name, string? password)
    {
        lock (_data)
        {
            if (!Of("user").Any(o => (string?)o["username"] == name && (string?)o["password"] == password && !Deleted(o)))
                return Json(new { detail = "No active account found with the given credentials" }, 401);
            string Random() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            var access = Random();
            _tokens.Add(access);
            return Json(new { access, refresh = Random(), key = Random(), expirationTime = DateTime.Now.AddHours(1) });
        }
    }

    public IResult List(string name, HttpRequest req, bool paged)
    {
        lock (_data)
        {
            var all = bool.TryParse(req.Query["includeDeleted"], out var d) && d;
            var items = Of(name).Where(o => all || !Deleted(o)).ToList();
            if (!paged)
                return Json(items);
            var page = int.TryParse(req.Query["page"], out var p) && p > 1 ? p : 1;
            string? Link(int n) => n < 1 || (n - 1) * PageSize >= items.Count ? null
                : $"{req.Scheme}://{req.Host}{req.PathBase}{req.Path}?includeDeleted={all}&page={n}";
            return Json(new { count = items.Count, next = Link(page + 1), previous = Link(page - 1), results = items.Skip((page - 1) * PageSize).Take(PageSize) });
        }
    }

    public IResult Get(string name, int id, bool includeDeleted)
    {
        lock (_data)
            return Find(name, id) is { } o && (includeDeleted || !Deleted(o)) ? Json(o) : Results.NotFound();
    }

    public IResult DeletedIds(string name)
    {
        lock (_data)
            return Json(Of(name).Where(Deleted).Select(o => (int?)o["id"]));
    }

    /// <summary>Stores the body as posted, with the next id (max + 1) and is_deleted false unless given.</summary>
    public IResult Create(string name, JsonObject body) => Json(Add(name, body), 201);

    private JsonObject Add(string name, JsonObject body)
    {
        lock (_data)
        {
            var list = Of(name);
            var o = JsonNode.Parse(body.ToJsonString())!.AsObject();
            o["id"] = list.Select(x => (int?)x["id"] ?? 0).DefaultIfEmpty().Max() + 1;
            o["is_deleted"] ??= false;
            list.Add(o);
            Save();
            return o;
        }
    }

    /// <summary>Merges the body's fields into the stored object (its id stays).</summary>
    public IResult Update(string name, int id, JsonObject body)
    {
        lock (_data)
        {
            if (Find(name, id) is not { } o)
                return Results.NotFound();
            foreach (var (key, value) in body.Where(f => f.Key != "id"))
                o[key] = value?.DeepClone();
            Save();
            return Json(o);
        }
    }

    /// <summary>Marks the object deleted: 204, or 404 for an unknown id.</summary>
    public IResult Delete(string name, int id)
    {
        lock (_data)
        {
            if (Find(name, id) is not { } o)
                return Results.NotFound();
            o["is_deleted"] = true;
            Save();
            return Results.NoContent();
        }
    }

    /// <summary>The id of the user of that name: <c>{id}</c>, or 404.</summary>
    public IResult UserId(string name)
    {
        lock (_data)
            return Of("user").Find(o => (string?)o["username"] == name && !Deleted(o)) is { } o ? Json(new { id = (int?)o["id"] }) : Results.NotFound();
    }

    /// <summary>The POS server's sign-in: a stored user whose password's SHA-1 (hex) is pass; the key as plain text.</summary>
    public IResult RestoLogin(string login, string pass)
    {
        lock (_data)
        {
            if (!Of("user").Any(o => (string?)o["username"] == login && !Deleted(o)
                    && Convert.ToHexString(SHA1.HashData(System.Text.Encoding.ASCII.GetBytes((string?)o["password"] ?? ""))).Equals(pass, StringComparison.OrdinalIgnoreCase)))
                return Results.Unauthorized();
            var key = Guid.NewGuid().ToString();
            _tokens.Add("resto:" + key);
            return Results.Text(key);
        }
    }

    public bool RestoIssued(string key)
    {
        lock (_data)
            return _tokens.Contains("resto:" + key);
    }

    public IResult RestoLogout(string key)
    {
        lock (_data)
            _tokens.Remove("resto:" + key);
        return Results.Ok();
    }

    /// <summary>Creates or updates (by its id) the attendance of the XML body; answers it as XML.</summary>
    public async Task<IResult> RestoSave(string key, HttpRequest req, bool create)
    {
        if (!RestoIssued(key))
            return Results.Unauthorized();
        var xml = await XElement.LoadAsync(req.Body, LoadOptions.None, default);
        var body = new JsonObject(xml.Elements().Where(e => e.Name.LocalName != "id").Select(e => KeyValuePair.Create(e.Name.LocalName, (JsonNode?)e.Value)));
        if (create)
            return Xml("attendance", Add("resto_attendance", body));
        var id = int.Parse(xml.Element("id")!.Value);
        lock (_data)
        {
            if (Find("resto_attendance", id) is null)
                return Results.NotFound();
            Update("resto_attendance", id, body);
            return Xml("attendance", Find("resto_attendance", id)!);
        }
    }

    /// <summary>Sets the card number (form field cardNumber) of the POS employee with that id.</summary>
    public async Task<IResult> RestoSetCard(string key, string id, HttpRequest req)
    {
        if (!RestoIssued(key))
            return Results.Unauthorized();
        var card = (await req.ReadFormAsync())["cardNumber"].ToString();
        lock (_data)
        {
            if (Of("resto_employee").Find(o => (string?)o["id"] == id) is not { } employee)
                return Results.NotFound();
            employee["cardNumber"] = card;
            Save();
            return Results.Ok();
        }
    }

    /// <summary>The employee's attendances that open between the two days.</summary>
    public IResult RestoAttendances(string key, string employeeId, DateTime from, DateTime to) =>
        RestoIssued(key)
            ? Xml("attendances", "attendance", "resto_attendance", o => (string?)o["employeeId"] == employeeId
                && DateTime.Parse((string)o["dateFrom"]!).Date >= from.Date && DateTime.Parse((string)o["dateFrom"]!).Date <= to.Date)
            : Results.Unauthorized();

    public IResult Xml(string root, string item, string name, Func<JsonObject, bool> where)
    {
        lock (_data)
            return Results.Content(new XElement(root, Of(name).Where(o => !Deleted(o) && where(o)).Select(o => Element(item, o))).ToString(), "application/xml");
    }

    private static IResult Xml(string root, JsonObject o) => Results.Content(Element(root, o).ToString(), "application/xml");

    private static XElement Element(string name, JsonObject o) =>
        new(name, o.Where(f => f.Key != "is_deleted").Select(f => new XElement(f.Key, f.Value?.ToString())));

    /// <summary>A settings group: the stored settings not deleted, of the terminal group when one is given
    /// (by their group_setting); the organisation's group id is that of its settings (OrgSettingsGroup), 1 if none.</summary>
    public IResult Settings(string name, int? group)
    {
        lock (_data)
        {
            var settings = Of(name).Where(o => !Deleted(o) && (group is null || (int?)o["group_setting"] == group)).ToList();
            var revision = Of(name).Count;
            return group is { } g
                ? Json(new { id = g, group = g, revision, settings })
                : Json(new { id = (int?)settings.FirstOrDefault()?["OrgSettingsGroup"] ?? 1, revision, settings });
        }
    }
}
