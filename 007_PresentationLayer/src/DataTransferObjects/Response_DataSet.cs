using System.Collections;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A service answer that carries a list of rows of any kind.
    /// </summary>
    public class Response_DataSet : ServiceResponse
    {
        public IEnumerable data { get; set; }
    }
}
