namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A section of an object context viewer: the procedure that fills it, and where it stands.
    /// </summary>
    public class DTO_OCVSections
    {
        public int id { get; set; }
        public int fk_ocvid { get; set; }
        public string OCVType { get; set; }
        public int SectionDisplayOrder { get; set; }
        public string SectionName { get; set; }
        public string ProcName { get; set; }
        public string ProcPars { get; set; }
        public bool FixedSection { get; set; }
    }
}
