// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine), sent with HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        // Setting WEB_HOSTS, like a hosts file: "host=addr:port,host2=addr:port".
        // A request to a named host (any scheme) goes to http://addr:port with the same path and query.
        public const string HostsVariable = "WEB_HOSTS";

        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        // Seconds; 0 means no limit.
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            operation = new UnityWebRequestAsyncOperation(this);
            EngineLoop.BeginIO();
            HttpRequestMessage message;
            try
            {
                message = BuildMessage();
            }
            catch (Exception e)
            {
                Finish(0, null, Result.ConnectionError, e.Message);
                return operation;
            }
            int seconds = timeout;
            CancellationToken token = cancel.Token;
            Task.Run(() => Send(message, seconds, token));
            return operation;
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method ?? "GET"), MapHost(url));
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (KeyValuePair<string, string> h in headers)
            {
                if (message.Headers.TryAddWithoutValidation(h.Key, h.Value) || message.Content == null) continue;
                message.Content.Headers.Remove(h.Key);
                message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return message;
        }

        private async Task Send(HttpRequestMessage message, int seconds, CancellationToken token)
        {
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(token);
            if (seconds > 0) limit.CancelAfter(TimeSpan.FromSeconds(seconds));
            try
            {
                using HttpResponseMessage response = await client.SendAsync(message, limit.Token).ConfigureAwait(false);
                byte[] bytes = await response.Content.ReadAsByteArrayAsync(limit.Token).ConfigureAwait(false);
                int code = (int)response.StatusCode;
                // Only 2xx codes count as success here, while Unity reports a ProtocolError only
                // from 400 up, so a 304 response differs.
                bool ok = code >= 200 && code < 300;
                string reason = "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase;
                Finish(code, bytes, ok ? Result.Success : Result.ProtocolError, ok ? null : reason);
            }
            catch (OperationCanceledException)
            {
                Finish(0, null, Result.ConnectionError, token.IsCancellationRequested ? "Request aborted" : "Request timeout");
            }
            catch (Exception)
            {
                // Every other failure gets this one message, whereas Unity names some cases apart,
                // such as a host that cannot be resolved.
                Finish(0, null, Result.ConnectionError, "Cannot connect to destination host");
            }
            finally
            {
                message.Dispose();
            }
        }

        // The outcome becomes visible, and `completed` is raised, on the loop's thread.
        private void Finish(long code, byte[] bytes, Result outcome, string message)
        {
            EngineLoop.Post(() =>
            {
                EngineLoop.EndIO();
                responseCode = code;
                result = outcome;
                error = message;
                downloadHandler?.Receive(bytes ?? Array.Empty<byte>());
                isDone = true;
                operation.Complete();
            });
        }

        public void Dispose()
        {
            cancel.Cancel();
            // Both handlers are always disposed here; Unity keeps one whose
            // disposeUploadHandlerOnDispose or disposeDownloadHandlerOnDispose flag is false.
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }

        private static string MapHost(string address)
        {
            var uri = new Uri(address);
            string hosts = Environment.GetEnvironmentVariable(HostsVariable);
            if (string.IsNullOrWhiteSpace(hosts)) return uri.AbsoluteUri;
            foreach (string entry in hosts.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                if (string.Equals(entry.Substring(0, eq).Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                    return "http://" + entry.Substring(eq + 1).Trim() + uri.PathAndQuery;
            }
            return uri.AbsoluteUri;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }
    }
}
