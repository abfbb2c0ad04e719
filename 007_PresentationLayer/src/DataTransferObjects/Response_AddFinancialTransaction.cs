using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_AddFinancialTransaction : ServiceResponse
    {
        public List<DTO_FinancialTransaction> ftlist { get; set; } = new List<DTO_FinancialTransaction>();
    }
}
