/*
 * Keeps one client WebSocket session alive at a time on a background loop, starting a new one
 * after any failure, drop or close. Complete received text messages are pushed onto Incoming,
 * along with synthetic JSON entries of type "offline" when a session ends. Send puts messages on
 * the current session's own blocking queue, which SendLoop drains on a separate task. Drop cancels
 * only the current session, while Dispose cancels the root token and ends the loop.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace GarriTec.Net;

// .NET runtime WebSocket with automatic reconnect.
//
// ConnectAsync on a half-open socket can hang for minutes, so the connect is
// bounded, and a dropped session is replaced by a new one.

public sealed class WsConnection : IDisposable
{
    readonly Uri _uri;
    /// <summary>
    /// Token source for the current session only, linked to _cts and replaced on every pass, so
    /// Drop can end one session while the loop continues.
    /// </summary>
    volatile CancellationTokenSource _connCts;
    public bool IsOpen => _socket?.State == WebSocketState.Open;
    /// <summary>
    /// Raised synchronously on the worker after each successful connect, including reconnects; a
    /// handler that throws ends that session with its message as the offline text.
    /// </summary>
    public event Action Connected;

    public readonly ConcurrentQueue<string> Incoming = new();
    /// <summary>
    /// Tick count in milliseconds at the last connect or the last received non-close frame; 2500 ms
    /// of silence makes SilentFor return 2.5.
    /// </summary>
    volatile int _lastHeard = Environment.TickCount;
    public float SilentFor => (Environment.TickCount - _lastHeard) / 1000f;
    ClientWebSocket _socket;
    /// <summary>
    /// Messages given to Send while the socket is not open are dropped rather than buffered.
    /// </summary>
    volatile BlockingCollection<string> _outgoing = new();
    readonly CancellationTokenSource _cts = new();

    public WsConnection(string url)
    {
        _uri = new Uri(url);
        // Connecting starts as soon as the object is constructed.
        Task.Run(() => RunAsync(_cts.Token));
    }

    public void Send(string json)
    {
        var queue = _outgoing;
        if (!IsOpen) return;
        try { queue.Add(json); }
        catch (InvalidOperationException) { /* этот сеанс уже закрылся */ }
    }

    async Task RunAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            ClientWebSocket socket;
            bool wasOpen = false;
            // Каждый сеанс получает свою очередь и свою отмену: очередь
            // закрывается вместе с сеансом, и старая отправка не попадёт в новый.
            var queue = new BlockingCollection<string>();
            var conn = CancellationTokenSource.CreateLinkedTokenSource(token);
            _connCts = conn;
            try
            {
                _socket = new ClientWebSocket();
                var connect = _socket.ConnectAsync(_uri, conn.Token);
                // Соединение, не подтвердившее связь за 10 с, бросается, а
                // отложенный провал никого не заденет.
                if (await Task.WhenAny(connect, Task.Delay(10_000, token)) != connect)
                {
                    // Observes the abandoned connect's fault so it does not surface as an
                    // unobserved task exception.
                    _ = connect.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                    throw new TimeoutException("сервер не отвечает");
                }
                // Rethrows a connect failure into the general catch below.
                await connect;
                // The queue is published only after connecting, so a Send that still holds the
                // previous queue hits a completed collection.
                _outgoing = queue;
                _lastHeard = Environment.TickCount;
                socket = _socket;
                // The sender ends when this session's queue is completed in finally or when the
                // socket leaves the Open state.
                Task.Run(() => SendLoop(queue, socket, token), token);
                wasOpen = true;
                Connected?.Invoke();
                await ReceiveLoop(conn.Token);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                Incoming.Enqueue("{\"t\":\"offline\",\"text\":\"сервер молчит\"}");
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Incoming.Enqueue("{\"t\":\"offline\",\"text\":\"" + Escape(e.Message) + "\"}");
            }
            finally
            {
                // Completing the queue stops this session's SendLoop, and later Add calls on it
                // throw.
                queue.CompleteAdding();
                conn.Dispose();
                _socket?.Dispose();
                _socket = null;
            }
            // Waits 300 ms after a session that was open and 2000 ms after a failed connect.
            try { await Task.Delay(wasOpen ? 300 : 2000, token); } catch (OperationCanceledException) { }
        }
    }

    async Task ReceiveLoop(CancellationToken token)
    {
        // Messages larger than 64 KiB arrive in several reads and accumulate in message until
        // EndOfMessage.
        var buffer = new byte[1 << 16];
        var message = new MemoryStream();
        while (_socket.State == WebSocketState.Open && !token.IsCancellationRequested)
        {
            // ReceiveAsync на половинно-открытом сокете может не вернуться никогда,
            // поэтому ожидание прерывается отменой.
            var receive = _socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
            using var wake = CancellationTokenSource.CreateLinkedTokenSource(token);
            // The infinite delay completes only when the linked token is cancelled.
            if (await Task.WhenAny(receive, Task.Delay(-1, wake.Token)) != receive)
            {
                _ = receive.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                throw new OperationCanceledException(token);
            }
            var r = await receive;
            if (r.MessageType == WebSocketMessageType.Close) break;
            _lastHeard = Environment.TickCount;
            message.Write(buffer, 0, r.Count);
            if (!r.EndOfMessage) continue;
            Incoming.Enqueue(System.Text.Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
            message.SetLength(0);
        }
        // Reached only on a normal exit through a close frame or a non-open state, not on an
        // exception.
        Incoming.Enqueue("{\"t\":\"offline\",\"text\":\"соединение закрыто\"}");
    }

    static async Task SendLoop(BlockingCollection<string> queue, ClientWebSocket socket, CancellationToken token)
    {
        try
        {
            foreach (var json in queue.GetConsumingEnumerable(token))
            {
                // Реплика уходит сразу, как только положена в очередь.
                if (socket.State != WebSocketState.Open) break;
                var bytes = new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(json));
                // Each queued string goes out as one complete text frame.
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, token);
            }
        }
        catch (OperationCanceledException) { }
        catch (WebSocketException) { }    // соединение уже закрылось; переподключит RunAsync
        catch (ObjectDisposedException) { }
    }

    // Принудительно закрывает текущее соединение, не трогая RunAsync: воркер
    // поднимет новое.
    public void Drop()
    {
        // The session's source may already be disposed by RunAsync's finally.
        try { _connCts?.Cancel(); } catch (ObjectDisposedException) { }
        try { _socket?.Abort(); } catch { }
    }

    /// <summary>Экранирует строку для поля JSON-реплики без единой библиотеки.</summary>
    public static string Escape(string s)
    {
        var sb = new System.Text.StringBuilder(s.Length + 8);
        foreach (var ch in s)
        {
            switch (ch)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                // A carriage return is dropped entirely, so "a\r\nb" becomes a\nb.
                case '\r': break;
                default:
                    if (ch < ' ') sb.AppendFormat("\\u{0:x4}", (int)ch);
                    else sb.Append(ch);
                    break;
            }
        }
        return sb.ToString();
    }

    public void Dispose()
    {
        _cts.Cancel();
        try { _socket?.Abort(); } catch { }
    }
}
