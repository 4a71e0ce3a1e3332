// Stands in for the LOCKet program's server: the cloud-disk (VDisk) calls sharing makes, an OAuth2
// authorize page and token, account info, upload, private access code + copy reference, the download
// link and the download itself. The client reaches them through its VDISK_URL_* constants:
//   VDISK_URL_AUTHORIZE        = <server>/vdisk/oauth2/authorize
//   VDISK_URL_ACCTOKEN         = <server>/vdisk/oauth2/access_token
//   VDISK_URL_USER_INFO        = <server>/vdisk/account/info
//   VDISK_URL_UPLOAD           = <server>/vdisk/files_put/          (the file name is appended)
//   VDISK_URL_PRIVATE_ACCCODE  = <server>/vdisk/access_code
//   VDISK_URL_PRIVATE_URL      = <server>/vdisk/media
//   VDISK_URL_SHARE            = <server>/vdisk/shares
//   LKT_VDISK_APPURL           = <server>/vdisk/callback
// VDISK_URL_GET_FILE_INFO and VDISK_URL_COPYREF belong to calls the client never makes, and are not served.
using System.Net;
using System.Security.Cryptography;

namespace LocketServer;

/// <summary>
/// Serves the disk calls from the store.S.Disk tables, holding store.Gate around each use of them
/// and calling store.Save after a change. Posting an account name to the authorize page makes that
/// account if needed and redirects with a ten-minute code; access_token takes that code, or a
/// refresh token, out of its table and issues a new access token and 90-day refresh token. Uploads
/// keep bytes as blob files under store.BlobDir with one DiskFile per account and path; access_code
/// gives a file one DiskLink, found again by copy reference in media, shares and download.
/// </summary>
public static class VDisk
{
    public static void Map(WebApplication app, Store store, Settings cfg, Func<object, int, IResult> json)
    {
        var disk = store.S.Disk;
        var g = app.MapGroup("/vdisk");

        IResult Error(HttpContext c, int status, int detail, string error) =>
            json(new { error, error_code = status, error_detail_code = detail, request = c.Request.Path.Value }, status);

        string BaseUrl(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";

        static async Task<Func<string, string>> Params(HttpRequest r)
        {
            var body = await Body.Read(r);
            return key => body.Has(key) ? body.Str(key) : r.Query[key].ToString().Trim();
        }

        string? BadClient(string clientId, string redirectUri)
        {
            if (clientId != cfg.DiskAppKey) return "unknown client_id";
            if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out var uri) || uri.AbsolutePath != "/vdisk/callback")
                return "redirect_uri is not the registered callback (<server>/vdisk/callback)";
            return null;
        }

        // Must be called under store.Gate.
        (DiskGrant? Grant, IResult? Error) Token(HttpContext c, string token)
        {
            if (!disk.Tokens.TryGetValue(token, out var grant)) return (null, Error(c, 401, 40101, "invalid_access_token"));
            if (grant.Expires < DateTime.UtcNow) return (null, Error(c, 401, 40102, "expired_token"));
            return (grant, null);
        }

        object IssueTokens(string accountId, string clientId, string redirectUri)
        {
            var now = DateTime.UtcNow;
            foreach (var k in disk.Tokens.Where(t => t.Value.Expires < now).Select(t => t.Key).ToList()) disk.Tokens.Remove(k);
            var access = Signing.NewId();
            var refresh = Signing.NewId();
            disk.Tokens[access] = new DiskGrant { AccountId = accountId, ClientId = clientId, RedirectUri = redirectUri, Expires = now.AddHours(cfg.DiskTokenHours) };
            disk.RefreshTokens[refresh] = new DiskGrant { AccountId = accountId, ClientId = clientId, RedirectUri = redirectUri, Expires = now.AddDays(90) };
            int seconds = cfg.DiskTokenHours * 3600;
            return new { access_token = access, refresh_token = refresh, expires_in = seconds, time_left = seconds, uid = accountId };
        }

        string BlobPath(string blob) => Path.Combine(store.BlobDir, blob);

        object Meta(DiskFile f) => new { path = f.Path, bytes = f.Size, size = f.Size, sha1 = f.Sha1, root = "basic", is_dir = false, modified = f.Modified };

        // The authorize page: the person names the disk account to allow, and is sent back to
        // redirect_uri with a one-time code.
        g.MapGet("/oauth2/authorize", (HttpContext c) =>
        {
            var clientId = c.Request.Query["client_id"].ToString();
            var redirectUri = c.Request.Query["redirect_uri"].ToString();
            var bad = BadClient(clientId, redirectUri);
            if (bad != null) return Results.Content($"<p>{WebUtility.HtmlEncode(bad)}</p>", "text/html; charset=utf-8", null, 400);
            var page = $"""
                <!DOCTYPE html>
                <html><head><meta charset="utf-8"><title>Cloud disk authorization</title></head>
                <body style="font-family:sans-serif">
                <h3>Allow LOCKet to use your cloud disk</h3>
                <form method="post">
                  <input type="hidden" name="client_id" value="{WebUtility.HtmlEncode(clientId)}">
                  <input type="hidden" name="redirect_uri" value="{WebUtility.HtmlEncode(redirectUri)}">
                  <label>Disk account <input name="account" autofocus required></label>
                  <button type="submit">Authorize</button>
                </form>
                </body></html>
                """;
            return Results.Content(page, "text/html; charset=utf-8");
        });

