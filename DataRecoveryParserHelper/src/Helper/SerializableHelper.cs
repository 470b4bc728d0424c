using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ProtoBuf;

namespace SytaRel.Helper
{
    public static class SerializableHelper
    {
        public static T ProtoBufDerialize<T>(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                return default(T);
            }
            using (var stream = new MemoryStream(buffer))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }

        public static byte[] ProtoBufSerialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        private static readonly JsonSerializerSettings _caseNameSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public static string JsonSerialize<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// JSON with names that start in lower case, as the engine programs read them.
        /// </summary>
        public static string JsonSerializeCaseName<T>(T value)
        {
            return JsonConvert.SerializeObject(value, _caseNameSettings);
        }

        public static void JsonSerializeCaseNameToFile<T>(T value, string path)
        {
            File.WriteAllText(path, JsonSerializeCaseName(value));
        }

        public static T JsonDerialize<T>(this string json)
        {
            return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public static T JsonFileDerialize<T>(string path)
        {
            return File.Exists(path) ? JsonDerialize<T>(File.ReadAllText(path)) : default(T);
        }
    }
}
