// Stand-in for a Hikvision face terminal, a device that cannot be had here. It speaks ISAPI over HTTP with
// digest authentication as Biometric.DeviceClient's HikvisionClient calls it: device info, time, the access
// settings, users, cards and faces, which it stores and serves back, the HTTP hosts to notify and its event log.
// On its second port, without authentication, POST /event?card=<number>[&key=<1..6>] makes it read that card,
// POST /event?employee=<employee number>[&key=<1..6>] makes it recognise the face of that user (the key pressed
// before sets the attendance status), and it POSTs the access event to the hosts configured on it.
// Start: dotnet run --project stubs/HikvisionTerminal -- <port> <event-port> <user>:<password>
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;

namespace Biometric.Stubs;

public static class HikvisionTerminal
{
    private static readonly XNamespace Isapi = "http://www.isapi.org/ver20/XMLSchema";

    /// <summary>Settings that the terminal keeps as the JSON put and serves back (GET), one a line.</summary>
    private static readonly string[] Settings =
    [
        "ISAPI/AccessControl/AcsCfg",
        "ISAPI/AccessControl/Configuration/attendanceMode",
        "ISAPI/AccessControl/keyCfg/{key:int}/attendance",
        "ISAPI/AccessControl/AcsEvent/StorageCfg",
        "ISAPI/AccessControl/CardReaderCfg/{reader:int}",
    ];

    public static void Main(string[] args)
    {
        var user = args[2].Split(':', 2);
        using var app = Start(int.Parse(args[0]), int.Parse(args[1]), user[0], user[1]);
        Console.WriteLine($"Hikvision terminal stand-in on {string.Join(" and ", app.Urls)}, serial {app.Services.GetRequiredService<HikvisionDevice>().SerialNumber}");
        app.WaitForShutdown();
    }

    /// <summary>Starts the terminal: ISAPI on 127.0.0.1:port, the event trigger on 127.0.0.1:eventPort.
    /// The <see cref="HikvisionDevice"/> is in <c>Services</c>.</summary>
    public static WebApplication Start(int port, int eventPort, string user, string password)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var device = new HikvisionDevice($"SN{port:D8}", port);
        builder.Services.AddSingleton(device);
        var app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");
        app.Urls.Add($"http://127.0.0.1:{eventPort}");
        var digest = new Digest(user, password);
        app.Use(async (ctx, next) =>
        {
            var onEventPort = ctx.Connection.LocalPort == eventPort;
            if (onEventPort != (ctx.Request.Path == "/event"))
                ctx.Response.StatusCode = 404;
            else if (onEventPort || digest.Accepts(ctx.Request))
            {
                // The terminal takes a body whatever content type it comes with (curl -d sends a form's): its
                // JSON routes read it as JSON.
                if (ctx.Request.ContentType?.StartsWith("multipart/") != true)
                    ctx.Request.ContentType = "application/json";
                await next();
            }
            else
                await digest.Challenge(ctx.Response);
        });
        // Routes are matched after that, so that they see the content type set there.
        app.UseRouting();

