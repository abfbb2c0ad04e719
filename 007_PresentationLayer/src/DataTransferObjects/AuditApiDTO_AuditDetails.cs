namespace ValtaTo.DataTransferObjects.APIDTOs
{
    public class AuditApiDTO_AuditDetails
    {
    }
}
