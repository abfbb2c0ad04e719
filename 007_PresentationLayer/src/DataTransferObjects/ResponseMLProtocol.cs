using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of the drill-through report that the ML prediction service is given: its consult key, and its other fields as they came.
    /// </summary>
    public class ResponseMLProtocol
    {
        public string ConsultKey { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }

    /// <summary>
    /// The ML prediction service's answer: one list of predicted values per predicted field, a value per row given.
    /// </summary>
    public class ResponseMLPrediction
    {
        public List<List<object>> Prediction { get; set; }
    }
}
