// Stand-in for System.Json, over System.Text.Json: a value's ToString gives its JSON text.
using System.Text.Json;

namespace System.Json
{
    public class JsonValue
    {
        readonly JsonElement element;

        JsonValue(JsonElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// Gives a bare JsonValue, not a System.Json JsonObject or JsonArray.
        /// </summary>
        public static JsonValue Parse(string jsonString)
        {
            using (var document = JsonDocument.Parse(jsonString))
            {
                return new JsonValue(document.RootElement.Clone());
            }
        }

        public JsonValue this[string key] => new JsonValue(element.GetProperty(key));

        public override string ToString()
        {
            return element.GetRawText();
        }
    }
}
