// Stands in for the LOCKet program's server: everything it keeps, saved as one JSON file beside it.
using System.Text.Json;

namespace LocketServer;

public sealed class User
{
    public string Id { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Username { get; set; } = "";
    public string Pwd { get; set; } = "";            // lower-hex sha1 of the password, as the client sends it
    public string Pk { get; set; } = "";
    public string Pv { get; set; } = "";             // password-wrapped private key, opaque; an invited user's key pair (Signing.InviteKeys) while pv1_status is false
    public bool Pv1Status { get; set; }
    public string? Zcode { get; set; }               // sha1 of the passcode, null until one is created
    public bool Status { get; set; } = true;
    public int ServiceType { get; set; } = 1;
    public string ServiceDue { get; set; } = "";
    public bool UseKey { get; set; }
    public bool IsTemp { get; set; }
    public string Created { get; set; } = "";
    public List<Device> Devices { get; set; } = new();
    public List<string> Contacts { get; set; } = new();
    public Dictionary<int, string> Connections { get; set; } = new();   // vendor -> credentials blob
}

public sealed class Device
{
    public string DeviceId { get; set; } = "";
    public string Model { get; set; } = "";
    public string Os { get; set; } = "";
    public string Added { get; set; } = "";
}

public sealed class Session
{
    public string Sid { get; set; } = "";
    public string UserId { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public string Model { get; set; } = "";
    public string Os { get; set; } = "";
    public string Kind { get; set; } = "desktop";
    public DateTime Created { get; set; }
    public DateTime LastSeen { get; set; }
}

public sealed class PhoneCode
{
    public string Phone { get; set; } = "";
    public string Purpose { get; set; } = "";        // "signup" or "device"
    public string Code { get; set; } = "";
    public DateTime SentAt { get; set; }
    public DateTime Expires { get; set; }
    public int Attempts { get; set; }
    public bool Verified { get; set; }
}

public sealed class FileRecord
{
    public string Zfid { get; set; } = "";
    public string Owner { get; set; } = "";
    public string Fname { get; set; } = "";
    public string Key { get; set; } = "";
    public string Hash { get; set; } = "";
    public long Fsize { get; set; }
    public string Ftime { get; set; } = "";
    public int Lfpa { get; set; }
    public string Time { get; set; } = "";
}

public sealed class Authorization
{
    public string Zfid { get; set; } = "";
    public string UserId { get; set; } = "";
    public string Key { get; set; } = "";
    public int AuthoType { get; set; }
    public string Time { get; set; } = "";
}

public sealed class AccessRequest
{
    public string Zfid { get; set; } = "";
    public string UserId { get; set; } = "";
    public string Time { get; set; } = "";
}

public sealed class Approval
{
    public string Id { get; set; } = "";
    public string UserId { get; set; } = "";
    public string Sid { get; set; } = "";
    public string Zfid { get; set; } = "";
    public string Fname { get; set; } = "";
    public int Type { get; set; }
    public string State { get; set; } = "pending";
    public string Time { get; set; } = "";
}

public sealed class Share
{
    public string Id { get; set; } = "";
    public string PairId { get; set; } = "";
    public string Zfid { get; set; } = "";
    public string From { get; set; } = "";
    public string To { get; set; } = "";
    public string Key { get; set; } = "";
    public int AuthoType { get; set; }
    public string Comment { get; set; } = "";
    public string AccessCode { get; set; } = "";
    public string CopyRef { get; set; } = "";
    public bool IsPrivate { get; set; }
    public string Time { get; set; } = "";
    public string State { get; set; } = "OK";
    public bool HasRead { get; set; }
}

public sealed class DiskAccount
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}

public sealed class DiskGrant
{
    public string AccountId { get; set; } = "";
    public string ClientId { get; set; } = "";
    public string RedirectUri { get; set; } = "";
    public DateTime Expires { get; set; }
}

public sealed class DiskFile
{
    public string AccountId { get; set; } = "";
    public string Path { get; set; } = "";
    public string Blob { get; set; } = "";
    public long Size { get; set; }
    public string Sha1 { get; set; } = "";
    public string Modified { get; set; } = "";
}

public sealed class DiskLink
{
    public string CopyRef { get; set; } = "";
    public string AccessCode { get; set; } = "";
    public string AccountId { get; set; } = "";
    public string Path { get; set; } = "";
}

public sealed class DiskState
{
    public Dictionary<string, DiskAccount> Accounts { get; set; } = new();
    public Dictionary<string, DiskGrant> Codes { get; set; } = new();          // authorization code -> grant
    public Dictionary<string, DiskGrant> Tokens { get; set; } = new();         // access token -> grant
    public Dictionary<string, DiskGrant> RefreshTokens { get; set; } = new();
    public List<DiskFile> Files { get; set; } = new();
    public List<DiskLink> Links { get; set; } = new();
}

public sealed class State
{
    public Dictionary<string, User> Users { get; set; } = new();
    public Dictionary<string, Session> Sessions { get; set; } = new();
    public List<PhoneCode> Codes { get; set; } = new();
    public Dictionary<string, FileRecord> Files { get; set; } = new();
    public List<Authorization> Authorizations { get; set; } = new();
    public List<AccessRequest> AccessRequests { get; set; } = new();
    public List<Approval> Approvals { get; set; } = new();
    public List<Share> Shares { get; set; } = new();
    public Dictionary<string, string> AppVersions { get; set; } = new();
    public DiskState Disk { get; set; } = new();
}

public sealed class Store
{
    static readonly JsonSerializerOptions FileJson = new() { WriteIndented = true };

