using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_VacationType
    {
        public int _key { get; set; }
        public string FriendlyName { get; set; }
    }
}
