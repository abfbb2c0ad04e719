using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValtaTo.CommonPlatform;

/// <summary>
/// Reads the exception that a client reports ({"Message": ..., "StackTrace": ...}) as an exception that carries that message
/// and stack (an Exception's own are read-only to System.Text.Json), and writes one the same way.
/// </summary>
public class ClientSideExceptionJsonConverter : JsonConverter<Exception>
{
    public override Exception Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        string Text(string name) => document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty(name, out JsonElement value) ? value.ToString() : null;
        return new ClientSideException(Text("Message") ?? Text("message"), Text("StackTrace") ?? Text("stack"));
    }

    public override void Write(Utf8JsonWriter writer, Exception value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString("Message", value.Message);
        writer.WriteString("StackTrace", value.StackTrace);
        writer.WriteEndObject();
    }

    private class ClientSideException : Exception
    {
        private readonly string stackTrace;

        public ClientSideException(string message, string stackTrace) : base(message)
        {
            this.stackTrace = stackTrace;
        }

        public override string StackTrace => stackTrace;
    }
}
