namespace ValtaTo.DataTransferObjects
{
    public class DTO_AppDimensionFieldPulldown
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }
}
