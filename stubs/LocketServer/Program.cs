// Stands in for the LOCKet program's server (the real one cannot be had): the /api/1 JSON API the
// desktop client calls, the signed responses, the websocket pushes, /apps, a few admin requests that
// play the part of the phone app, and the cloud-disk calls (VDisk.cs).
// Start: dotnet run --project stubs/LocketServer -- --urls http://127.0.0.1:8080
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using LocketServer;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 200L * 1024 * 1024);
var cfg = Settings.From(builder.Configuration, builder.Environment.ContentRootPath);
var app = builder.Build();

var jsonOptions = new JsonSerializerOptions { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var store = new Store(cfg.StateFile);
var hub = new Hub(jsonOptions);
var signInFailures = new Dictionary<string, (int Count, DateTime First)>();

lock (store.Gate)
{
    store.S.AppVersions["windows"] = builder.Configuration["Locket:WindowsVersion"]
        ?? store.S.AppVersions.GetValueOrDefault("windows") ?? "1.4.3";
    store.Save();
}
Console.WriteLine($"[state] {store.FilePath} ({store.S.Users.Count} users, {store.S.Sessions.Count} sessions, {store.S.Files.Count} files)");
if (!cfg.CheckSignature) Console.WriteLine("[state] request signatures are not checked");

// Every 2xx answer carries X-Response-ID and Authorization: LOCKet hmac(METHOD\nSTATUS\nID\npath).
app.Use(async (c, next) =>
{
    c.Response.OnStarting(() =>
    {
        int status = c.Response.StatusCode;
        if (status >= 200 && status < 300)
        {
            var id = Signing.NewId(12);
            c.Response.Headers["X-Response-ID"] = id;
            c.Response.Headers.Authorization = "LOCKet " + Signing.Response(c.Request.Method, status, id, (c.Request.PathBase + c.Request.Path).Value ?? "/");
        }
        return Task.CompletedTask;
    });
    await next();
});
app.UseWebSockets();

IResult Json(object value, int status = 200) => Results.Json(value, jsonOptions, statusCode: status);
IResult NoContent() => Results.StatusCode(204);
IResult Status(int status) => Results.StatusCode(status);

IResult Refused(HttpContext c, string why)
{
    Console.WriteLine($"[403] {c.Request.Method} {c.Request.Path}: {why}");
    return Status(403);
}

IResult TooMany(HttpContext c, double seconds)
{
    c.Response.Headers.RetryAfter = Math.Max(1, (int)Math.Ceiling(seconds)).ToString();
    return Status(429);
}

string Query(HttpContext c, string name) => c.Request.Query[name].ToString().Trim();
// The client does not URL-encode its query strings, so a '+' in a phone number arrives as a space.
string PhoneQuery(HttpContext c, string name) => c.Request.Query[name].ToString().Replace(' ', '+').Trim();

bool ValidPhone(string phone) => Regex.IsMatch(phone, @"^\+?[0-9]{5,20}$");
bool IsSha1(string s) => Regex.IsMatch(s, "^[0-9a-fA-F]{40}$");
bool IsSid(string s) => Regex.IsMatch(s, "^[0-9A-Za-z]{16,64}$");
bool SameHex(string? a, string? b) => !string.IsNullOrEmpty(a) && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

// ---- sessions, signatures and the passcode header ------------------------------------------------

Session? LiveSession(HttpContext c)
{
    var sid = c.Request.Cookies["zsid"];
    if (string.IsNullOrEmpty(sid) || !store.S.Sessions.TryGetValue(sid, out var s)) return null;
    if (s.LastSeen.AddDays(cfg.SessionDays) < DateTime.UtcNow || store.UserById(s.UserId) == null)
    {
        store.S.Sessions.Remove(sid);
        return null;
    }
    s.LastSeen = DateTime.UtcNow;
    return s;
}

bool PasscodeOk(User u, string header) =>
    u.Zcode != null && header.Length > 0 && (SameHex(Signing.Sha1(header), u.Zcode) || SameHex(header, u.Zcode));

// Requests signed with the phone (sign-up, sign-in and the phone codes).
IResult Login(HttpContext c, string phone, Func<IResult> work)
{
    if (cfg.CheckSignature && !Signing.RequestOk(c.Request, phone, login: true))
        return Refused(c, "request signature (phone key) does not match");
    lock (store.Gate)
    {
        var result = work();
        store.Save();
        return result;
    }
}

// Requests signed with the session's device key; passcode = the x-zz-passcode header is required.
IResult Dev(HttpContext c, bool passcode, Func<Session, User, IResult> work)
{
    lock (store.Gate)
    {
        var s = LiveSession(c);
        var u = s == null ? null : store.UserById(s.UserId);
        if (s == null || u == null) return Status(401);
        if (cfg.CheckSignature && !Signing.RequestOk(c.Request, s.DeviceId, login: false))
            return Refused(c, "request signature (device key) does not match");
        if (passcode && !PasscodeOk(u, c.Request.Headers["x-zz-passcode"].ToString().Trim()))
            return Refused(c, u.Zcode == null ? "no passcode is set" : "wrong passcode");
        var result = work(s, u);
        store.Save();
        return result;
    }
}

(string Os, string Model) ParseUserAgent(HttpContext c)
{
    var parts = c.Request.Headers.UserAgent.ToString().Split(',');
    return (parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : parts[0].Trim());
}

void Trust(User u, string deviceId, HttpContext c)
{
    if (u.Devices.Any(d => d.DeviceId == deviceId)) return;
    var (os, model) = ParseUserAgent(c);
    u.Devices.Add(new Device { DeviceId = deviceId, Model = model, Os = os, Added = Store.Now() });
}

// Binds a desktop session to the user: the sid the client already holds is kept, older desktop
// sessions of the user get WS 403 and end.
Session Bind(HttpContext c, User u, string deviceId)
{
    var (os, model) = ParseUserAgent(c);
    var sid = c.Request.Cookies["zsid"];
    if (sid == null || !IsSid(sid)) sid = Signing.NewId();
    var now = DateTime.UtcNow;
    var s = new Session { Sid = sid, UserId = u.Id, DeviceId = deviceId, Model = model, Os = os, Created = now, LastSeen = now };
    store.S.Sessions[sid] = s;
    foreach (var old in store.SessionsOf(u.Id).Where(o => o.Sid != sid && o.Kind == "desktop"))
    {
        hub.ToSession(old.Sid, new { type = 403, model, time = Store.Now() });
        store.S.Sessions.Remove(old.Sid);
    }
    c.Response.Headers.Append("Set-Cookie", $"zsid={sid}; Path=/");
    return s;
}

// Ends the user's other sessions after telling them (406 password changed, 407 passcode changed).
void SignOutOthers(User u, Session me, int type)
{
    foreach (var other in store.SessionsOf(u.Id).Where(o => o.Sid != me.Sid))
    {
        hub.ToSession(other.Sid, new { type, time = Store.Now(), model = me.Model });
        store.S.Sessions.Remove(other.Sid);
    }
}

Dictionary<string, object?> UserJson(User u, bool withKeys)
{
    var d = new Dictionary<string, object?>
    {
        ["id"] = u.Id, ["username"] = u.Username, ["phone"] = u.Phone,
        ["pv1_status"] = u.Pv1Status, ["zcode"] = u.Zcode != null, ["status"] = u.Status,
        ["service_type"] = u.ServiceType, ["usekey"] = u.UseKey, ["service_due"] = u.ServiceDue,
    };
    if (withKeys && (u.Pv1Status || u.Pv != "")) { d["pk"] = u.Pk; d["pv"] = u.Pv; }
    return d;
}

object BasicUser(User u) => new { username = u.Username, phone = u.Phone, id = u.Id, pk = u.Pk, isTemp = u.IsTemp };

// ---- phone codes ---------------------------------------------------------------------------------

IResult IssueCode(HttpContext c, string phone, string purpose)
{
    var now = DateTime.UtcNow;
    store.S.Codes.RemoveAll(x => x.Expires < now);
    var old = store.CodeFor(phone, purpose);
    if (old != null && (now - old.SentAt).TotalSeconds < 60)
        return TooMany(c, 60 - (now - old.SentAt).TotalSeconds);
    store.S.Codes.RemoveAll(x => x.Phone == phone && x.Purpose == purpose);
    var code = new PhoneCode { Phone = phone, Purpose = purpose, Code = Signing.Digits(6), SentAt = now, Expires = now.AddMinutes(10) };
    store.S.Codes.Add(code);
    Console.WriteLine($"[code] {purpose} code for {phone}: {code.Code} (valid 10 minutes)");
    return NoContent();
}

// The client sends sha1(code + LKT_IV_PHONE_CODE); five wrong tries spoil a code.
bool CodeMatches(string phone, string purpose, string given)
{
    var code = store.CodeFor(phone, purpose);
    if (code == null || code.Expires < DateTime.UtcNow || code.Attempts >= 5) return false;
    if (SameHex(given, Signing.Sha1(code.Code + cfg.PhoneCodeIv))) return true;
    if (!SameHex(given, Signing.Sha1(cfg.PhoneCodeIv))) code.Attempts++;   // an empty code box is not a try
    return false;
}

// ---- shares --------------------------------------------------------------------------------------

Dictionary<string, object?> ShareJson(Share x, bool inbox)
{
    var f = store.S.Files.GetValueOrDefault(x.Zfid);
    var contactId = inbox ? x.From : x.To;
    var d = new Dictionary<string, object?>
    {
        ["id"] = x.Id, ["zfrom"] = x.From, ["zto"] = x.To, ["contactId"] = contactId, ["contact"] = store.NameOf(contactId),
        ["zfid"] = x.Zfid, ["fname"] = Store.LktName(f?.Fname ?? x.Zfid), ["authoType"] = x.AuthoType, ["time"] = x.Time,
        ["comment"] = x.Comment, ["copyRef"] = x.CopyRef, ["pairId"] = x.PairId, ["fsize"] = f?.Fsize ?? 0L,
        ["hash"] = f?.Hash ?? "", ["isPrivate"] = x.IsPrivate, ["accessCode"] = x.AccessCode, ["state"] = x.State,
    };
    if (inbox) d["hasRead"] = x.HasRead; else d["uid"] = x.From;
    return d;
}

// Pages of a time-ordered list. With a cursor, the items after it; without, the items from start on.
// A page never ends inside a run of equal times, so the next cursor loses nothing; count is
// start + what is left, which stays the same total across the client's page loop.
IResult SharePage(HttpContext c, List<Share> all, bool inbox)
{
    int start = int.TryParse(Query(c, "start"), out var s) && s > 0 ? s : 0;
    int size = int.TryParse(Query(c, "count"), out var n) && n > 0 ? n : 10;
    var cursor = Query(c, "cursor");
    all = all.OrderBy(x => x.Time, StringComparer.Ordinal).ToList();
    var rest = cursor == "" ? all.Skip(start).ToList() : all.Where(x => string.CompareOrdinal(x.Time, cursor) > 0).ToList();
    int take = Math.Min(size, rest.Count);
    while (take > 0 && take < rest.Count && rest[take].Time == rest[take - 1].Time) take++;
    return Json(new { count = start + rest.Count, events = rest.Take(take).Select(x => ShareJson(x, inbox)) });
}

Authorization? AuthorizationOf(string zfid, string userId) =>
    store.S.Authorizations.FirstOrDefault(a => a.Zfid == zfid && a.UserId == userId);

// ---- /api/1 --------------------------------------------------------------------------------------

var api = app.MapGroup("/api/1");

api.MapPost("/verify_codes/sign_up", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    var phone = b.Str("phone");
    return Login(c, phone, () =>
    {
        if (!ValidPhone(phone)) return Status(400);
        if (store.UserByPhone(phone) is { IsTemp: false }) return Status(409);
        return IssueCode(c, phone, "signup");
    });
});

