// Replacement for the LightJson library: JSON values, objects and arrays as the game builds them.
// Writing the text is handed on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LightJson
{
    public readonly struct JsonValue
    {
        private readonly object value;

        private JsonValue(object value) => this.value = value;

        public string AsString => value as string;

        public static implicit operator JsonValue(string value) => new JsonValue(value);
        public static implicit operator JsonValue(int value) => new JsonValue((double)value);
        public static implicit operator JsonValue(double value) => new JsonValue(value);
        public static implicit operator JsonValue(bool value) => new JsonValue(value);
        public static implicit operator JsonValue(JsonObject value) => new JsonValue(value);
        public static implicit operator JsonValue(JsonArray value) => new JsonValue(value);

        /// <summary>
        /// The value as JSON text; NaN and infinities, which JSON cannot hold, are written as null.
        /// </summary>
        public string ToString(bool pretty)
        {
            var options = new JsonWriterOptions { Indented = pretty, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, options))
            {
                Write(writer);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        internal void Write(Utf8JsonWriter writer)
        {
            switch (value)
            {
                case string s:
                    writer.WriteStringValue(s);
                    break;
                case double d when double.IsFinite(d):
                    writer.WriteNumberValue(d);
                    break;
                case bool b:
                    writer.WriteBooleanValue(b);
                    break;
                case JsonObject o:
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, JsonValue> pair in o)
                    {
                        writer.WritePropertyName(pair.Key);
                        pair.Value.Write(writer);
                    }
                    writer.WriteEndObject();
                    break;
                case JsonArray a:
                    writer.WriteStartArray();
                    foreach (JsonValue item in a)
                    {
                        item.Write(writer);
                    }
                    writer.WriteEndArray();
                    break;
                default:
                    writer.WriteNullValue();
                    break;
            }
        }
    }

    public sealed class JsonObject : IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly List<KeyValuePair<string, JsonValue>> properties = new List<KeyValuePair<string, JsonValue>>();

        /// <summary>
        /// Both copies of a duplicate key are kept and both are written, in insertion order.
        /// LightJson instead keys its properties in a dictionary, where adding the same key twice
        /// throws.
        /// </summary>
        public JsonObject Add(string key, JsonValue value)
        {
            properties.Add(new KeyValuePair<string, JsonValue>(key, value));
            return this;
        }

        public string ToString(bool pretty) => ((JsonValue)this).ToString(pretty);

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() => properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class JsonArray : IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items = new List<JsonValue>();

        public JsonArray(params JsonValue[] values) => items.AddRange(values);

        public JsonArray Add(JsonValue value)
        {
            items.Add(value);
            return this;
        }

        public IEnumerator<JsonValue> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
