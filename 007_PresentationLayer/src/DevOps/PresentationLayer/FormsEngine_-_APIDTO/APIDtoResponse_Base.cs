/*
 * Abstract base for API responses; every instance starts with a fresh status code and an empty
 * status message.
 */
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    public abstract class APIDtoResponse{
        public OperationStatusCode statusCode { get; set; }
        public string statusMessage { get; set; }

        public APIDtoResponse(){
            statusCode = new OperationStatusCode();
            statusMessage = string.Empty;
        }
    }
}
