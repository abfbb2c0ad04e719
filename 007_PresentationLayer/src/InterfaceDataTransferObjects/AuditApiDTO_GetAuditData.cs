/*
 * Response carrying a list of audit detail rows, null unless assigned.
 */
namespace ValtaTo.DataTransferObjects.APIDTOs;
public class AuditApiDTO_GetAuditDataResponse : ValtaTo.CommonPlatform.ApiDTO
{
    public List<AuditApiDTO_AuditDetails>? AuditData { get; set; }
}
