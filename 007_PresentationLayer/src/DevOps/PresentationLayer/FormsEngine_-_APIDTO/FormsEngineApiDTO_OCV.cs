/*
 * Pairs an untyped payload with highlight phrases; the constructor creates only the phrase list,
 * so ocvData starts null.
 */
using ValtaTo.CommonPlatform;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    public class FormsEngineApiDTO_OCV : ApiDTO
    {
        public object ocvData { get; set; }

        public List<string> highlightphrases { get; set; }

        public FormsEngineApiDTO_OCV()
        {
            highlightphrases = new List<string>();
        }
    }
}
