namespace ValtaTo.DataTransferObjects
{
    public class DTO_FilterValue
    {
        public string DisplayText { get; set; }
    }
}
