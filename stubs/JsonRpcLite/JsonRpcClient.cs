// Stand-in for the JsonRpcLite package (not served here): the JSON-RPC 2.0 client whose proxies post each call.
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using JsonRpcLite.Network;

namespace JsonRpcLite.Rpc
{
    /// <summary>
    /// Creates proxies of service interfaces that call a JSON-RPC server.
    /// </summary>
    public class JsonRpcClient : IDisposable
    {
        private JsonRpcHttpClientEngine _engine;
        private int _lastId;

        public void UseEngine(JsonRpcHttpClientEngine engine)
        {
            _engine = engine;
        }

        public T CreateProxy<T>()
        {
            var proxy = DispatchProxy.Create<T, JsonRpcProxy>();
            ((JsonRpcProxy)(object)proxy).Initialize(this, typeof(T).Name);
            return proxy;
        }

        internal object Call(string serviceName, MethodInfo method, object[] args)
        {
            var parameters = method.GetParameters();
            var paramArray = new JsonArray(args.Select((a, i) => JsonSerializer.SerializeToNode(a, parameters[i].ParameterType, JsonRpcContract.Options)).ToArray());
            var request = new JsonObject
            {
                ["jsonrpc"] = "2.0",
                ["method"] = method.Name,
                ["params"] = paramArray,
                ["id"] = System.Threading.Interlocked.Increment(ref _lastId)
            };

            var responseBody = _engine.Post(serviceName, request.ToJsonString());
            var response = JsonNode.Parse(responseBody).AsObject();
            if (response["error"] is JsonObject error)
            {
                throw new InvalidOperationException($"JsonRpc error {(int)error["code"]}: {(string)error["message"]}");
            }

            if (method.ReturnType == typeof(void))
            {
                return null;
            }

            var result = response["result"];
            return result == null ? (method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null) : result.Deserialize(method.ReturnType, JsonRpcContract.Options);
        }

        public void Dispose()
        {
            _engine?.Dispose();
            _engine = null;
        }
    }

    /// <summary>
    /// The proxy behind each interface that CreateProxy returns.
    /// </summary>
    public class JsonRpcProxy : DispatchProxy
    {
        private JsonRpcClient _client;
        private string _serviceName;

        internal void Initialize(JsonRpcClient client, string serviceName)
        {
            _client = client;
            _serviceName = serviceName;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            return _client.Call(_serviceName, targetMethod, args ?? new object[0]);
        }
    }
}
