using System.Text.Json;

namespace VoiceAssistant.Server
{
    public static class JSON
    {
        public static byte[] Serialize (object obj)
        {
            return JsonSerializer.SerializeToUtf8Bytes(obj);
        }

        public static T Deserialize<T> (byte[] bytes)
        {
            return JsonSerializer.Deserialize<T>(bytes);
        }

        /// <summary>
        /// Returns null when the bytes are not a JSON object, or its root has no such property or
        /// one that is not a JSON string.
        /// </summary>
        public static string ReadRootProperty (byte[] bytes, string propertyName)
        {
            try
            {
                using (var doc = JsonDocument.Parse(bytes))
                {
                    var root = doc.RootElement;

                    if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty(propertyName, out var prop) && prop.ValueKind == JsonValueKind.String)
                        return prop.GetString();
                }
            }
            catch (JsonException)
            {
            }

            return null;
        }
    }
}
