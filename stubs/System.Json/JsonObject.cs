// A stand-in for System.Json (not served by the package registry): only the members the WPF launcher calls,
// handing on to System.Text.Json.
using System.Collections;
using N = System.Text.Json.Nodes;

namespace System.Json;

public class JsonValue
{
    internal readonly N.JsonNode? Node;

    internal JsonValue(N.JsonNode? node) => Node = node;

    public static JsonValue Parse(string json)
    {
        var node = N.JsonNode.Parse(json);
        return node is N.JsonObject o ? new JsonObject(o) : new JsonValue(node);
    }

    public static implicit operator JsonValue(string value) => new(N.JsonValue.Create(value));

    public static explicit operator string?(JsonValue? value) => value?.Node?.GetValue<string>();
}

public class JsonObject : JsonValue, IEnumerable
{
    private N.JsonObject Object => (N.JsonObject)Node!;

    public JsonObject() : base(new N.JsonObject()) { }

    internal JsonObject(N.JsonObject node) : base(node) { }

    public JsonValue this[string key] => Object[key] is N.JsonObject o ? new JsonObject(o) : new JsonValue(Object[key]);

    public bool ContainsKey(string key) => Object.ContainsKey(key);

    public void Add(string key, JsonValue value) => Object.Add(key, value.Node);

    IEnumerator IEnumerable.GetEnumerator() => Object.GetEnumerator();
}

// Named by the launcher's using alias only.
public class JsonArray : JsonValue
{
    private JsonArray() : base(null) { }
}
