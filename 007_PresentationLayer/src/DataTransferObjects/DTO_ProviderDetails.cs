using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ProviderDetails
    {
        public int ProviderKey { get; set; }
        public string FullName { get; set; }
    }
}
