using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class Response_GetListeners : ServiceResponse
    {
        public List<DTO_DataLoadListener> ListenerInfoList { get; set; } = new List<DTO_DataLoadListener>();
    }
}