api.MapPost("/verify_codes", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    var phone = b.Str("phone");
    return Login(c, phone, () =>
        store.UserByPhone(phone) is { IsTemp: false } ? IssueCode(c, phone, "device") : Status(404));
});

api.MapGet("/verify_codes", (HttpContext c) =>
{
    var phone = PhoneQuery(c, "phone");
    return Login(c, phone, () =>
    {
        if (!CodeMatches(phone, "signup", Query(c, "code"))) return Refused(c, "wrong or expired sign-up code");
        store.CodeFor(phone, "signup")!.Verified = true;
        return NoContent();
    });
});

api.MapPost("/users/sign_up", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    var phone = b.Str("phone");
    return Login(c, phone, () =>
    {
        var existing = store.UserByPhone(phone);
        if (existing is { IsTemp: false }) return Status(400);
        var username = b.Str("username");
        var pwd = b.Str("pwd");
        var deviceId = b.Str("deviceid");
        if (!ValidPhone(phone) || username == "" || !IsSha1(pwd) || deviceId == "") return Status(400);
        if (!CodeMatches(phone, "signup", b.Str("code"))) return Refused(c, "wrong or expired sign-up code");

        var u = existing ?? new User { Id = Signing.NewId(12), Phone = phone };
        u.IsTemp = false;
        u.Username = username;
        u.Pwd = pwd.ToLowerInvariant();
        u.Status = true;
        u.ServiceType = 1;
        u.ServiceDue = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd 00:00:00");
        u.Created = Store.Now();
        store.S.Users[u.Id] = u;
        store.S.Codes.RemoveAll(x => x.Phone == phone && x.Purpose == "signup");
        Trust(u, deviceId, c);
        Bind(c, u, deviceId);
        Console.WriteLine($"[user] {phone} signed up as {u.Id} ({username})");
        if (!u.Pv1Status && u.Pv != "") return Json(new { id = u.Id, username = u.Username, phone = u.Phone, pk = u.Pk, pv = u.Pv });
        return Json(new { id = u.Id, username = u.Username, phone = u.Phone });
    });
});

