/*
 * Exception report built by the host's error handler; the attribute routes its serialization
 * through FoundationsStringJsonConverter.
 */
using ValtaTo.PresentationLayer;
using Newtonsoft.Json;
using System;

namespace ValtaTo.CommonPlatform
{
    [JsonConverter(typeof(FoundationsStringJsonConverter))]
    public class ApiDTO_ExceptionTrack : ApiDTO
    {
        public int Id { get; set; }
        public Exception exception { get; set; }
        public DateTime ExceptionTime { get; set; }
        public string source { get; set; }
    }
}
