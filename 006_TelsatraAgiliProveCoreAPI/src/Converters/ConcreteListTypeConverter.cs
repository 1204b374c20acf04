/*
 * Json.NET converter that reads a JSON array as a List of TImplementation and hands it back as a
 * List of TInterface. Writing goes through the serializer's normal handling of the value.
 */
namespace Telsatra.AgiliProve.Core.API.Converters {
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class ConcreteListTypeConverter<TInterface, TImplementation> : JsonConverter
       where TImplementation : TInterface {

        public override bool CanConvert(Type objectType) {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer) {
            // A JSON null gives null through the null-conditional call, not an empty list.
            return serializer.Deserialize<List<TImplementation>>(reader)?.ConvertAll(x => (TInterface)x);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            serializer.Serialize(writer, value);
        }
    }
}