        app.MapPost("event", (string? card, string? employee, int? key) => device.Swipe(card, employee, key));
        app.MapGet("ISAPI/Security/userCheck", () => Xml(new XElement(Isapi + "userCheck",
            new XElement(Isapi + "statusValue", 200), new XElement(Isapi + "statusString", "OK"))));
        app.MapGet("ISAPI/System/deviceInfo", () => Xml(device.Info()));
        app.MapPut("ISAPI/System/deviceInfo", async (HttpRequest req) => device.SetInfo(await Body(req)));
        app.MapGet("ISAPI/System/time", () => Xml(device.Time()));
        app.MapPut("ISAPI/System/time", async (HttpRequest req) => device.SetTime(await Body(req)));
        app.MapGet("ISAPI/Event/notification/httpHosts", () => Xml(device.Hosts()));
        app.MapPut("ISAPI/Event/notification/httpHosts", async (HttpRequest req) => device.SetHosts(await Body(req)));
        app.MapPut("ISAPI/Event/notification/httpHosts/{id}/test", (string id) => device.TestHost(id));
        foreach (var setting in Settings)
        {
            app.MapPut(setting, (HttpRequest req, JsonObject body) => device.Set(req.Path, body));
            app.MapGet(setting, (HttpRequest req) => device.Get(req.Path));
        }
        app.MapPost("ISAPI/AccessControl/UserInfo/Record", (JsonObject body) => device.AddUser(body["UserInfo"] as JsonObject));
        app.MapPut("ISAPI/AccessControl/UserInfo/Delete", (JsonObject body) => device.DeleteUsers(body["UserInfoDelCond"]?["EmployeeNoList"]));
        app.MapPost("ISAPI/AccessControl/UserInfo/Search", (JsonObject body) => device.SearchUsers(body["UserInfoSearchCond"]));
        app.MapPut("ISAPI/AccessControl/CardInfo/Record", (JsonObject body) => device.SetCard(body["CardInfo"]));
        app.MapPost("ISAPI/AccessControl/CardInfo/Search", (JsonObject body) => device.SearchCards(body["CardInfoSearchCond"]));
        app.MapPost("ISAPI/Intelligent/FDLib/FaceDataRecord", (HttpRequest req) => device.AddFace(req));
        app.MapPost("ISAPI/Intelligent/FDLib/FDSearch", (HttpRequest req, JsonObject body) => device.SearchFaces(req, body));
        app.MapPut("ISAPI/Intelligent/FDLib/FDSearch/Delete", (string FDID, JsonObject body) => device.DeleteFaces(FDID, body["FPID"]));
        app.MapGet("face/{fdid}/{fpid}.jpg", (string fdid, string fpid) => device.FaceImage(fdid, fpid));
        app.MapPost("ISAPI/AccessControl/AcsEvent", (JsonObject body) => device.SearchEvents(body["AcsEventCond"]));

        app.Start();
        return app;
    }

    private static async Task<string> Body(HttpRequest req)
    {
        using var reader = new StreamReader(req.Body);
        return await reader.ReadToEndAsync();
    }

    internal static IResult Xml(XElement root) => Results.Content(root.ToString(), "application/xml");

    internal static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    internal static IResult Json(JsonNode node) => Results.Content(node.ToJsonString(Plain), "application/json");

    /// <summary>The terminal's answer to a change: status 1 and 200 when <paramref name="sub"/> is "ok",
    /// else status 6 (invalid content) and 400, with <paramref name="sub"/> saying why.</summary>
    internal static IResult Status(string sub) => Results.Content(
        new JsonObject { ["statusCode"] = sub == "ok" ? 1 : 6, ["statusString"] = sub == "ok" ? "OK" : "Invalid Content", ["subStatusCode"] = sub }.ToJsonString(),
        "application/json", null, sub == "ok" ? 200 : 400);

    /// <summary>HTTP digest authentication (RFC 7616, MD5, qop=auth) for one user.</summary>
    private sealed class Digest(string user, string password)
    {
        private const string Realm = "terminal";
        private readonly HashSet<string> _nonces = [];

        private static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));

        public bool Accepts(HttpRequest req)
        {
            var header = req.Headers.Authorization.ToString();
            if (!header.StartsWith("Digest "))
                return false;
            var p = Regex.Matches(header, @"(\w+)=(?:""([^""]*)""|([^,\s]*))")
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
            string Get(string name) => p.TryGetValue(name, out var v) ? v : "";
            lock (_nonces)
                if (!_nonces.Contains(Get("nonce")))
                    return false;
            var ha1 = Md5($"{user}:{Realm}:{password}");
            var ha2 = Md5($"{req.Method}:{Get("uri")}");
            var expected = Get("qop") == "auth"
                ? Md5($"{ha1}:{Get("nonce")}:{Get("nc")}:{Get("cnonce")}:auth:{ha2}")
                : Md5($"{ha1}:{Get("nonce")}:{ha2}");
            return Get("username") == user && Get("uri") == req.Path + req.QueryString && Get("response") == expected;
        }

        /// <summary>401 with a new nonce, and the terminal's login check in the body.</summary>
        public async Task Challenge(HttpResponse res)
        {
            var nonce = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            lock (_nonces)
                _nonces.Add(nonce);
            res.StatusCode = 401;
            res.Headers.WWWAuthenticate = $"Digest realm=\"{Realm}\", qop=\"auth\", nonce=\"{nonce}\", algorithm=MD5";
            res.ContentType = "application/xml";
            await res.WriteAsync(new XElement(Isapi + "userCheck", new XAttribute("version", "2.0"),
                new XElement(Isapi + "statusValue", 401), new XElement(Isapi + "statusString", "Unauthorized"),
                new XElement(Isapi + "isActivated", true), new XElement(Isapi + "lockStatus", "unlock"),
                new XElement(Isapi + "unlockTime", 0), new XElement(Isapi + "retryLoginTime", 5)).ToString());
        }
    }
}