        g.MapPost("/oauth2/authorize", async (HttpContext c) =>
        {
            var p = await Params(c.Request);
            var clientId = p("client_id");
            var redirectUri = p("redirect_uri");
            var name = p("account");
            var bad = BadClient(clientId, redirectUri) ?? (name == "" ? "a disk account name is needed" : null);
            if (bad != null) return Results.Content($"<p>{WebUtility.HtmlEncode(bad)}</p>", "text/html; charset=utf-8", null, 400);
            string code;
            lock (store.Gate)
            {
                var account = disk.Accounts.Values.FirstOrDefault(a => a.Name == name);
                if (account == null)
                {
                    account = new DiskAccount { Id = Signing.Digits(10), Name = name };
                    disk.Accounts[account.Id] = account;
                }
                foreach (var k in disk.Codes.Where(x => x.Value.Expires < DateTime.UtcNow).Select(x => x.Key).ToList()) disk.Codes.Remove(k);
                code = Signing.NewId();
                disk.Codes[code] = new DiskGrant { AccountId = account.Id, ClientId = clientId, RedirectUri = redirectUri, Expires = DateTime.UtcNow.AddMinutes(10) };
                store.Save();
            }
            return Results.Redirect(redirectUri + (redirectUri.Contains('?') ? "&" : "?") + "code=" + code);
        });

        g.MapGet("/callback", (HttpContext c) =>
            Results.Content($"<p>Authorization code: {WebUtility.HtmlEncode(c.Request.Query["code"].ToString())}</p><p>You may close this window.</p>",
                            "text/html; charset=utf-8"));

        // grant_type=authorization_code (code) or refresh_token (refresh_token).
        g.MapPost("/oauth2/access_token", async (HttpContext c) =>
        {
            var p = await Params(c.Request);
            var clientId = p("client_id");
            if (clientId != cfg.DiskAppKey || p("client_secret") != cfg.DiskAppSecret) return Error(c, 401, 40101, "invalid_client");
            lock (store.Gate)
            {
                DiskGrant? grant;
                switch (p("grant_type"))
                {
                    case "authorization_code":
                        if (!disk.Codes.Remove(p("code"), out grant) || grant.Expires < DateTime.UtcNow
                            || grant.ClientId != clientId || grant.RedirectUri != p("redirect_uri"))
                            return Error(c, 400, 40001, "invalid_grant");
                        break;
                    case "refresh_token":
                        if (!disk.RefreshTokens.Remove(p("refresh_token"), out grant) || grant.Expires < DateTime.UtcNow || grant.ClientId != clientId)
                            return Error(c, 400, 40001, "invalid_grant");
                        break;
                    default:
                        return Error(c, 400, 40001, "unsupported_grant_type");
                }
                var tokens = IssueTokens(grant.AccountId, clientId, grant.RedirectUri);
                store.Save();
                return json(tokens, 200);
            }
        });

        g.MapGet("/account/info", (HttpContext c) =>
        {
            lock (store.Gate)
            {
                var (grant, error) = Token(c, c.Request.Query["access_token"].ToString());
                if (error != null) return error;
                var account = disk.Accounts[grant!.AccountId];
                long used = disk.Files.Where(f => f.AccountId == account.Id).Sum(f => f.Size);
                return json(new { uid = account.Id, user_name = account.Name, quota_info = new { quota = cfg.DiskQuota, consumed = used } }, 200);
            }
        });

