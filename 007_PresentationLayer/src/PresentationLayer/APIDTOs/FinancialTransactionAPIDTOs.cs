using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace PresentationLayer.APIDTOs
{
    public class ApiDto_AddFinancialTransaction : ApiDTO
    {
        #region Constructors
        /// <summary>
        /// The default starts with an empty list so callers can append directly.
        /// </summary>
        public ApiDto_AddFinancialTransaction() : base()
        {
            this.ftlist = new List<DTO_FinancialTransaction>();
        }

        //This one is used to initialize the Client Response that is getting sent back from the BusinessLogic to the 
        //Presentation Layer
        public ApiDto_AddFinancialTransaction(List<DTO_FinancialTransaction> clientdtio) : base()
        {
            this.ftlist = clientdtio;
        }
        #endregion

        public List<DTO_FinancialTransaction> ftlist { get; set; }
    }
}