api.MapPost("/users/sign_in", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    var phone = b.Str("login");
    return Login(c, phone, () =>
    {
        var u = store.UserByPhone(phone);
        if (u == null || u.IsTemp) return Status(404);
        var now = DateTime.UtcNow;
        if (signInFailures.TryGetValue(phone, out var f) && f.Count >= 5 && now < f.First.AddMinutes(15))
            return TooMany(c, (f.First.AddMinutes(15) - now).TotalSeconds);
        if (!SameHex(u.Pwd, b.Str("pwd")))
        {
            signInFailures[phone] = f.Count == 0 || now >= f.First.AddMinutes(15) ? (1, now) : (f.Count + 1, f.First);
            return Status(400);
        }
        var deviceId = b.Str("deviceid");
        if (deviceId == "") return Status(400);
        if (!u.Devices.Any(d => d.DeviceId == deviceId))
        {
            if (!CodeMatches(phone, "device", b.Str("code")))
            {
                Console.WriteLine($"[sign-in] {phone}: new device, a code is needed (POST /api/1/verify_codes)");
                return Status(401);
            }
            store.S.Codes.RemoveAll(x => x.Phone == phone && x.Purpose == "device");
            Trust(u, deviceId, c);
        }
        if (!u.Status) return Status(403);
        signInFailures.Remove(phone);
        Bind(c, u, deviceId);
        Console.WriteLine($"[user] {phone} signed in");
        return Json(UserJson(u, withKeys: true));
    });
});

