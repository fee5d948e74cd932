// Stand-in for the game's server (the real one can't be had here), not the server's code.
// A bare RFC 6455 WebSocket server on 127.0.0.1 (`mono GameServer.exe PORT [FILE]`, PORT 0 picks a
// free one). It answers `hello` with `welcome`, prints every message it receives as one line on
// standard output, and sends every JSON line read from standard input (to every client) or from
// FILE (to each client after its welcome). It grants nothing by itself and has no other answers.
// Status lines that are not JSON: `listening PORT`, `connected`, `disconnected`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer;

static class Program
{
    const string KeepAliveMsg = "{\"t\":\"ping\"}";   // no such type in the client: dropped silently
    static readonly List<Client> Clients = new();
    static readonly Dictionary<string, Player> Players = new();
    static readonly Random Rng = new();
    static TextWriter _out;
    static string _file;

    sealed class Player { public int Id; public string Code, Name; }

    static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("usage: mono GameServer.exe PORT [FILE]");
            return 2;
        }
        _file = args.Length > 1 ? args[1] : null;
        _out = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Print("listening " + ((IPEndPoint)listener.LocalEndpoint).Port);
        new Thread(ReadStdin) { IsBackground = true }.Start();
        new Thread(KeepAlive) { IsBackground = true }.Start();
        while (true)
        {
            var tcp = listener.AcceptTcpClient();
            new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
        }
    }

    static void Print(string line)
    {
        lock (_out) _out.WriteLine(line);
    }

    static bool Wanted(string line) => line.Trim().Length > 0 && !line.TrimStart().StartsWith("#");

    static void Broadcast(string text)
    {
        Client[] all;
        lock (Clients) all = Clients.ToArray();
        foreach (var c in all) c.SendText(text);
    }

    static void ReadStdin()
    {
        var reader = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
        string line;
        while ((line = reader.ReadLine()) != null)
            if (Wanted(line)) Broadcast(line.Trim());
    }

    // The client counts only data messages as heard (pings are answered inside ClientWebSocket and
    // never reach its ReceiveAsync), and drops the link after 15 s of silence.
    static void KeepAlive()
    {
        while (true)
        {
            Thread.Sleep(5000);
            Broadcast(KeepAliveMsg);
        }
    }

    static void Serve(TcpClient tcp)
    {
        Client c = null;
        try
        {
            tcp.NoDelay = true;
            var stream = tcp.GetStream();
            if (!Handshake(stream)) return;
            c = new Client(stream);
            lock (Clients) Clients.Add(c);
            Print("connected");
            var message = new MemoryStream();
            while (true)
            {
                ReadFrame(stream, out var fin, out var op, out var payload);
                if (op == 8)
                {
                    // Echo the status code, as RFC 6455 asks, then hang up.
                    c.Send(8, payload.Length >= 2 ? new[] { payload[0], payload[1] } : new byte[0]);
                    break;
                }
                if (op == 9) { c.Send(10, payload); continue; }
                if (op == 10) continue;
                message.Write(payload, 0, payload.Length);   // text, binary or continuation
                if (!fin) continue;
                var text = Encoding.UTF8.GetString(message.ToArray());
                message.SetLength(0);
                OnMessage(c, text);
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
        finally
        {
            if (c != null)
            {
                lock (Clients) Clients.Remove(c);
                Print("disconnected");
            }
            tcp.Close();
        }
    }

    static bool Handshake(Stream s)
    {
        var head = new StringBuilder();
        while (head.Length < 4 || head[head.Length - 4] != '\r' || head[head.Length - 3] != '\n'
               || head[head.Length - 2] != '\r' || head[head.Length - 1] != '\n')
        {
            int b = s.ReadByte();
            if (b < 0 || head.Length > 65536) return false;
            head.Append((char)b);
        }
        string key = null;
        foreach (var line in head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            int colon = line.IndexOf(':');
            if (colon > 0 && line.Substring(0, colon).Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))
                key = line.Substring(colon + 1).Trim();
        }
        string reply;
        if (key == null)
            reply = "HTTP/1.1 400 Bad Request\r\nConnection: close\r\nContent-Length: 0\r\n\r\n";
        else
        {
            using var sha = SHA1.Create();
            var accept = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            reply = "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n";
        }
        var bytes = Encoding.ASCII.GetBytes(reply);
        s.Write(bytes, 0, bytes.Length);
        s.Flush();
        return key != null;
    }

    static byte[] ReadExact(Stream s, long n)
    {
        var buf = new byte[checked((int)n)];
        for (int got = 0; got < buf.Length;)
        {
            int r = s.Read(buf, got, buf.Length - got);
            if (r <= 0) throw new EndOfStreamException();
            got += r;
        }
        return buf;
    }

    static void ReadFrame(Stream s, out bool fin, out int op, out byte[] payload)
    {
        var h = ReadExact(s, 2);
        fin = (h[0] & 0x80) != 0;
        op = h[0] & 0x0F;
        long len = h[1] & 0x7F;
        if (len >= 126)
        {
            var ext = ReadExact(s, len == 126 ? 2 : 8);
            len = 0;
            foreach (var b in ext) len = (len << 8) | b;
        }
        var mask = (h[1] & 0x80) != 0 ? ReadExact(s, 4) : null;
        payload = ReadExact(s, len);
        if (mask != null)
            for (int i = 0; i < payload.Length; i++) payload[i] ^= mask[i & 3];
    }

    static void OnMessage(Client c, string text)
    {
        Print(text.Replace("\r", "").Replace("\n", " "));
        if (Field(text, "t") != "hello") return;
        string token = Field(text, "token") ?? "", name = Field(text, "name") ?? "";
        bool fresh = token == "";
        Player p;
        lock (Players)
        {
            if (fresh) token = Guid.NewGuid().ToString("N");
            if (!Players.TryGetValue(token, out p)) Players[token] = p = new Player { Id = Players.Count + 1, Code = NewCode() };
            if (name != "") p.Name = name;
        }
        c.SendText("{\"t\":\"welcome\",\"you\":" + p.Id + ",\"name\":" + S(p.Name ?? "Игрок " + p.Id)
                   + ",\"fresh\":" + (fresh ? "true" : "false") + ",\"code\":" + S(p.Code) + ",\"token\":" + S(token) + "}");
        if (_file == null) return;
        foreach (var line in File.ReadAllLines(_file, Encoding.UTF8))
            if (Wanted(line)) c.SendText(line.Trim());
    }

    // Called under the Players lock; a code is unique within the run.
    static string NewCode()
    {
        const string abc = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        while (true)
        {
            var code = new char[6];
            for (int i = 0; i < code.Length; i++) code[i] = abc[Rng.Next(abc.Length)];
            var s = new string(code);
            bool taken = false;
            foreach (var q in Players.Values) taken |= q.Code == s;
            if (!taken) return s;
        }
    }

    // The string value of a key in a flat JSON object such as hello; null when it has none.
    static string Field(string json, string key)
    {
        var m = Regex.Match(json, "\"" + key + "\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
        return m.Success ? Regex.Unescape(m.Groups[1].Value) : null;
    }

    static string S(string s)
    {
        var sb = new StringBuilder("\"");
        foreach (var ch in s)
        {
            if (ch == '"' || ch == '\\') sb.Append('\\').Append(ch);
            else if (ch < ' ') sb.AppendFormat("\\u{0:x4}", (int)ch);
            else sb.Append(ch);
        }
        return sb.Append('"').ToString();
    }

    sealed class Client
    {
        readonly Stream _s;
        public Client(Stream s) { _s = s; }

        // Server frames are never masked; one frame per message.
        public void Send(int op, byte[] data)
        {
            var head = new List<byte> { (byte)(0x80 | op) };
            if (data.Length < 126) head.Add((byte)data.Length);
            else if (data.Length <= 0xFFFF) { head.Add(126); head.Add((byte)(data.Length >> 8)); head.Add((byte)data.Length); }
            else { head.Add(127); for (int i = 7; i >= 0; i--) head.Add((byte)((long)data.Length >> (8 * i))); }
            lock (this)
            {
                _s.Write(head.ToArray(), 0, head.Count);
                _s.Write(data, 0, data.Length);
                _s.Flush();
            }
        }

        // A failed write means the link is gone; the reading thread notices and cleans up.
        public void SendText(string text)
        {
            try { Send(1, Encoding.UTF8.GetBytes(text)); }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
        }
    }
}
