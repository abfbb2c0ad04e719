using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Role
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsRestricted { get; set; }
    }
}
