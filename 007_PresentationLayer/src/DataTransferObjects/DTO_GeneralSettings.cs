namespace ValtaTo.DataTransferObjects
{
    public class DTO_GeneralSettings
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string OrganizationName { get; set; }
        public string NationalProviderID { get; set; }
        public bool? developerMode { get; set; }
    }
}
