namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user's value of a metadata attribute.
    /// </summary>
    public class DTO_MetaDataUserAttribute
    {
        public int MetaDataId { get; set; }
        public int UserId { get; set; }
        public string FilterValue { get; set; }
    }
}