api.MapGet("/users/info", (HttpContext c) => Dev(c, false, (s, u) => Json(UserJson(u, withKeys: false))));

api.MapPut("/users/pv1", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, false, (s, u) =>
    {
        if (u.Pv1Status) return Status(409);   // a retry must not replace the escrowed key
        if (b.Str("pv") == "" || b.Str("pk") == "") return Status(400);
        u.Pv = b.Str("pv");
        u.Pk = b.Str("pk");
        u.Pv1Status = true;
        return NoContent();
    });
});

api.MapPut("/users/password_pv", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, true, (s, u) =>
    {
        if (!SameHex(u.Pwd, b.Str("old_password"))) return Status(400);
        if (!IsSha1(b.Str("new_password")) || b.Str("pv") == "") return Status(400);
        u.Pwd = b.Str("new_password").ToLowerInvariant();
        u.Pv = b.Str("pv");
        u.Pv1Status = true;
        SignOutOthers(u, s, 406);
        return NoContent();
    });
});

api.MapGet("/users/basic_info", (HttpContext c) => Dev(c, false, (s, u) =>
{
    var phone = PhoneQuery(c, "query");
    var found = store.UserByPhone(phone);
    if (found == null && Query(c, "toInvite") == "1" && ValidPhone(phone))
    {
        var (pk, pv) = Signing.InviteKeys();
        found = new User { Id = Signing.NewId(12), Phone = phone, Username = phone, IsTemp = true, Created = Store.Now(), Pk = pk, Pv = pv };
        store.S.Users[found.Id] = found;
        u.Contacts.Add(found.Id);
        Console.WriteLine($"[user] {u.Phone} invited {phone} (temporary user {found.Id})");
    }
    return found == null || found.Id == u.Id ? Status(404) : Json(BasicUser(found));
}));

api.MapPost("/zcode", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, false, (s, u) =>
    {
        if (u.Zcode != null) return Status(409);
        if (!IsSha1(b.Str("zcode"))) return Status(400);
        u.Zcode = b.Str("zcode").ToLowerInvariant();
        return NoContent();
    });
});

api.MapPut("/zcode", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, false, (s, u) =>
    {
        if (u.Zcode == null || !SameHex(u.Zcode, b.Str("old_zcode"))) return Refused(c, "wrong old passcode");
        if (!IsSha1(b.Str("new_zcode"))) return Status(400);
        u.Zcode = b.Str("new_zcode").ToLowerInvariant();
        SignOutOthers(u, s, 407);
        return NoContent();
    });
});

api.MapGet("/zcode/check", (HttpContext c) => Dev(c, false, (s, u) =>
    u.Zcode != null && SameHex(u.Zcode, Query(c, "zcode")) ? NoContent() : Refused(c, "wrong passcode")));

api.MapPost("/fkeys/backup", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, false, (s, u) =>
    {
        var zfid = b.Str("zfid");
        if (zfid == "" || b.Str("key") == "") return Status(400);
        if (store.S.Files.TryGetValue(zfid, out var old) && old.Owner != u.Id) return Refused(c, "the file id belongs to another user");
        store.S.Files[zfid] = new FileRecord
        {
            Zfid = zfid, Owner = u.Id, Fname = b.Str("fname"), Key = b.Str("key"), Hash = b.Str("hash").ToLowerInvariant(),
            Fsize = b.Long("fsize"), Ftime = b.Str("ftime"), Lfpa = (int)b.Long("lfpa"), Time = Store.Now(),
        };
        return NoContent();
    });
});

