using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using System.Collections.Generic;

namespace PresentationLayer.APIDTOs
{
    /// <summary>
    /// Run the given SQL Queries
    /// </summary>
    /// <remarks>API Attributes: +DataType:SqlString -Format:Text</remarks>
    public class RunSQLQueriesRequest : ApiDTO
    {
        /// <summary>
        /// SQL string to be run in the database
        /// </summary>
        public List<string> SqlRequest { get; set; }
    }
}
