/*
 * JSON converter that reads and writes values declared as TType through the concrete
 * TImplementation. Writing a TType that is a different implementation fails at the cast.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Solnodor.BririnexPack.ZenteRex.Utils;

public class TypeMappingConverter<TType, TImplementation> : JsonConverter<TType> where TImplementation : TType
{
    public override TType? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => JsonSerializer.Deserialize<TImplementation>(ref reader, options);

    public override void Write(Utf8JsonWriter writer, TType value, JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, (TImplementation?)value, options);
}
