using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public class JsonSerializer : ISerializer
    {
        private static readonly JsonSerializerSettings jsonSettings;

        static JsonSerializer()
        {
            jsonSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                TypeNameHandling = TypeNameHandling.All,
                DateParseHandling = DateParseHandling.DateTimeOffset,
            };
            jsonSettings.Converters.Add(new StringEnumConverter());
        }

        public T Deserialize<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(data.GetString(), jsonSettings);
        }

        public byte[] Serialize(object o)
        {
            return JsonConvert.SerializeObject(o, jsonSettings).GetBytes();
        }
    }
}
