using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SDKExerciserService.Driver.Common
{
    /// <summary>
    /// The serializer for scenario items and configs: enum values are written by name, as users
    /// write them in scenario files.
    /// </summary>
    public static class JsonHelper
    {
        public static JsonSerializer Serializer { get; } = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() }
        });
    }
}
