namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One measure, dimension or filter of a visual unit.
    /// </summary>
    public class DTO_VisualUnitDetail
    {
        public DTO_MetaData MetaData { get; set; }
        public int _internal_types_filterlookup { get; set; }
    }
}
