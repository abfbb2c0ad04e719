using ValtaTo.CommonPlatform;

namespace PresentationLayer.APIDTOs
{
    /// <summary>
    /// Represents the Token Vendor API response DTO.
    /// </summary>
    /// <remarks>API Attributes: +DataType:Object/Credentials -Format:JSON</remarks>
    public class TokenVendorResponseApiDTO : ApiDTO
    {
        /// <summary>
        /// Result dataType.
        /// </summary>
        public object data { get; set; }
    }

}
