/*
 * Starts the FIS program as a separate dotnet process with a fresh log folder, waits until its log
 * shows it is listening, and then reaches it over JSON-RPC on the fixed local port 8090. Calls go
 * either through typed proxies from Service or through raw requests from Post. The constructor's
 * wait reads the same log that ReadLog gives to tests. Dispose ends the process if it is still
 * running, so each test wraps an instance in using.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using JsonRpcLite.Network;
using JsonRpcLite.Rpc;

namespace FIS.Tests
{
    /// <summary>
    /// Runs the FIS program as the ultrasound software starts it, and calls it over JSON-RPC.
    /// </summary>
    internal class FisProgram : IDisposable
    {
        /// <summary>
        /// Static so that Post and Answers can send requests without an instance of this class.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();
        private readonly JsonRpcClient _client = new JsonRpcClient();

        public FisProgram(string platform)
        {
            // A new GUID per instance keeps repeated or parallel runs from sharing a log folder;
            // ReadLog expects exactly one file in it.
            LogDirectory = Path.Combine(Path.GetTempPath(), "fis-test-" + Guid.NewGuid().ToString("N"), "logs");
            Directory.CreateDirectory(LogDirectory);
            Process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "FIS.dll"), platform, "TestMachine", LogDirectory },
                RedirectStandardOutput = true
            });
            _client.UseEngine(new JsonRpcHttpClientEngine("http://127.0.0.1:8090/"));

            // A connection that arrives while HttpListener.Start runs can make it throw, so no call goes out before FIS logs that it listens.
            for (var i = 0; i < 100 && !Listens(); i++)
            {
                // Up to 100 tries of 100 ms, about ten seconds; if the line never appears, the
                // constructor still returns without error.
                Thread.Sleep(100);
            }
        }

        public Process Process { get; }

        public string LogDirectory { get; }

        public T Service<T>()
        {
            return _client.CreateProxy<T>();
        }

        /// <summary>
        /// Posts a raw JSON-RPC request to a service path and returns the response.
        /// </summary>
        public static JsonElement Post(string service, string method, string paramsJson = "[]")
        {
            // The request always carries id 1, and paramsJson is inserted as it stands, so it must
            // already be a JSON array or object.
            var body = $"{{\"jsonrpc\":\"2.0\",\"method\":\"{method}\",\"params\":{paramsJson},\"id\":1}}";
            var response = _http.PostAsync("http://127.0.0.1:8090/" + service, new StringContent(body, Encoding.UTF8, "application/json")).Result;
            return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
        }

        public static bool Answers()
        {
            try
            {
                // False both when the reply has no "result" member, as with an error reply, and
                // when the request itself throws, for example because nothing answers.
                return Post("IConnectionService", "GetCurrentFISPackageVersion").TryGetProperty("result", out _);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool Listens()
        {
            try
            {
                // Any failure, such as the log folder not existing yet or not holding exactly one
                // file, counts as not listening yet.
                return ReadLog().Contains("Notification Sender Initialize");
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string ReadLog()
        {
            var folder = Path.Combine(LogDirectory, "FISLogs");
            // FileShare.ReadWrite lets the file be read while FIS still has it open for writing;
            // Single throws unless the folder holds exactly one file.
            using (var stream = new FileStream(Directory.GetFiles(folder).Single(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            _client.Dispose();
            // Only a process that is still running is killed, and WaitForExit makes sure it has
            // ended before Dispose returns.
            if (!Process.HasExited)
            {
                Process.Kill();
                Process.WaitForExit();
            }
        }
    }
}
