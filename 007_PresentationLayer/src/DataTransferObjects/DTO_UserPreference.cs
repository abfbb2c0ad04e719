namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user's preferences: e-mail notifications (Y/N), developer mode, favourite and current workspace.
    /// </summary>
    public class DTO_UserPreference
    {
        public string EmailSummaryReport { get; set; }
        public string EmailNewNotes { get; set; }
        public string EmailNewDictValues { get; set; }
        public string EmailListenerActivity { get; set; }
        public bool DeveloperMode { get; set; }
        public string UserFavWorkspace { get; set; }
        public int CurrentDashBoardId { get; set; } = -1;
        public int TempVUNumber { get; set; }
    }
}
