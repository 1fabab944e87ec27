/*
 * A Newtonsoft.Json implementation of ISerializer that writes every object as compact UTF-8 JSON
 * along with its .NET type name. A receiver can therefore rebuild the concrete type behind a base
 * type such as CommandResult or ZmqCommand. One static settings object, built once in the static
 * constructor, serves all instances. On reading, the nested binder checks each type name in the
 * payload before the object is created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands;
using Dranetra.Data;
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
            // TypeNameHandling.All adds a $type entry to every object, which is why the binder
            // limits what may be named; DateParseHandling.DateTimeOffset keeps the offset of date
            // strings.
            jsonSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                TypeNameHandling = TypeNameHandling.All,
                DateParseHandling = DateParseHandling.DateTimeOffset,
                SerializationBinder = new CoreLibraryBinder(),
            };
            // Enums are written by name, so reordering enum members does not change what is sent.
            jsonSettings.Converters.Add(new StringEnumConverter());
        }

        public T Deserialize<T>(byte[] data)
        {
            // Bytes are decoded as UTF-8 by GetString, the reverse of Serialize.
            return JsonConvert.DeserializeObject<T>(data.GetString(), jsonSettings);
        }

        public byte[] Serialize(object o)
        {
            return JsonConvert.SerializeObject(o, jsonSettings).GetBytes();
        }

        /// <summary>
        /// Writes the core library as "mscorlib", the name both .NET Framework and .NET resolve;
        /// .NET's own "System.Private.CoreLib" does not resolve on .NET Framework or Mono. Reads
        /// only the types that messages carry: those of the message, protocol data and device data
        /// assemblies, enums, primitives, and arrays, nullables, lists and dictionaries of them.
        /// </summary>
        private class CoreLibraryBinder : DefaultSerializationBinder
        {
            private static readonly Type[] messageAssemblyTypes = { typeof(ZmqCommand), typeof(Microstepping), typeof(Length) };
            private static readonly Type[] coreTypes =
            {
                typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid),
                typeof(Nullable<>), typeof(List<>), typeof(Dictionary<,>), typeof(ReadOnlyDictionary<,>),
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // The default binder resolves the name first; the check then rejects any resolved
                // type outside the allowed set with a JsonSerializationException, which stops
                // deserialization.
                var type = base.BindToType(assemblyName, typeName);
                if (!IsMessageType(type))
                    throw new JsonSerializationException($"{typeName} is not a message type.");
                return type;
            }

            private static bool IsMessageType(Type type)
            {
                // Containers are checked through their parts: int[] passes by its element, and
                // List<Length> passes because List<> is a core type and Length comes from an
                // allowed assembly.
                if (type.IsArray)
                    return IsMessageType(type.GetElementType());
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                    return IsMessageType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsMessageType);
                // Each entry of messageAssemblyTypes stands for its whole assembly, so any type
                // defined beside ZmqCommand, Microstepping or Length passes.
                return type.IsPrimitive || type.IsEnum || coreTypes.Contains(type)
                    || messageAssemblyTypes.Any(t => t.Assembly == type.Assembly);
            }

            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                base.BindToName(serializedType, out assemblyName, out typeName);
                // Both names are rewritten because the full name of a generic type embeds the
                // assembly names of its type arguments.
                assemblyName = assemblyName.Replace("System.Private.CoreLib", "mscorlib");
                typeName = typeName.Replace("System.Private.CoreLib", "mscorlib");
            }
        }
    }
}
