// Stand-in for the Unity engine (not Unity's code): UnityWebRequest and its download handlers,
// handed on to the framework's HttpClient. SendWebRequest runs the request on a thread-pool task;
// the operation it returns is an IEnumerator that keeps going until the request is done, so a
// coroutine can yield it and wait.
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3 }

        static readonly HttpClient s_http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly string _url;
        readonly string _method;
        readonly CancellationTokenSource _abort = new CancellationTokenSource();
        volatile Result _result = Result.InProgress;
        volatile string _error;

        public UnityWebRequest(string url, string method) { _url = url; _method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };

        /// Seconds before the request is given up; 0 waits for ever.
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public Result result => _result;

        /// Null while in progress and on success.
        public string error => _error;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try { await Run(); }
                finally { op.isDone = true; }
            });
            return op;
        }

        async Task Run()
        {
            using (var timer = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timer.Token, _abort.Token))
            {
                DownloadHandler handler = downloadHandler;
                try
                {
                    using (var request = new HttpRequestMessage(new HttpMethod(_method), _url))
                    using (HttpResponseMessage response = await s_http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, linked.Token).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            handler?.Abort();
                            Finish(Result.ProtocolError, $"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}");
                            return;
                        }
                        using (Stream body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            var buffer = new byte[81920];
                            handler?.Begin();
                            int n;
                            while ((n = await body.ReadAsync(buffer, 0, buffer.Length, linked.Token).ConfigureAwait(false)) > 0)
                                handler?.Receive(buffer, n);
                            handler?.Complete();
                        }
                    }
                    Finish(Result.Success, null);
                }
                catch (Exception e)
                {
                    handler?.Abort();
                    string message = timer.IsCancellationRequested ? "Request timeout"
                        : _abort.IsCancellationRequested ? "Request aborted"
                        : (e.InnerException ?? e).Message;
                    Finish(Result.ConnectionError, message);
                }
            }
        }

        void Finish(Result result, string error)
        {
            _error = error;
            _result = result;
        }

        /// Stops a request still running and releases the download handler.
        public void Dispose()
        {
            if (_result == Result.InProgress) _abort.Cancel();
            else downloadHandler?.Abort(false);
        }
    }

    /// Yielded from a coroutine, it keeps the coroutine waiting until the request is done.
    public class UnityWebRequestAsyncOperation : IEnumerator
    {
        volatile bool _done;

        internal bool isDone { set => _done = value; }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !_done;
        void IEnumerator.Reset() { }
    }

    /// Keeps the received bytes in memory; text decodes them as UTF-8.
    public class DownloadHandler
    {
        MemoryStream _data = new MemoryStream();

        internal DownloadHandler() { }

        public string text
        {
            get
            {
                byte[] bytes = Bytes();
                return bytes == null ? null : Encoding.UTF8.GetString(bytes);
            }
        }

        internal virtual byte[] Bytes() { lock (_data) return _data.ToArray(); }

        internal virtual void Begin() { lock (_data) _data.SetLength(0); }

        internal virtual void Receive(byte[] buffer, int count) { lock (_data) _data.Write(buffer, 0, count); }

        internal virtual void Complete() { }

        /// Called on a failed request (failed = true) and when the request is disposed.
        internal virtual void Abort(bool failed = true) { }
    }

    /// Writes the body straight to a file.
    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string _path;
        FileStream _file;

        public DownloadHandlerFile(string path) { _path = path; }

        /// Whether a failed download deletes the file it was writing.
        public bool removeFileOnAbort { get; set; }

        internal override byte[] Bytes() => null;

        internal override void Begin()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(_path));
            Directory.CreateDirectory(dir);
            _file = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        internal override void Receive(byte[] buffer, int count) => _file.Write(buffer, 0, count);

        internal override void Complete() => Close();

        internal override void Abort(bool failed = true)
        {
            Close();
            if (failed && removeFileOnAbort)
            {
                try { File.Delete(_path); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        void Close()
        {
            _file?.Dispose();
            _file = null;
        }
    }
}