api.MapGet("/fkeys", (HttpContext c) => Dev(c, true, (s, u) =>
{
    if (!store.S.Files.TryGetValue(Query(c, "zfid"), out var f)) return Status(404);
    var owner = store.UserById(f.Owner);
    bool isOwner = f.Owner == u.Id;
    string key = "";
    int authoType = 3;
    if (isOwner) { key = f.Key; authoType = 1; }
    else if (Query(c, "cmd") != "authorize")
    {
        var a = AuthorizationOf(f.Zfid, u.Id);
        var share = store.S.Shares.LastOrDefault(x => x.Zfid == f.Zfid && x.To == u.Id && x.State == "OK");
        if (a != null) { key = a.Key; authoType = a.AuthoType; }
        else if (share != null) { key = share.Key; authoType = share.AuthoType; }
    }
    return Json(new
    {
        ownerId = f.Owner, username = owner?.Username ?? "", ext = Store.ExtOf(f.Fname), fsize = f.Fsize,
        key, authoType, hash = f.Hash, isOwner, zfid = f.Zfid, fname = f.Fname,
    });
}));

api.MapGet("/fkeys/by_hash", (HttpContext c) => Dev(c, true, (s, u) =>
{
    var hash = Query(c, "hash");
    var files = store.S.Files.Values.Where(f => SameHex(f.Hash, hash)).ToList();
    var f = files.FirstOrDefault(x => x.Owner == u.Id) ?? files.FirstOrDefault();
    if (f == null) return Status(404);
    bool isOwner = f.Owner == u.Id;
    return Json(new { isOwner, key = isOwner ? f.Key : "", zfid = f.Zfid });
}));

api.MapGet("/authorizations", (HttpContext c) => Dev(c, true, (s, u) =>
{
    if (!store.S.Files.TryGetValue(Query(c, "zfid"), out var f)) return Status(404);
    if (f.Owner != u.Id) return Refused(c, "only the owner lists a file's authorizations");
    var ids = u.Contacts.Concat(store.S.Authorizations.Where(a => a.Zfid == f.Zfid).Select(a => a.UserId)).Distinct();
    var items = new List<Dictionary<string, object?>>();
    foreach (var other in ids.Select(store.UserById))
    {
        if (other == null || other.IsTemp) continue;
        var a = AuthorizationOf(f.Zfid, other.Id);
        var item = new Dictionary<string, object?>
        {
            ["authorized"] = a != null, ["username"] = other.Username, ["phone"] = other.Phone,
            ["id"] = other.Id, ["pk"] = other.Pk, ["authoType"] = a?.AuthoType ?? 3,
        };
        if (a != null) item["time"] = a.Time;
        items.Add(item);
    }
    return Json(new { authorizations = items });
}));

api.MapPost("/authorizations", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, true, (s, u) =>
    {
        if (!store.S.Files.TryGetValue(b.Str("zfid"), out var f)) return Status(404);
        if (f.Owner != u.Id && !store.S.AccessRequests.Any(r => r.Zfid == f.Zfid && r.UserId == u.Id))
        {
            store.S.AccessRequests.Add(new AccessRequest { Zfid = f.Zfid, UserId = u.Id, Time = Store.Now() });
            hub.ToUser(f.Owner, new { type = 107, zfrom = u.Id, zfid = f.Zfid, fname = f.Fname, contact = u.Username, contactId = u.Id, time = Store.Now() });
        }
        return NoContent();
    });
});

api.MapDelete("/authorizations", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, true, (s, u) =>
    {
        var zfid = b.Str("zfid");
        store.S.Authorizations.RemoveAll(a => a.Zfid == zfid && a.UserId == u.Id && a.AuthoType == 2);
        foreach (var x in store.S.Shares.Where(x => x.Zfid == zfid && x.To == u.Id && x.AuthoType == 2 && x.State == "OK"))
            x.State = "READ";
        return NoContent();
    });
});

api.MapPost("/authorize", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, true, (s, u) =>
    {
        if (!store.S.Files.TryGetValue(b.Str("zfid"), out var f)) return Status(404);
        if (f.Owner != u.Id) return Refused(c, "only the owner authorizes a file");
        var friend = store.UserById(b.Str("revid"));
        if (friend == null || friend.IsTemp || friend.Id == u.Id) return Status(404);
        int type = (int)b.Long("authoType");
        if (b.Str("key") == "" || type < 0 || type > 2) return Status(400);
        var a = AuthorizationOf(f.Zfid, friend.Id);
        if (a == null) store.S.Authorizations.Add(a = new Authorization { Zfid = f.Zfid, UserId = friend.Id });
        a.Key = b.Str("key");
        a.AuthoType = type;
        a.Time = Store.Now();
        store.S.AccessRequests.RemoveAll(r => r.Zfid == f.Zfid && r.UserId == friend.Id);
        store.Befriend(u.Id, friend.Id);
        return NoContent();
    });
});

api.MapPut("/deauthorize", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, true, (s, u) =>
    {
        if (!store.S.Files.TryGetValue(b.Str("zfid"), out var f)) return Status(404);
        if (f.Owner != u.Id) return Refused(c, "only the owner revokes an authorization");
        var friendId = b.Str("frndid").ToLowerInvariant();
        store.S.Authorizations.RemoveAll(a => a.Zfid == f.Zfid && a.UserId == friendId && (!b.Bool("snapread") || a.AuthoType == 2));
        return NoContent();
    });
});

