/*
 * Returns an attachment preview as an HttpClient StreamContent, so a caller reads its body as a
 * stream rather than as a string.
 */
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using System.Net.Http;

namespace PresentationLayer.APIDTOs
{
    public class AttachmentAPIDTO : ApiDTO
    {
        public StreamContent AttachmentPreview { get; set; }
        public AttachmentAPIDTO() : base()
        {
        }
    }
}
