// Stand-in for the JsonRpcLite package (not served here): the HTTP transports of server and client.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace JsonRpcLite.Network
{
    /// <summary>
    /// Listens on a prefix (e.g. http://127.0.0.1:8090/); a POST to prefix + service name carries one request.
    /// </summary>
    public class JsonRpcHttpServerEngine
    {
        [ThreadStatic]
        private static JsonRpcHttpServerEngine _handling;
        private readonly string _prefix;
        private HttpListener _listener;
        private bool _closeAfterResponse;

        public JsonRpcHttpServerEngine(string prefix)
        {
            _prefix = prefix;
        }

        internal void Start(Func<string, string, string> process)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(_prefix);
            _listener.Start();
            var listener = _listener;
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        break;
                    }

                    _ = Task.Run(() => Handle(context, process));
                }
            });
        }

        private void Handle(HttpListenerContext context, Func<string, string, string> process)
        {
            _handling = this;
            try
            {
                if (_closeAfterResponse)
                {
                    // The server is stopping: no new request is served.
                    context.Response.Abort();
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var serviceName = context.Request.Url.AbsolutePath.Trim('/');
                var response = Encoding.UTF8.GetBytes(process(serviceName, body));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = response.Length;
                context.Response.OutputStream.Write(response, 0, response.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
            finally
            {
                _handling = null;
                if (_closeAfterResponse)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Stops listening; a request that stops the server from inside its own handling still gets its response.
        /// </summary>
        internal void Stop()
        {
            if (_handling == this)
            {
                _closeAfterResponse = true;
                return;
            }

            Close();
        }

        private void Close()
        {
            var listener = _listener;
            _listener = null;
            listener?.Close();
        }
    }

    /// <summary>
    /// Posts each request to url + service name.
    /// </summary>
    public class JsonRpcHttpClientEngine : IDisposable
    {
        private readonly string _url;
        private readonly HttpClient _httpClient = new HttpClient();

        public JsonRpcHttpClientEngine(string url)
        {
            _url = url;
        }

        internal string Post(string serviceName, string requestBody)
        {
            using (var content = new StringContent(requestBody, Encoding.UTF8, "application/json"))
            {
                using (var response = _httpClient.Send(new HttpRequestMessage(HttpMethod.Post, _url + serviceName) { Content = content }))
                using (var reader = new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