    public object Gate { get; } = new();
    public State S { get; private set; } = new();
    public string FilePath { get; }
    public string BlobDir { get; }

    public Store(string filePath)
    {
        FilePath = System.IO.Path.GetFullPath(filePath);
        BlobDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FilePath)!, "vdisk-data");
        if (File.Exists(FilePath))
            S = JsonSerializer.Deserialize<State>(File.ReadAllText(FilePath)) ?? new State();
    }

    public void Save()
    {
        var tmp = FilePath + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(S, FileJson));
        File.Move(tmp, FilePath, true);
    }

    public static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    public User? UserByPhone(string phone) =>
        S.Users.Values.FirstOrDefault(u => u.Phone == phone);

    public User? UserById(string id) =>
        S.Users.TryGetValue(id.ToLowerInvariant(), out var u) ? u : null;

    public string NameOf(string userId) => UserById(userId)?.Username ?? "";

    public void Befriend(string a, string b)
    {
        if (a == b) return;
        var ua = UserById(a);
        var ub = UserById(b);
        if (ua != null && !ua.Contacts.Contains(b)) ua.Contacts.Add(b);
        if (ub != null && !ub.Contacts.Contains(a)) ub.Contacts.Add(a);
    }

    public IEnumerable<Session> SessionsOf(string userId) =>
        S.Sessions.Values.Where(s => s.UserId == userId).ToList();

    public PhoneCode? CodeFor(string phone, string purpose) =>
        S.Codes.FirstOrDefault(c => c.Phone == phone && c.Purpose == purpose);

    /// <summary>The file name as a share shows it: the encrypted name, ending in .lkt.</summary>
    public static string LktName(string fname) =>
        fname.EndsWith(".lkt", StringComparison.OrdinalIgnoreCase) ? fname : fname + ".lkt";

    /// <summary>The original extension, without the dot and without a trailing .lkt.</summary>
    public static string ExtOf(string fname)
    {
        var plain = fname.EndsWith(".lkt", StringComparison.OrdinalIgnoreCase) ? fname[..^4] : fname;
        return System.IO.Path.GetExtension(plain).TrimStart('.');
    }
}
