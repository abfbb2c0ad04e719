/*
 * Display row for audit data, with the audit time and type already held as strings and paging
 * values alongside.
 */
namespace ValtaTo.CommonPlatform;

public class ApiDTO_AuditInfo : ApiDTO 
{
   
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? AuditedOn { get; set; }
    public string? AuditType { get; set; }
    public string? AuditMessage { get; set; }

    public int pageSize { get; set; }

    public int pageNumber { get; set; }
    
    

    /// <summary>
    /// AuditMessage is not assigned here and stays null, while the other text fields start empty
    /// and both paging values start at -1.
    /// </summary>
    public ApiDTO_AuditInfo()
    {

        FirstName = string.Empty;
        LastName = string.Empty;
        AuditedOn = string.Empty;
        AuditType = string.Empty;
        pageSize = -1;
        pageNumber = -1;
        
       
    }


}
