namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A stat case of the active panel's worklist: its accession number, its state and who claimed it.
    /// </summary>
    public class DTO_AP_StatCase
    {
        public string accessionnumber { get; set; }
        public int claimedbyuserid { get; set; }
        public int state { get; set; }
    }
}
