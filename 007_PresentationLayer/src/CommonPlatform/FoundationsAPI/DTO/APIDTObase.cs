/*
 * Base type for the API payloads here: each instance starts with an empty link map, the warning
 * "All OK" and an empty message list, and can clear its links or serialize itself with Newtonsoft.
 */
using ValtaTo.DataTransferObjects;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace ValtaTo.CommonPlatform;
public class ApiDTO
{
   public Dictionary<object, List<Link>>? Links { get; set; }
    public string? Warning { get; set; }
    public List<MessageResult>? MessageResults { get; set; }
    /// <summary>
    /// Replaces the argument's links with a new empty map; an argument that is not an ApiDTO throws
    /// InvalidCastException at the cast.
    /// </summary>
    public static void CreateLinks(object obj)
    {
        ApiDTO thismodel = (ApiDTO)obj ;

        thismodel.Links = new Dictionary<object, List<Link>>();

        return;
    }
    public void JsonRep(JsonWriter writer, JsonSerializer serializer)
    {
        serializer.Serialize(writer, this);
    }

    public ApiDTO()
    {
        Links = new Dictionary<object, List<Link>>();
        Warning = "All OK";
        MessageResults = [];
    }
}
