namespace ValtaTo.DataTransferObjects
{
    public class DTO_ProxyUser
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
    }
}