api.MapPost("/authentications", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, false, (s, u) =>
    {
        int type = (int)b.Long("type");
        if (type < 201 || type > 204 || b.Str("zfid") == "") return Status(400);
        var approval = new Approval
        {
            Id = Signing.NewId(6), UserId = u.Id, Sid = s.Sid, Zfid = b.Str("zfid"), Fname = b.Str("fname"), Type = type, Time = Store.Now(),
        };
        store.S.Approvals.Add(approval);
        Console.WriteLine($"[approval] {u.Phone} asks to use '{approval.Fname}' (type {type}); approve with:");
        Console.WriteLine($"           curl -X POST {c.Request.Scheme}://{c.Request.Host}/admin/approvals/{approval.Id}");
        return NoContent();
    });
});

api.MapGet("/contacts", (HttpContext c) => Dev(c, false, (s, u) =>
    Json(new
    {
        contacts = u.Contacts.Select(store.UserById).Where(x => x != null)
            .Select(x => new { uid = x!.Id, username = x.Username, phone = x.Phone, pk = x.Pk, isTemp = x.IsTemp }),
    })));

api.MapGet("/uns", (HttpContext c) => Dev(c, false, (s, u) =>
    Json(new { url = $"{(c.Request.IsHttps ? "wss" : "ws")}://{c.Request.Host}/ws" })));

api.MapPost("/secret_shares", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, true, (s, u) =>
    {
        if (!store.S.Files.TryGetValue(b.Str("zfid"), out var f)) return Status(404);
        if (f.Owner != u.Id) return Refused(c, "only the owner shares a file");
        var to = store.UserById(b.Str("revid"));
        if (to == null || to.Id == u.Id) return Status(404);
        int type = (int)b.Long("authoType");
        if (b.Str("key") == "" || type < 0 || type > 2) return Status(400);
        var pairId = b.Str("pairId");
        var share = store.S.Shares.FirstOrDefault(x => x.PairId == pairId && pairId != "" && x.Zfid == f.Zfid && x.To == to.Id && x.State == "OK");
        if (share == null) store.S.Shares.Add(share = new Share { Id = Signing.NewId(12), PairId = pairId, Zfid = f.Zfid, From = u.Id, To = to.Id });
        share.Key = b.Str("key");
        share.AuthoType = type;
        share.Comment = b.Str("comment");
        share.AccessCode = b.Str("accessCode");
        share.CopyRef = b.Str("copyRef");
        share.IsPrivate = b.Bool("isPrivate");
        share.Time = Store.Now();
        share.HasRead = false;
        store.Befriend(u.Id, to.Id);
        var push = ShareJson(share, inbox: true);
        push["type"] = 110;
        hub.ToUser(to.Id, push);
        return NoContent();
    });
});

api.MapDelete("/secret_shares", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, true, (s, u) =>
    {
        var hits = store.S.Shares.Where(x => x.From == u.Id && x.Zfid == b.Str("zfid") && x.PairId == b.Str("pairId") && x.State == "OK").ToList();
        hits.ForEach(x => x.State = "DELETED");
        return hits.Count > 0 ? NoContent() : Status(404);
    });
});

api.MapGet("/secret_shares/history", (HttpContext c) => Dev(c, false, (s, u) =>
{
    var zfid = Query(c, "zfid");
    var history = store.S.Shares.Where(x => x.From == u.Id && x.Zfid == zfid && x.State == "OK")
        .GroupBy(x => x.To).Select(g => g.Last())
        .Select(x => new { contactId = x.To, authoType = x.AuthoType, contact = store.NameOf(x.To), time = x.Time });
    return Json(new { history });
}));

api.MapGet("/secret_shares/desktop/latest", (HttpContext c) => Dev(c, false, (s, u) =>
{
    var byTime = store.S.Shares.OrderBy(x => x.Time, StringComparer.Ordinal).ToList();
    var sent = byTime.LastOrDefault(x => x.From == u.Id && x.State == "OK");
    var outbox = new Dictionary<string, object?>();
    if (sent != null) outbox["event"] = ShareJson(sent, inbox: false);
    var received = byTime.Where(x => x.To == u.Id && x.State == "OK").GroupBy(x => x.From).Select(g =>
    {
        var last = g.Last();
        var from = store.UserById(g.Key);
        return new
        {
            contact = from?.Username ?? g.Key, contactId = g.Key, fname = Store.LktName(store.S.Files.GetValueOrDefault(last.Zfid)?.Fname ?? last.Zfid),
            unread = g.Count(x => !x.HasRead), isTemp = from?.IsTemp ?? false, authoType = last.AuthoType, time = last.Time,
        };
    }).OrderByDescending(e => e.time, StringComparer.Ordinal);
    return Json(new { @out = outbox, @in = new { events = received } });
}));

api.MapGet("/secret_shares/desktop/outbox", (HttpContext c) => Dev(c, false, (s, u) =>
    SharePage(c, store.S.Shares.Where(x => x.From == u.Id).ToList(), inbox: false)));