        // WebClient.UploadFile sends PUT multipart/form-data; a raw body is taken as well.
        g.MapMethods("/files_put/{**name}", new[] { "PUT", "POST" }, async (HttpContext c, string? name) =>
        {
            name = Path.GetFileName(name ?? "");
            byte[] content;
            if (c.Request.ContentType?.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) == true)
            {
                var form = await c.Request.ReadFormAsync();
                var file = form.Files.FirstOrDefault();
                if (file == null) return Error(c, 400, 40001, "no file in the request");
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                content = ms.ToArray();
                if (name == "") name = Path.GetFileName(file.FileName);
            }
            else
            {
                using var ms = new MemoryStream();
                await c.Request.Body.CopyToAsync(ms);
                content = ms.ToArray();
            }
            if (name == "" || name == "." || name == "..") return Error(c, 400, 40002, "bad path");
            var sha1 = Convert.ToHexStringLower(SHA1.HashData(content));
            var q = c.Request.Query;
            if (q["sha1"].ToString() is { Length: > 0 } claimed && !claimed.Equals(sha1, StringComparison.OrdinalIgnoreCase))
                return Error(c, 400, 40001, "sha1 does not match the content");
            if (q["size"].ToString() is { Length: > 0 } size && size != content.Length.ToString())
                return Error(c, 400, 40001, "size does not match the content");

            lock (store.Gate)
            {
                var (grant, error) = Token(c, q["access_token"].ToString());
                if (error != null) return error;
                var accountId = grant!.AccountId;
                var path = "/" + name;
                var existing = disk.Files.FirstOrDefault(f => f.AccountId == accountId && f.Path == path);
                bool overwrite = q["overwrite"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase);
                if (existing != null && existing.Sha1 == sha1) return json(Meta(existing), 200);
                if (existing != null && !overwrite)
                {
                    var stem = Path.GetFileNameWithoutExtension(name);
                    var ext = Path.GetExtension(name);
                    for (int i = 1; disk.Files.Any(f => f.AccountId == accountId && f.Path == path); i++) path = $"/{stem}({i}){ext}";
                    existing = null;
                }
                long used = disk.Files.Where(f => f.AccountId == accountId && f != existing).Sum(f => f.Size);
                if (used + content.Length > cfg.DiskQuota) return Error(c, 507, 50701, "insufficient storage");
                Directory.CreateDirectory(store.BlobDir);
                if (existing == null)
                {
                    existing = new DiskFile { AccountId = accountId, Path = path, Blob = Signing.NewId() };
                    disk.Files.Add(existing);
                }
                File.WriteAllBytes(BlobPath(existing.Blob), content);
                existing.Size = content.Length;
                existing.Sha1 = sha1;
                existing.Modified = Store.Now();
                store.Save();
                return json(Meta(existing), 200);
            }
        });

        // A private share of one file: an access code and a copy reference, reused for the same file.
        g.MapPost("/access_code", async (HttpContext c) =>
        {
            var p = await Params(c.Request);
            lock (store.Gate)
            {
                var (grant, error) = Token(c, p("access_token"));
                if (error != null) return error;
                var path = p("path").StartsWith('/') ? p("path") : "/" + p("path");
                if (!disk.Files.Any(f => f.AccountId == grant!.AccountId && f.Path == path)) return Error(c, 404, 40403, "file does not exist");
                var link = disk.Links.FirstOrDefault(l => l.AccountId == grant!.AccountId && l.Path == path);
                if (link == null)
                {
                    link = new DiskLink { CopyRef = Signing.Letters(12), AccessCode = Signing.Letters(4), AccountId = grant!.AccountId, Path = path };
                    disk.Links.Add(link);
                    store.Save();
                }
                return json(new { access_code = link.AccessCode, copy_ref = link.CopyRef, path = link.Path }, 200);
            }
        });

        // The download link of a private share; anyone holding copy_ref and access_code may ask.
        g.MapGet("/media", (HttpContext c) =>
        {
            var q = c.Request.Query;
            if (q["app_key"].ToString() != cfg.DiskAppKey) return Error(c, 403, 40301, "unknown app_key");
            lock (store.Gate)
            {
                var link = disk.Links.FirstOrDefault(l => l.CopyRef == q["from_copy_ref"].ToString());
                if (link == null) return Error(c, 404, 40403, "no such copy_ref");
                if (link.AccessCode != q["access_code"].ToString()) return Error(c, 403, 40301, "wrong access_code");
                return LinkAnswer(c, link);
            }
        });

        // The download link of a share for a signed-in disk user.
        g.MapGet("/shares", (HttpContext c) =>
        {
            lock (store.Gate)
            {
                var (_, error) = Token(c, c.Request.Query["access_token"].ToString());
                if (error != null) return error;
                var link = disk.Links.FirstOrDefault(l => l.CopyRef == c.Request.Query["from_copy_ref"].ToString());
                return link == null ? Error(c, 404, 40403, "no such copy_ref") : LinkAnswer(c, link);
            }
        });

        IResult LinkAnswer(HttpContext c, DiskLink link)
        {
            var f = disk.Files.FirstOrDefault(x => x.AccountId == link.AccountId && x.Path == link.Path);
            if (f == null) return Error(c, 404, 40403, "file does not exist");
            var url = $"{BaseUrl(c)}/vdisk/download/{link.CopyRef}?access_code={link.AccessCode}";
            return json(new { url, name = Path.GetFileName(f.Path), bytes = f.Size, sha1 = f.Sha1 }, 200);
        }

        g.MapGet("/download/{copyRef}", (HttpContext c, string copyRef) =>
        {
            string file, name;
            lock (store.Gate)
            {
                var link = disk.Links.FirstOrDefault(l => l.CopyRef == copyRef);
                if (link == null || link.AccessCode != c.Request.Query["access_code"].ToString()) return Error(c, 404, 40403, "no such file");
                var f = disk.Files.FirstOrDefault(x => x.AccountId == link.AccountId && x.Path == link.Path);
                if (f == null || !File.Exists(BlobPath(f.Blob))) return Error(c, 404, 40403, "file does not exist");
                file = BlobPath(f.Blob);
                name = Path.GetFileName(f.Path);
            }
            return Results.File(file, "application/octet-stream", name);
        });
    }
}
