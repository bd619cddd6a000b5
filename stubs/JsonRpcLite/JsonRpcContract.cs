// Stand-in for the JsonRpcLite package (not served here): what server and client agree on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JsonRpcLite.Rpc
{
    internal static class JsonRpcContract
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        /// <summary>
        /// The methods of an interface and of the interfaces it extends; events are not part of the wire.
        /// </summary>
        internal static IEnumerable<MethodInfo> GetMethods(Type contract)
        {
            return new[] { contract }.Concat(contract.GetInterfaces()).SelectMany(t => t.GetMethods()).Where(m => !m.IsSpecialName);
        }
    }
}
