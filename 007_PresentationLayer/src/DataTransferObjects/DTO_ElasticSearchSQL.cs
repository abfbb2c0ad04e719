using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ElasticSearchSQL
    {
        public List<Column> Columns { get; set; } = new List<Column>();
        public List<List<object>> Rows { get; set; } = new List<List<object>>();
        public int statusCode { get; set; }
        public string statusmessage { get; set; }
    }
}
