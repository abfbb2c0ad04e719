namespace ValtaTo.DataTransferObjects
{
    public class DTO_RoleAttributes
    {
        public string AttrDetails { get; set; }
    }
}
