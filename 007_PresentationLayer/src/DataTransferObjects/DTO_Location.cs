namespace ValtaTo.DataTransferObjects
{
    public class DTO_Location
    {
        public int id { get; set; }
        public string location { get; set; }
    }
}
