using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_User
    {
        public int Id { get; set; }
        public string FullName { get; set; }
    }
}
