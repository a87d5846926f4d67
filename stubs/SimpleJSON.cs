// Stand-in for the SimpleJSON library, on System.Text.Json: only what the game reads.
using System.Text.Json;

namespace SimpleJSON {
    public static class JSON {
        public static JSONNode Parse(string text) {
            return new JSONNode(JsonDocument.Parse(text).RootElement);
        }
    }

    public class JSONNode {
        protected readonly JsonElement element;

        public JSONNode(JsonElement element) {
            this.element = element;
        }

        /// <summary>The member of that name, or null where the key is missing.</summary>
        public JSONNode this[string key] => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out var value) ? new JSONNode(value) : null;

        /// <summary>
        /// An index out of range throws here; SimpleJSON's JSONArray returns a lazy node that
        /// compares equal to null instead.
        /// </summary>
        public JSONNode this[int index] => new JSONNode(element[index]);

        public JSONArray AsArray => element.ValueKind == JsonValueKind.Array ? new JSONArray(element) : null;

        public int AsInt => int.TryParse((string)this, out var value) ? value : 0;

        public static implicit operator string(JSONNode node) {
            if (node == null) {
                return null;
            }
            return node.element.ValueKind == JsonValueKind.String ? node.element.GetString() : node.element.GetRawText();
        }
    }

    public class JSONArray : JSONNode {
        public JSONArray(JsonElement element) : base(element) {
        }

        public int Count => element.GetArrayLength();
    }
}
