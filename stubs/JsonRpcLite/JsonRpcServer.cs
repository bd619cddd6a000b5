// Stand-in for the JsonRpcLite package (not served here): the JSON-RPC 2.0 server that FIS serves its services with.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using JsonRpcLite.Network;

namespace JsonRpcLite.Rpc
{
    /// <summary>
    /// Serves registered service interfaces: one path per interface name, JSON-RPC 2.0 with positional params.
    /// </summary>
    public class JsonRpcServer
    {
        private readonly ConcurrentDictionary<string, (Type Contract, object Service)> _services = new ConcurrentDictionary<string, (Type, object)>(StringComparer.OrdinalIgnoreCase);
        private JsonRpcHttpServerEngine _engine;

        public void RegisterService<T>(T service)
        {
            _services[typeof(T).Name] = (typeof(T), service);
        }

        public void UseEngine(JsonRpcHttpServerEngine engine)
        {
            _engine = engine;
        }

        public void Start()
        {
            _engine.Start(Process);
        }

        public void Stop()
        {
            _engine?.Stop();
        }

        /// <summary>
        /// Handles one request body posted to the given service path and returns the response body.
        /// </summary>
        internal string Process(string serviceName, string requestBody)
        {
            JsonNode id = null;
            try
            {
                JsonObject request;
                try
                {
                    request = JsonNode.Parse(requestBody)?.AsObject();
                }
                catch (Exception ex)
                {
                    return Error(null, -32700, $"Parse error: {ex.Message}");
                }

                id = request?["id"]?.DeepClone();
                var methodName = (string)request?["method"];
                if (string.IsNullOrEmpty(methodName))
                {
                    return Error(id, -32600, "Invalid request: no method");
                }

                if (!_services.TryGetValue(serviceName, out var entry))
                {
                    return Error(id, -32601, $"Service {serviceName} not found");
                }

                var parameters = request["params"] as JsonArray ?? new JsonArray();
                var methods = JsonRpcContract.GetMethods(entry.Contract).Where(m => m.Name == methodName).ToList();
                if (methods.Count == 0)
                {
                    return Error(id, -32601, $"Method {methodName} not found in {serviceName}");
                }

                var method = methods.FirstOrDefault(m => m.GetParameters().Length == parameters.Count);
                if (method == null)
                {
                    return Error(id, -32602, $"Invalid params: {methodName} takes {methods[0].GetParameters().Length} arguments, got {parameters.Count}");
                }

                var parameterInfos = method.GetParameters();
                var args = new object[parameterInfos.Length];
                for (var i = 0; i < args.Length; i++)
                {
                    try
                    {
                        args[i] = parameters[i] == null ? null : parameters[i].Deserialize(parameterInfos[i].ParameterType, JsonRpcContract.Options);
                    }
                    catch (Exception ex)
                    {
                        return Error(id, -32602, $"Invalid params: argument {i} of {methodName}: {ex.Message}");
                    }
                }

                object result;
                try
                {
                    result = method.Invoke(entry.Service, args);
                }
                catch (TargetInvocationException ex)
                {
                    return Error(id, -32603, ex.InnerException?.Message ?? ex.Message);
                }

                var response = new JsonObject
                {
                    ["jsonrpc"] = "2.0",
                    ["result"] = method.ReturnType == typeof(void) ? null : JsonSerializer.SerializeToNode(result, method.ReturnType, JsonRpcContract.Options),
                    ["id"] = id
                };
                return response.ToJsonString();
            }
            catch (Exception ex)
            {
                return Error(id, -32603, ex.Message);
            }
        }

        private static string Error(JsonNode id, int code, string message)
        {
            var response = new JsonObject
            {
                ["jsonrpc"] = "2.0",
                ["error"] = new JsonObject { ["code"] = code, ["message"] = message },
                ["id"] = id
            };
            return response.ToJsonString();
        }
    }
}
