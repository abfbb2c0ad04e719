namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One choice of a list on the stat case form.
    /// </summary>
    public class DTO_NTSPElement
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
