using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_HelpRequestTransactionLogItem
    {
        public string field { get; set; }
        public string newData { get; set; }
        public string oldData { get; set; }
    }
}
