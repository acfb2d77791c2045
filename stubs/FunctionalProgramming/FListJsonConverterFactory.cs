// Part of the stand-in for the maker's functional library (FunctionalProgramming).
using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FunctionalProgramming;

/// <summary>Lets System.Text.Json read and write any <see cref="FList{T}"/> as a JSON array.</summary>
public sealed class FListJsonConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
        => typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(FList<>);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        => (JsonConverter)Activator.CreateInstance(
            typeof(FListJsonConverter<>).MakeGenericType(typeToConvert.GetGenericArguments()[0]))!;

    private sealed class FListJsonConverter<T> : JsonConverter<FList<T>>
    {
        public override FList<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartArray)
                throw new JsonException($"Expected a JSON array for {typeToConvert}.");

            var items = ImmutableList.CreateBuilder<T>();
            while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                items.Add(JsonSerializer.Deserialize<T>(ref reader, options)!);

            if (reader.TokenType != JsonTokenType.EndArray)
                throw new JsonException("Unterminated JSON array.");
            return new FList<T>(items.ToImmutable());
        }

        public override void Write(Utf8JsonWriter writer, FList<T> value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (var item in value)
                JsonSerializer.Serialize(writer, item, options);
            writer.WriteEndArray();
        }
    }
}
