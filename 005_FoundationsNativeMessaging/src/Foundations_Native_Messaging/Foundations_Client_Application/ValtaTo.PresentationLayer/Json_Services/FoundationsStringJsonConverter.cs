/*
 * Json.NET converter attached to ApiDTO_ExceptionTrack. It accepts every type, writes nothing when
 * serializing, and reports CanRead as false, so Json.NET does not call ReadJson when
 * deserializing.
 */
using Newtonsoft.Json;
using System;

namespace ValtaTo.PresentationLayer
{
    public class FoundationsStringJsonConverter:JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }

        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
