/*
 * Base for API transfer objects. Every instance starts with an empty Links dictionary, keyed by
 * object, with a list of Link for each entry. CreateLinks resets that dictionary on the given
 * object, which must be an ApiDTO or the cast throws InvalidCastException. JsonRep serializes the
 * whole instance with the supplied serializer.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValtaTo.CommonPlatform
{
    public class ApiDTO
    {
        public System.Collections.Generic.Dictionary<object, System.Collections.Generic.List<ValtaTo.CommonPlatform.Link>> Links { set; get; }

        public static void CreateLinks(Object obj)
        {
            ((ApiDTO)obj).Links = new System.Collections.Generic.Dictionary<object, System.Collections.Generic.List<ValtaTo.CommonPlatform.Link>>();

        }

        public void JsonRep(JsonWriter writer, JsonSerializer serializer)
        {
            /* Serialize Object */
            serializer.Serialize(writer, this);
        }

        public ApiDTO()
        {
            Links = new Dictionary<object, List<ValtaTo.CommonPlatform.Link>>();
        }
    }
}
