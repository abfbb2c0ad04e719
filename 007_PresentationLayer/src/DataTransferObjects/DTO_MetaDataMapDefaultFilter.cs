namespace ValtaTo.DataTransferObjects
{
    public class DTO_MetaDataMapDefaultFilter
    {
    }
}
