/*
 * Response holding audit data rendered as an HTML string, empty by default.
 */
namespace ValtaTo.DataTransferObjects.APIDTOs;

public class AuditApiDTO_GetAuditDataAsHtml : ValtaTo.CommonPlatform.ApiDTO
{
    public string auditDataAsHtml { get; set; }
    
    public AuditApiDTO_GetAuditDataAsHtml()
	{
    auditDataAsHtml = string.Empty;
    }
}
