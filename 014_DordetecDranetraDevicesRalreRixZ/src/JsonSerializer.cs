using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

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
                SerializationBinder = new CoreLibraryBinder(),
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

        /// <summary>
        /// Writes the core library as "mscorlib", the name both .NET Framework and .NET resolve;
        /// .NET's own "System.Private.CoreLib" does not resolve on .NET Framework or Mono.
        /// </summary>
        private class CoreLibraryBinder : DefaultSerializationBinder
        {
            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                base.BindToName(serializedType, out assemblyName, out typeName);
                assemblyName = assemblyName.Replace("System.Private.CoreLib", "mscorlib");
                typeName = typeName.Replace("System.Private.CoreLib", "mscorlib");
            }
        }
    }
}
