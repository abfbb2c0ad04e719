namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A sign-in provider's claim and the metadata field it maps to.
    /// </summary>
    public class DTO_MetaDataSSOProvider
    {
        public string val_ClaimString { get; set; }
        public int MetadataId { get; set; }
    }
}
