/*
 * Newtonsoft converter that reads JSON aimed at TInterface by building TImplementation instead. It
 * claims only the exact TInterface type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Serialize;

public class InterfaceConverter<TImplementation, TInterface> : JsonConverter where TImplementation : TInterface
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(TInterface);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var jObject = JObject.Load(reader);
        // Passing the same serializer applies its settings and converters to the implementation's
        // members; a null result throws.
        return jObject.ToObject<TImplementation>(serializer) ?? throw new JsonSerializationException($"Could not deserialize {objectType} to {typeof(TImplementation)}");
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // Writing needs no special handling; the value is serialized as it is.
        serializer.Serialize(writer, value);
    }
}
