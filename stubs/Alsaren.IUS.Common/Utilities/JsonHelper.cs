// Stand-in for the Alsaren.IUS.Common JSON helper.
using System.Text.Json;

namespace Alsaren.IUS.Common.Utilities
{
    public static class JsonHelper
    {
        public static string SerializerToJsonString(object value, bool indented)
        {
            return JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = indented });
        }
    }
}
