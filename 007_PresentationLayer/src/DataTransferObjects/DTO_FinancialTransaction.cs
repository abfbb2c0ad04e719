namespace ValtaTo.DataTransferObjects
{
    public class DTO_FinancialTransaction
    {
        public string accessionnumber { get; set; }
        public string chargedescription { get; set; }
        public string cptcode { get; set; }
        public string transactiondescription { get; set; }
        public string transactiontype { get; set; }
        public int value { get; set; }
        public string valuestring { get; set; }
    }
}
