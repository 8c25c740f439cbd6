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
        /// Returns null when the root has no such property. GetString throws if the property is not
        /// a JSON string.
        /// </summary>
        public static string ReadRootProperty (byte[] bytes, string propertyName)
        {
            var doc = JsonDocument.Parse(bytes);
            var root = doc.RootElement;
            
            if (root.TryGetProperty(propertyName, out var prop))
                return prop.GetString();

            return null;
        }
    }
}
