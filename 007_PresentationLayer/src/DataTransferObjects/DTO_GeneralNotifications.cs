namespace ValtaTo.DataTransferObjects
{
    public class DTO_GeneralNotifications
    {
        public bool emailSummaryReport { get; set; }
        public bool emailNewNotes { get; set; }
        public bool emailNewDictValues { get; set; }
        public bool emailListenerActivity { get; set; }
    }
}
