/*
 * Response payload carrying a list of audit rows; the list stays null unless assigned.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace ValtaTo.CommonPlatform;

public class ApiDTO_AuditData : ApiDTO
{
    public List<ApiDTO_AuditInfo>? AuditData { get; set; }
}
