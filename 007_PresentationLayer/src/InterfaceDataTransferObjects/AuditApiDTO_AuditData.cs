/*
 * Audit query payload with a date range, user, message filter and paging. Each text filter has a
 * companion String property whose setter passes the value through Helper.ConvertToString and
 * stores the result in both the backing field and the plain property.
 */
using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects.APIDTOs;

public class AuditApiDTO_AuditData : ValtaTo.CommonPlatform.ApiDTO
{
    public string auditFrom { get; set; }

    /// <summary>
    /// Writing auditFrom directly does not update _auditFrom, so this getter can then return an
    /// older value.
    /// </summary>
    public string auditFromString
    {
        get
        {
            return _auditFrom;
        }
        set
        {
            _auditFrom = Helper.ConvertToString(value);
            auditFrom = _auditFrom;
        }
    }

    public string auditTo { get; set; }

    public string auditToString
    {
        get
        {
            return _auditTo;
        }
        set
        {
            _auditTo = Helper.ConvertToString(value);
            auditTo = _auditTo;
        }
    }

    public int auditUser { get; set; }

    public string auditMessage { get; set; }

    public string auditMessageString
    {
        get
        {
            return _auditMessage;
        }
        set
        {
            _auditMessage = Helper.ConvertToString(value);
            auditMessage = auditMessageString;
        }
    }

    public int pageNumber { get; set; }

    public int pageSize { get; set; }

    public string _auditFrom = string.Empty;
    public string _auditTo = string.Empty;
    public string _auditMessage = string.Empty;
    
    /// <summary>
    /// Filters start empty and auditUser at -1; paging starts at page 1 with 200 rows. The backing
    /// fields keep their empty initializers because this constructor writes the plain properties.
    /// </summary>
    public AuditApiDTO_AuditData()
    {

        auditFrom    = string.Empty;
        auditTo      = string.Empty;
        auditUser    = -1;
        auditMessage = string.Empty;
        pageNumber   = 1;
        pageSize     = 200;
        

    }

}
