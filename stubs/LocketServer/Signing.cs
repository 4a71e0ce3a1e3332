// Stands in for the LOCKet program's server: the hashes, request and response signatures and the websocket cipher.
using System.Security.Cryptography;
using System.Text;

namespace LocketServer;

public static class Signing
{
    /// <summary>lower-hex SHA1 of the ASCII bytes, as the client's GetStrSHA1 computes it.</summary>
    public static string Sha1(string text) =>
        Convert.ToHexStringLower(SHA1.HashData(Encoding.ASCII.GetBytes(text)));

    public static string HmacSha1(string key, string data) =>
        Convert.ToHexStringLower(HMACSHA1.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data)));

    public static string NewId(int bytes = 16) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(bytes));

    public static string Digits(int n)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < n; i++) sb.Append((char)('0' + RandomNumberGenerator.GetInt32(10)));
        return sb.ToString();
    }

    public static string Letters(int n)
    {
        const string abc = "abcdefghijkmnpqrstuvwxyz23456789";
        var sb = new StringBuilder();
        for (int i = 0; i < n; i++) sb.Append(abc[RandomNumberGenerator.GetInt32(abc.Length)]);
        return sb.ToString();
    }

    /// <summary>
    /// Response signature: HMAC-SHA1 over "METHOD\nSTATUS\nX-Response-ID\npath" keyed with
    /// lower-hex SHA1(id + id).
    /// </summary>
    public static string Response(string method, int status, string responseId, string path) =>
        HmacSha1(Sha1(responseId + responseId), method + "\n" + status + "\n" + responseId + "\n" + path.ToLowerInvariant());

    /// <summary>
    /// Request signature. Login requests: "METHOD\nDate\npath" keyed with the phone.
    /// Others: "METHOD\nDate\n" + the x-zz- headers + path, keyed with the session's deviceid.
    /// </summary>
    public static bool RequestOk(HttpRequest r, string key, bool login)
    {
        var auth = r.Headers.Authorization.ToString();
        if (!auth.StartsWith("LOCKet", StringComparison.Ordinal)) return false;
        var given = auth["LOCKet".Length..].Trim().ToLowerInvariant();
        var date = r.Headers.Date.ToString();
        var xzz = new StringBuilder();
        if (!login)
            foreach (var h in r.Headers.Where(h => h.Key.StartsWith("x-zz-", StringComparison.OrdinalIgnoreCase))
                                       .OrderBy(h => h.Key.ToLowerInvariant(), StringComparer.Ordinal))
                xzz.Append(h.Key.Trim().ToLowerInvariant()).Append(':').Append(h.Value.ToString().Trim().ToLowerInvariant()).Append('\n');
        var path = (r.PathBase + r.Path).Value!.ToLowerInvariant();
        var expected = HmacSha1(key, r.Method + "\n" + date + "\n" + xzz + path);
        return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(given), Encoding.ASCII.GetBytes(expected));
    }

    /// <summary>
    /// Websocket frame for clients above version 1.0.6: hex of AES-256-CBC (PKCS#7) over the UTF-8 JSON,
    /// key = ASCII of the first 32 chars of lower-hex SHA1(UserID + UserID), IV = ASCII "FEDCBA9876543210".
    /// </summary>
    public static string WsEncrypt(string json, string userId)
    {
        using var aes = Aes.Create();
        aes.Key = Encoding.ASCII.GetBytes(Sha1(userId + userId)[..32]);
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(json), Encoding.ASCII.GetBytes("FEDCBA9876543210"), PaddingMode.PKCS7);
        return Convert.ToHexStringLower(cipher);
    }

    /// <summary>
    /// An invited user's RSA-1024 key pair, held until the user signs up. Pk: upper-hex PKCS#1 RSAPublicKey
    /// DER. Pv: hex of AES-256-CBC (PKCS#7) over the PKCS#1 RSAPrivateKey DER, IV = ASCII "FEDCBA9876543210",
    /// followed by the hex of the random 32-byte key.
    /// </summary>
    public static (string Pk, string Pv) InviteKeys()
    {
        using var rsa = RSA.Create(1024);
        using var aes = Aes.Create();
        aes.Key = RandomNumberGenerator.GetBytes(32);
        var der = rsa.ExportRSAPrivateKey();
        var cipher = aes.EncryptCbc(der, Encoding.ASCII.GetBytes("FEDCBA9876543210"), PaddingMode.PKCS7);
        CryptographicOperations.ZeroMemory(der);
        return (Convert.ToHexString(rsa.ExportRSAPublicKey()), Convert.ToHexString(cipher) + Convert.ToHexString(aes.Key));
    }

    /// <summary>True when the client's version (e.g. "1.4.3") wants encrypted websocket frames.</summary>
    public static bool WantsEncryptedFrames(string? version) =>
        !int.TryParse((version ?? "").Replace(".", ""), out var v) || v > 106;
}
