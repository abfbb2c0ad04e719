namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A filter that a sign-in role applies by itself: the metadata field it filters on.
    /// </summary>
    public class DTO_ImplicitFilter
    {
        public int metadataid { get; set; }
        public string fieldName { get; set; }
    }
}
