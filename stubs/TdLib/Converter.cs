// Stand-in for the TDLib .NET binding's JSON converter: reads any TdApi object by its "@type",
// nested ones included. Written from this project's callers.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TdLib;

public sealed class Converter : JsonConverter
{
    /// <summary>Every TdApi class that can arrive, by its "@type".</summary>
    private static readonly Dictionary<string, Type> Types = Nested(typeof(TdApi))
        .Where(type => !type.IsAbstract && typeof(TdApi.Object).IsAssignableFrom(type))
        .ToDictionary(TdApi.Object.NameOf, StringComparer.Ordinal);

    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType) => typeof(TdApi.Object).IsAssignableFrom(objectType);

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // Text such as a file name that looks like a date stays text.
        reader.DateParseHandling = DateParseHandling.None;
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var json = JObject.Load(reader);
        var name = json.Value<string>("@type");
        if (name is null || !Types.TryGetValue(name, out var type) || !objectType.IsAssignableFrom(type))
        {
            throw new JsonSerializationException($"No {objectType.Name} has the @type '{name}'.");
        }

        var value = Activator.CreateInstance(type)!;
        using var fields = json.CreateReader();
        serializer.Populate(fields, value);
        return value;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) =>
        throw new NotSupportedException();

    private static IEnumerable<Type> Nested(Type type) =>
        type.GetNestedTypes().SelectMany(nested => Nested(nested).Prepend(nested));
}
