namespace ValtaTo.API
{
    public class Cases
    {
        public int AccessionNumber { get; set; }
        public int PatientId { get; set; }
    }
}
