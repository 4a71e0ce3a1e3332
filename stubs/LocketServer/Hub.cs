// Stands in for the LOCKet program's server: the websocket registry and the pushes sent to desktop clients.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace LocketServer;

public sealed class Hub
{
    sealed record Conn(string Sid, string UserId, bool Encrypt, SemaphoreSlim Gate);

    readonly ConcurrentDictionary<WebSocket, Conn> conns = new();
    readonly JsonSerializerOptions json;

    public Hub(JsonSerializerOptions json) => this.json = json;

    /// <summary>Keeps an accepted socket registered until the client closes it. The client never sends data.</summary>
    public async Task Serve(WebSocket ws, Session s, string? appVersion)
    {
        var conn = new Conn(s.Sid, s.UserId, Signing.WantsEncryptedFrames(appVersion), new SemaphoreSlim(1, 1));
        conns[ws] = conn;
        Console.WriteLine($"[ws] open  user={s.UserId} sid={s.Sid[..8]}… encrypted={conn.Encrypt}");
        var buffer = new byte[1024];
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
            }
        }
        catch (WebSocketException) { }
        finally
        {
            conns.TryRemove(ws, out _);
            Console.WriteLine($"[ws] close user={s.UserId} sid={s.Sid[..8]}…");
        }
    }

    public void ToSession(string sid, object message)
    {
        foreach (var (ws, c) in conns)
            if (c.Sid == sid) Send(ws, c, message);
    }

    public void ToUser(string userId, object message, string? exceptSid = null)
    {
        foreach (var (ws, c) in conns)
            if (c.UserId == userId && c.Sid != exceptSid) Send(ws, c, message);
    }

    public bool IsOnline(string sid) => conns.Values.Any(c => c.Sid == sid);

    void Send(WebSocket ws, Conn c, object message)
    {
        var text = JsonSerializer.Serialize(message, json);
        Console.WriteLine($"[ws] push  user={c.UserId} {text}");
        if (c.Encrypt) text = Signing.WsEncrypt(text, c.UserId);
        _ = Task.Run(async () =>
        {
            await c.Gate.WaitAsync();
            try { await ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { conns.TryRemove(ws, out _); }
            finally { c.Gate.Release(); }
        });
    }
}
