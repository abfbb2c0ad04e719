namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A customer and listener to check; the answer holds whether each is valid.
    /// </summary>
    public class DTO_ValidateClientGuids
    {
        public string CustomerGuid { get; set; }
        public string ListenerGuid { get; set; }
    }
}