/// <summary>What the terminal holds: its name and clock, settings, notification hosts, users (by employee
/// number), cards, faces (by face library and employee number) and its event log.</summary>
public sealed class HikvisionDevice(string serialNumber, int port)
{
    private static readonly XNamespace Isapi = "http://www.isapi.org/ver20/XMLSchema";
    private readonly Lock _lock = new();
    private readonly Dictionary<string, JsonObject> _settings = [];
    private readonly List<JsonObject> _users = [];
    private readonly Dictionary<string, (string EmployeeNo, string Type)> _cards = [];
    private readonly Dictionary<(string Library, string Id), byte[]> _faces = [];
    private readonly List<JsonObject> _events = [];
    private List<XElement> _hosts = [];
    private TimeSpan _clock = TimeSpan.Zero;
    private string _timeZone = "";

    public string SerialNumber => serialNumber;
    public string DeviceName { get; private set; } = "Terminal";
    public int DeviceId { get; private set; } = 255;

    private DateTime Now => DateTime.Now + _clock;

    /// <summary>The offset of the time zone set ("CST-03:00:00" is three hours east of UTC); this machine's
    /// until one is set.</summary>
    private TimeSpan Offset => Regex.Match(_timeZone, @"^[A-Za-z]*([+-])(\d+):(\d+)") is { Success: true } m
        ? (m.Groups[1].Value == "-" ? 1 : -1) * new TimeSpan(int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), 0)
        : DateTimeOffset.Now.Offset;

    public XElement Info()
    {
        lock (_lock)
            return new XElement(Isapi + "DeviceInfo", new XAttribute("version", "2.0"),
                new XElement(Isapi + "deviceName", DeviceName), new XElement(Isapi + "deviceID", DeviceId),
                new XElement(Isapi + "model", "stand-in"), new XElement(Isapi + "serialNumber", serialNumber),
                new XElement(Isapi + "deviceType", "ACS"));
    }

    public IResult SetInfo(string xml)
    {
        var info = XElement.Parse(xml);
        lock (_lock)
        {
            DeviceName = info.Elements().FirstOrDefault(e => e.Name.LocalName == "deviceName")?.Value ?? DeviceName;
            DeviceId = int.TryParse(info.Elements().FirstOrDefault(e => e.Name.LocalName == "deviceID")?.Value, out var id) ? id : DeviceId;
        }
        return HikvisionTerminal.Status("ok");
    }

    public XElement Time() => new(Isapi + "Time", new XElement(Isapi + "timeMode", "manual"),
        new XElement(Isapi + "localTime", Now.ToString("s")), new XElement(Isapi + "timeZone", _timeZone));

    /// <summary>Sets the clock to the local time given (kept as its distance from this machine's clock).</summary>
    public IResult SetTime(string xml)
    {
        var time = XElement.Parse(xml);
        if (!DateTime.TryParse(time.Elements().FirstOrDefault(e => e.Name.LocalName == "localTime")?.Value, out var local))
            return HikvisionTerminal.Status("badXmlContent");
        lock (_lock)
        {
            _clock = local - DateTime.Now;
            _timeZone = time.Elements().FirstOrDefault(e => e.Name.LocalName == "timeZone")?.Value ?? _timeZone;
        }
        return HikvisionTerminal.Status("ok");
    }

    public XElement Hosts()
    {
        lock (_lock)
            return new XElement("HttpHostNotificationList", _hosts);
    }

    public IResult SetHosts(string xml)
    {
        var hosts = XElement.Parse(xml).Elements().Where(e => e.Name.LocalName == "HttpHostNotification").ToList();
        lock (_lock)
            _hosts = hosts;
        return HikvisionTerminal.Status("ok");
    }

    private static string Field(XElement host, string name) => host.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? "";

    private static string Url(XElement host) => $"http://{Field(host, "ipAddress")}:{Field(host, "portNo")}{Field(host, "url")}";

    /// <summary>Tries to reach the host of that id: ok when it accepts a connection.</summary>
    public IResult TestHost(string id)
    {
        XElement? host;
        lock (_lock)
            host = _hosts.Find(h => Field(h, "id") == id);
        if (host is null)
            return HikvisionTerminal.Status("badParameters");
        try
        {
            using var tcp = new TcpClient();
            return tcp.ConnectAsync(Field(host, "ipAddress"), int.Parse(Field(host, "portNo"))).Wait(3000)
                ? HikvisionTerminal.Status("ok") : HikvisionTerminal.Status("connectServerFail");
        }
        catch (Exception)
        {
            return HikvisionTerminal.Status("connectServerFail");
        }
    }

    public IResult Set(string path, JsonObject body)
    {
        lock (_lock)
            _settings[path] = body;
        return HikvisionTerminal.Status("ok");
    }

    public IResult Get(string path)
    {
        lock (_lock)
            return _settings.TryGetValue(path, out var body) ? HikvisionTerminal.Json(body) : Results.NotFound();
    }

    private JsonObject? User(string? employeeNo) => _users.Find(u => (string?)u["employeeNo"] == employeeNo);

    public IResult AddUser(JsonObject? user)
    {
        if (string.IsNullOrEmpty((string?)user?["employeeNo"]))
            return HikvisionTerminal.Status("badParameters");
        lock (_lock)
        {
            if (User((string?)user["employeeNo"]) is not null)
                return HikvisionTerminal.Status("employeeNoAlreadyExist");
            _users.Add((JsonObject)user.DeepClone());
        }
        return HikvisionTerminal.Status("ok");
    }

    /// <summary>Removes the users listed, with their cards and faces.</summary>
    public IResult DeleteUsers(JsonNode? list)
    {
        var numbers = list?.AsArray().Select(e => (string?)e?["employeeNo"]).ToHashSet() ?? [];
        lock (_lock)
        {
            _users.RemoveAll(u => numbers.Contains((string?)u["employeeNo"]));
            foreach (var card in _cards.Where(c => numbers.Contains(c.Value.EmployeeNo)).ToList())
                _cards.Remove(card.Key);
            foreach (var face in _faces.Keys.Where(f => numbers.Contains(f.Id)).ToList())
                _faces.Remove(face);
        }
        return HikvisionTerminal.Status("ok");
    }

    /// <summary>One page of a search: the items from <c>searchResultPosition</c>, at most <c>maxResults</c>,
    /// with the counts; the list is left out when the page is empty, as the terminal does.</summary>
    private static JsonObject Page(JsonNode? cond, string listName, IEnumerable<JsonNode> all)
    {
        var items = all.ToList();
        var position = (int?)cond?["searchResultPosition"] ?? 0;
        var page = items.Skip(position).Take((int?)cond?["maxResults"] ?? 30).Select(i => i.DeepClone()).ToArray();
        var result = new JsonObject
        {
            ["searchID"] = (string?)cond?["searchID"],
            ["responseStatusStrg"] = page.Length == 0 ? "NO MATCH" : position + page.Length < items.Count ? "MORE" : "OK",
            ["numOfMatches"] = page.Length,
            ["totalMatches"] = items.Count,
        };
        if (page.Length > 0)
            result[listName] = new JsonArray(page);
        return result;
    }

    public IResult SearchUsers(JsonNode? cond)
    {
        lock (_lock)
            return HikvisionTerminal.Json(new JsonObject
            {
                ["UserInfoSearch"] = Page(cond, "UserInfo", _users.Select(u =>
                {
                    var user = (JsonObject)u.DeepClone();
                    user["numOfCard"] = _cards.Count(c => c.Value.EmployeeNo == (string?)u["employeeNo"]);
                    user["numOfFace"] = _faces.Keys.Count(f => f.Id == (string?)u["employeeNo"]);
                    return user;
                })),
            });
    }

    /// <summary>Gives the card to the user; a card belongs to one user.</summary>
    public IResult SetCard(JsonNode? card)
    {
        string? employeeNo = (string?)card?["employeeNo"], cardNo = (string?)card?["cardNo"];
        lock (_lock)
        {
            if (User(employeeNo) is null)
                return HikvisionTerminal.Status("employeeNoNotExist");
            if (string.IsNullOrEmpty(cardNo))
                return HikvisionTerminal.Status("badParameters");
            if (_cards.TryGetValue(cardNo, out var held) && held.EmployeeNo != employeeNo)
                return HikvisionTerminal.Status("cardNoAlreadyExist");
            _cards[cardNo] = (employeeNo!, (string?)card!["cardType"] ?? "normalCard");
        }
        return HikvisionTerminal.Status("ok");
    }

    public IResult SearchCards(JsonNode? cond)
    {
        var numbers = cond?["employeeNoList"]?.AsArray().Select(e => (string?)e?["employeeNo"]).ToHashSet();
        lock (_lock)
        {
            var page = Page(cond, "CardInfo", _cards.Where(c => numbers is null || numbers.Count == 0 || numbers.Contains(c.Value.EmployeeNo))
                .Select(c => new JsonObject { ["employeeNo"] = c.Value.EmployeeNo, ["cardNo"] = c.Key, ["cardType"] = c.Value.Type }));
            page["CardInfo"] ??= new JsonArray();
            return HikvisionTerminal.Json(new JsonObject { ["CardInfoSearch"] = page });
        }
    }

    /// <summary>Stores a face from a multipart body: the <c>FaceDataRecord</c> part (JSON: faceLibType, FDID,
    /// FPID, the user's employee number) and the <c>FaceImage</c> part (the picture).</summary>
    public async Task<IResult> AddFace(HttpRequest req)
    {
        var boundary = Microsoft.Net.Http.Headers.HeaderUtilities.RemoveQuotes(Microsoft.Net.Http.Headers.MediaTypeHeaderValue.Parse(req.ContentType).Boundary).Value;
        var reader = new MultipartReader(boundary!, req.Body);
        JsonNode? record = null;
        byte[]? image = null;
        while (await reader.ReadNextSectionAsync() is { } section)
        {
            var name = Regex.Match(section.ContentDisposition ?? "", "name=\"?([^\";]+)").Groups[1].Value;
            using var data = new MemoryStream();
            await section.Body.CopyToAsync(data);
            if (name == "FaceDataRecord")
                record = JsonNode.Parse(data.ToArray());
            else if (name == "FaceImage")
                image = data.ToArray();
        }
        string? library = (string?)record?["FDID"], id = (string?)record?["FPID"];
        if (library is null || image is not { Length: > 0 })
            return HikvisionTerminal.Status("badParameters");
        lock (_lock)
        {
            if (User(id) is null)
                return HikvisionTerminal.Status("employeeNoNotExist");
            _faces[(library, id!)] = image;
        }
        return HikvisionTerminal.Json(new JsonObject { ["statusCode"] = 1, ["statusString"] = "OK", ["subStatusCode"] = "ok", ["FPID"] = id });
    }

    /// <summary>The faces of the library (FDID), of one user when FPID is given: the picture's URL on this
    /// terminal and its model data (here the picture's SHA-256, base64).</summary>
    public IResult SearchFaces(HttpRequest req, JsonObject cond)
    {
        string? library = (string?)cond["FDID"], id = (string?)cond["FPID"];
        lock (_lock)
        {
            var page = Page(cond, "MatchList", _faces.Where(f => f.Key.Library == library && (string.IsNullOrEmpty(id) || f.Key.Id == id))
                .Select(f => new JsonObject
                {
                    ["FPID"] = f.Key.Id,
                    ["faceURL"] = $"http://{req.Host}/face/{f.Key.Library}/{f.Key.Id}.jpg",
                    ["modelData"] = Convert.ToBase64String(SHA256.HashData(f.Value)),
                }));
            page["statusCode"] = 1;
            page["statusString"] = "OK";
            page["subStatusCode"] = "ok";
            return HikvisionTerminal.Json(page);
        }
    }

    public IResult DeleteFaces(string library, JsonNode? list)
    {
        lock (_lock)
            foreach (var id in list?.AsArray().Select(e => (string?)e?["value"]) ?? [])
                _faces.Remove((library, id!));
        return HikvisionTerminal.Status("ok");
    }

    public IResult FaceImage(string library, string id)
    {
        lock (_lock)
            return _faces.TryGetValue((library, id), out var image) ? Results.Bytes(image, "image/jpeg") : Results.NotFound();
    }

    /// <summary>The event log: events whose major and minor type match (0: any), between the two times
    /// (when given) and of the card (when given).</summary>
    public IResult SearchEvents(JsonNode? cond)
    {
        int major = (int?)cond?["major"] ?? 0, minor = (int?)cond?["minor"] ?? 0;
        var from = DateTimeOffset.TryParse((string?)cond?["startTime"], out var f) ? f : DateTimeOffset.MinValue;
        var to = DateTimeOffset.TryParse((string?)cond?["endTime"], out var t) ? t : DateTimeOffset.MaxValue;
        var card = (string?)cond?["cardNo"];
        lock (_lock)
        {
            var page = Page(cond, "InfoList", _events.Where(e => (major == 0 || (int?)e["major"] == major) && (minor == 0 || (int?)e["minor"] == minor)
                && DateTimeOffset.Parse((string)e["time"]!) >= from && DateTimeOffset.Parse((string)e["time"]!) <= to
                && (string.IsNullOrEmpty(card) || (string?)e["cardNo"] == card)));
            return HikvisionTerminal.Json(new JsonObject { ["AcsEvent"] = page });
        }
    }

    /// <summary>A card read at the terminal: a known card (major 5, minor 1: card authenticated) names its user,
    /// an unknown one gives minor 9 (no such card). Without a card, the face of the user with that employee number
    /// is recognised when the terminal holds the user and a face of it (minor 75: face authenticated, else 76),
    /// the event carrying no card. The attendance status is that of the key given, as set in its key settings.
    /// The event is logged and POSTed (multipart, as the terminal does) to each host URL once.</summary>
    public async Task<IResult> Swipe(string? card, string? employee, int? key)
    {
        JsonObject accessEvent;
        List<string> urls;
        lock (_lock)
        {
            var user = card is not null ? (_cards.TryGetValue(card, out var held) ? User(held.EmployeeNo) : null)
                : _faces.Keys.Any(f => f.Id == employee) ? User(employee) : null;
            var (minor, mode) = card is not null ? (user is null ? 9 : 1, "card") : (user is null ? 76 : 75, "face");
            var attendance = key is { } k && _settings.TryGetValue($"/ISAPI/AccessControl/keyCfg/{k}/attendance", out var s) ? s["Attendance"] : null;
            var time = new DateTimeOffset(DateTime.SpecifyKind(Now, DateTimeKind.Unspecified), Offset).ToString("yyyy-MM-ddTHH:mm:sszzz");
            var serial = _events.Count + 1;
            _events.Add(new JsonObject
            {
                ["major"] = 5, ["minor"] = minor, ["time"] = time, ["cardNo"] = card, ["cardType"] = 1,
                ["name"] = (string?)user?["name"], ["cardReaderNo"] = 1, ["doorNo"] = 1, ["employeeNoString"] = (string?)user?["employeeNo"],
                ["serialNo"] = serial, ["userType"] = "normal", ["currentVerifyMode"] = mode,
                ["attendanceStatus"] = (string?)attendance?["attendanceStatus"] ?? "undefined", ["label"] = (string?)attendance?["label"],
            });
            accessEvent = new JsonObject
            {
                ["ipAddress"] = "127.0.0.1", ["portNo"] = port, ["protocol"] = "HTTP", ["channelID"] = 1, ["dateTime"] = time,
                ["activePostCount"] = 1, ["eventType"] = "AccessControllerEvent", ["eventState"] = "active",
                ["eventDescription"] = "Access Controller Event",
                ["AccessControllerEvent"] = new JsonObject
                {
                    ["deviceName"] = DeviceName, ["majorEventType"] = 5, ["subEventType"] = minor,
                    ["cardNo"] = card, ["cardType"] = 1, ["name"] = (string?)user?["name"], ["cardReaderKind"] = 1, ["cardReaderNo"] = 1,
                    ["verifyNo"] = serial, ["employeeNoString"] = (string?)user?["employeeNo"], ["serialNo"] = serial,
                    ["userType"] = "normal", ["currentVerifyMode"] = mode, ["currentEvent"] = true, ["frontSerialNo"] = serial - 1,
                    ["attendanceStatus"] = (string?)attendance?["attendanceStatus"] ?? "undefined", ["label"] = (string?)attendance?["label"],
                    ["statusValue"] = 0, ["mask"] = "unknown", ["helmet"] = "unknown", ["picturesNumber"] = 0, ["purePwdVerifyEnable"] = true,
                },
            };
            urls = _hosts.Select(Url).Distinct().ToList();
        }
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        var delivered = new JsonArray();
        foreach (var url in urls)
        {
            using var body = new MultipartFormDataContent("MIME_boundary");
            body.Add(new StringContent(accessEvent.ToJsonString(HikvisionTerminal.Plain), Encoding.UTF8, "application/json"), "AccessControllerEvent");
            try
            {
                using var response = await http.PostAsync(url, body);
                delivered.Add(new JsonObject { ["url"] = url, ["status"] = (int)response.StatusCode });
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                delivered.Add(new JsonObject { ["url"] = url, ["error"] = e.Message });
            }
        }
        return HikvisionTerminal.Json(new JsonObject { ["event"] = accessEvent, ["delivered"] = delivered });
    }
}
