using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AdminToolParam
    {
        public DbType DataType { get; set; }
        public bool IsNull { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public string Value { get; set; }
    }
}