api.MapGet("/secret_shares/desktop/inbox", (HttpContext c) => Dev(c, false, (s, u) =>
{
    var contactId = Query(c, "contactId").ToLowerInvariant();
    return SharePage(c, store.S.Shares.Where(x => x.To == u.Id && x.From == contactId).ToList(), inbox: true);
}));

api.MapPut("/secret_shares/desktop/set_inbox_read", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, false, (s, u) =>
    {
        var from = b.Str("contactId").ToLowerInvariant();
        foreach (var x in store.S.Shares.Where(x => x.To == u.Id && x.From == from)) x.HasRead = true;
        return NoContent();
    });
});

api.MapGet("/3rd_connections", (HttpContext c) => Dev(c, false, (s, u) =>
    Json(new { connections = u.Connections.Select(kv => new { credentials = kv.Value, vendor = kv.Key }) })));

api.MapPut("/3rd_connections", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, false, (s, u) =>
    {
        // The client cuts the last 64 characters off as the key, so anything shorter is refused.
        if (b.Long("vendor") != 0 || b.Str("credentials").Length <= 64) return Status(400);
        u.Connections[0] = b.Str("credentials");
        hub.ToUser(u.Id, new { type = 701 }, exceptSid: s.Sid);
        return NoContent();
    });
});

api.MapDelete("/3rd_connections", async (HttpContext c) =>
{
    var b = await Body.Read(c.Request);
    return Dev(c, false, (s, u) =>
    {
        if (!u.Connections.Remove((int)b.Long("vendor"))) return Status(404);
        hub.ToUser(u.Id, new { type = 702 }, exceptSid: s.Sid);
        return NoContent();
    });
});

// ---- version, websocket --------------------------------------------------------------------------

app.MapGet("/apps", () =>
{
    lock (store.Gate)
        return Json(store.S.AppVersions.ToDictionary(kv => kv.Key, kv => new { version = kv.Value }));
});

app.Map("/ws", async (HttpContext c) =>
{
    if (!c.WebSockets.IsWebSocketRequest) { c.Response.StatusCode = 400; return; }
    Session? s;
    lock (store.Gate) { s = LiveSession(c); store.Save(); }
    if (s == null) { c.Response.StatusCode = 401; return; }
    using var ws = await c.WebSockets.AcceptWebSocketAsync();
    await hub.Serve(ws, s, c.Request.Headers["x-zz-app-version"]);
});

// ---- admin: what the phone app would do; answered only on the loopback address -------------------

var admin = app.MapGroup("/admin").AddEndpointFilter(async (ctx, next) =>
    ctx.HttpContext.Connection.RemoteIpAddress is { } ip && System.Net.IPAddress.IsLoopback(ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip)
        ? await next(ctx) : Results.StatusCode(403));

admin.MapGet("/approvals", () =>
{
    lock (store.Gate)
        return Json(store.S.Approvals.Where(a => a.State == "pending")
            .Select(a => new { id = a.Id, phone = store.UserById(a.UserId)?.Phone, zfid = a.Zfid, fname = a.Fname, type = a.Type, time = a.Time }));
});

// Approving a device request pushes WS 301..304 {type, zfid} to the session that asked.
admin.MapPost("/approvals/{id}", (string id) =>
{
    lock (store.Gate)
    {
        var a = store.S.Approvals.FirstOrDefault(x => x.Id == id && x.State == "pending");
        if (a == null) return Status(404);
        a.State = "approved";
        var message = new { type = a.Type + 100, zfid = a.Zfid };
        if (hub.IsOnline(a.Sid)) hub.ToSession(a.Sid, message); else hub.ToUser(a.UserId, message);
        store.Save();
        Console.WriteLine($"[approval] {a.Id} approved");
        return NoContent();
    }
});

// Changes the account as the phone app would. Account fields (usekey, service_type, service_due,
// status, username) push WS 501; a new zcode (sha1 of the passcode) pushes WS 407, a new pwd (sha1)
// with its pv pushes WS 406, and those two end the desktop sessions.
admin.MapPut("/users/{phone}", async (HttpContext c, string phone) =>
{
    var b = await Body.Read(c.Request);
    lock (store.Gate)
    {
        var u = store.UserByPhone(phone);
        if (u == null) return Status(404);
        if (b.Has("usekey")) u.UseKey = b.Bool("usekey");
        if (b.Has("status")) u.Status = b.Bool("status");
        if (b.Has("service_type")) u.ServiceType = (int)b.Long("service_type");
        if (b.Has("service_due")) u.ServiceDue = b.Str("service_due");
        if (b.Str("username") != "") u.Username = b.Str("username");
        int type = 501;
        if (IsSha1(b.Str("zcode"))) { u.Zcode = b.Str("zcode").ToLowerInvariant(); type = 407; }
        if (IsSha1(b.Str("pwd")) && b.Str("pv") != "") { u.Pwd = b.Str("pwd").ToLowerInvariant(); u.Pv = b.Str("pv"); type = 406; }
        if (type == 501) hub.ToUser(u.Id, new { type });
        else
            foreach (var s in store.SessionsOf(u.Id))
            {
                hub.ToSession(s.Sid, new { type, time = Store.Now(), model = b.Str("model") is { Length: > 0 } m ? m : "phone" });
                store.S.Sessions.Remove(s.Sid);
            }
        store.Save();
        return Json(UserJson(u, withKeys: false));
    }
});

