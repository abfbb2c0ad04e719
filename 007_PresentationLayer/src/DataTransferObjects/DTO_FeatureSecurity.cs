using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A privilege: the operation it allows, its code and description, and whether only some roles may have it.
    /// </summary>
    public class DTO_FeatureSecurity
    {
        public HLOperation SecEnum { get; set; }
        public string SecCode { get; set; }
        public string SecDescription { get; set; }
        public bool Restricted { get; set; }
    }
}
