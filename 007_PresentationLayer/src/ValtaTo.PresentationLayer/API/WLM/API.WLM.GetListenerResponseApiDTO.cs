/*
 * Response object carrying one data-load listener record; the constructor seeds an empty instance
 * so ListenerInfo starts non-null.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace PresentationLayer.APIDTOs
{

    public class GetListenerResponseApiDTO : ApiDTO
    {
        public DTO_DataLoadListener ListenerInfo { get; set; }

        public GetListenerResponseApiDTO()
        {
            this.ListenerInfo = new DTO_DataLoadListener();
        }
    }
}