// The phone takes the account over: WS 405 {model, os} to every desktop session, which then ends.
admin.MapPost("/users/{phone}/kickout", (HttpContext c, string phone) =>
{
    lock (store.Gate)
    {
        var u = store.UserByPhone(phone);
        if (u == null) return Status(404);
        var model = Query(c, "model") is { Length: > 0 } m ? m : "phone";
        var os = Query(c, "os") is { Length: > 0 } o ? o : "android";
        foreach (var s in store.SessionsOf(u.Id))
        {
            hub.ToSession(s.Sid, new { type = 405, model, os, time = Store.Now() });
            store.S.Sessions.Remove(s.Sid);
        }
        store.Save();
        return NoContent();
    }
});

// The phone binds or removes the cloud disk: WS 701 / 702 to every session of the user.
admin.MapPut("/users/{phone}/3rd_connections", async (HttpContext c, string phone) =>
{
    var b = await Body.Read(c.Request);
    lock (store.Gate)
    {
        var u = store.UserByPhone(phone);
        if (u == null) return Status(404);
        if (b.Str("credentials").Length <= 64) return Status(400);
        u.Connections[0] = b.Str("credentials");
        store.Save();
        hub.ToUser(u.Id, new { type = 701 });
        return NoContent();
    }
});

admin.MapDelete("/users/{phone}/3rd_connections", (string phone) =>
{
    lock (store.Gate)
    {
        var u = store.UserByPhone(phone);
        if (u == null || !u.Connections.Remove(0)) return Status(404);
        store.Save();
        hub.ToUser(u.Id, new { type = 702 });
        return NoContent();
    }
});

VDisk.Map(app, store, cfg, Json);

app.Run();

// ---- settings and request bodies -----------------------------------------------------------------

/// <summary>Settings, from the command line (--Locket:StateFile=...) or the environment (Locket__StateFile=...).</summary>
public sealed record Settings(string StateFile, bool CheckSignature, int SessionDays, string PhoneCodeIv,
                              string DiskAppKey, string DiskAppSecret, int DiskTokenHours, long DiskQuota)
{
    public static Settings From(IConfiguration c, string contentRoot) => new(
        Path.GetFullPath(Path.Combine(contentRoot, c["Locket:StateFile"] ?? "locket-state.json")),
        !string.Equals(c["Locket:CheckRequestSignature"], "false", StringComparison.OrdinalIgnoreCase),
        int.TryParse(c["Locket:SessionDays"], out var days) ? days : 30,
        c["Locket:PhoneCodeIv"] ?? "LOCKetPhoneCode",
        c["VDisk:AppKey"] ?? "locket-client",
        c["VDisk:AppSecret"] ?? "locket-secret",
        int.TryParse(c["VDisk:TokenHours"], out var hours) ? hours : 24,
        long.TryParse(c["VDisk:QuotaBytes"], out var quota) ? quota : 5L * 1024 * 1024 * 1024);
}

/// <summary>A JSON object body (as the client's Newtonsoft dictionaries) or a form body, read as flat values.</summary>
public sealed class Body
{
    readonly Dictionary<string, string?> values = new();

    public static async Task<Body> Read(HttpRequest r)
    {
        var body = new Body();
        if (r.HasFormContentType)
        {
            var form = await r.ReadFormAsync();
            foreach (var kv in form) body.values[kv.Key] = kv.Value.ToString();
            return body;
        }
        var text = await new StreamReader(r.Body).ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text)) return body;
        try
        {
            using var doc = JsonDocument.Parse(text);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) return body;
            foreach (var p in doc.RootElement.EnumerateObject())
                body.values[p.Name] = p.Value.ValueKind switch
                {
                    JsonValueKind.String => p.Value.GetString(),
                    JsonValueKind.Null => null,
                    JsonValueKind.True => "true",
                    JsonValueKind.False => "false",
                    _ => p.Value.GetRawText(),
                };
        }
        catch (JsonException) { }
        return body;
    }

    public bool Has(string key) => values.ContainsKey(key);
    public string Str(string key) => values.TryGetValue(key, out var v) ? (v ?? "").Trim() : "";
    public long Long(string key) => long.TryParse(Str(key), out var n) ? n : double.TryParse(Str(key), out var d) ? (long)d : -1;
    public bool Bool(string key) => Str(key).ToLowerInvariant() is "true" or "1";
}
