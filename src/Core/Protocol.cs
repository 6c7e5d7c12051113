/*
 * Defines the JSON envelope between the webview panel and the host. Parse turns an incoming
 * message into a BridgeRequest. The host answers with a BridgeResponse built by Success or Failure
 * and written by Serialize, or pushes an unprompted event through SerializeEvent. Both serializers
 * share one options instance, so responses and events use the same camelCase names and unescaped
 * text.
 */
using System;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Circular.CorelDraw.Core
{
    public sealed class BridgeRequest
    {
        public string Id { get; set; }
        public string Method { get; set; }
        public JsonElement Params { get; set; }
    }

    public sealed class BridgeResponse
    {
        public string Id { get; set; }
        public bool Ok { get; set; }
        public object Result { get; set; }
        public string Error { get; set; }
        public string Code { get; set; }

        public static BridgeResponse Success(string id, object result) =>
            new BridgeResponse { Id = id, Ok = true, Result = result };

        public static BridgeResponse Failure(string id, string error, string code = null) =>
            new BridgeResponse { Id = id, Ok = false, Error = error, Code = code };
    }

    public static class BridgeMessage
    {
        // camelCase es la convención del HostBridge. Encoder sin escape: un
        // nombre de página con acentos tiene que llegar crudo, no como \u00e9.
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        // params puede faltar; los métodos sin argumentos no lo mandan.
        private static readonly JsonElement EmptyObject =
            JsonDocument.Parse("{}").RootElement.Clone();

        public static BridgeRequest Parse(string json)
        {
            JsonElement root;
            try
            {
                // Clone copies the root out of the JsonDocument so it stays usable after the using
                // block disposes the document.
                using (var doc = JsonDocument.Parse(json))
                    root = doc.RootElement.Clone();
            }
            catch (JsonException e)
            {
                // Malformed JSON becomes FormatException, the one failure type a caller has to
                // catch to drop a bad message.
                throw new FormatException("Mensaje del panel inválido.", e);
            }

            JsonElement id, method, p, pValue;
            // Both id and method must be JSON strings: a numeric id such as 7, or a missing
            // method, rejects the whole message.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("id", out id)
                || id.ValueKind != JsonValueKind.String
                || !root.TryGetProperty("method", out method)
                || method.ValueKind != JsonValueKind.String)
                throw new FormatException("Mensaje del panel sin id o method.");

            // A missing, null or array params is replaced by the shared empty object, so handlers
            // can call TryGetProperty without checking ValueKind first.
            p = root.TryGetProperty("params", out pValue)
                && pValue.ValueKind == JsonValueKind.Object ? pValue : EmptyObject;

            return new BridgeRequest { Id = id.GetString(), Method = method.GetString(), Params = p };
        }

        public static string Serialize(BridgeResponse response) =>
            JsonSerializer.Serialize(response, Options);

        public static string SerializeEvent(string name) =>
            JsonSerializer.Serialize(new { @event = name }, Options);
    }
}
