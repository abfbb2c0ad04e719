namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A drill-through column with the object context viewer that it opens.
    /// </summary>
    public class DTO_MDSColumn
    {
        public int Id { get; set; }
        public int MetaDataDrillThruSetId { get; set; }
        public int? fk_ocvId { get; set; }
    }
}
