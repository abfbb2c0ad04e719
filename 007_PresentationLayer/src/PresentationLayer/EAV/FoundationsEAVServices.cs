/*
 * Declares the EAV selector carried by UploadFileRequest and a WCF service contract whose single
 * operation takes that request and returns an UploadFileResponse.
 */
using System.Security.Principal;
using System.ServiceModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


using ValtaTo;
using ValtaTo.Utilities;
using ValtaTo.ServiceLayer;
using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{ 
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no member.
    /// </summary>
    public enum EAV
    {
        Id = 1,
        Pic = 2,
        Name = 3,
        Content = 4
    }

    [ServiceContract]

    public interface IFileWebServices
    {
        [System.ServiceModel.OperationContract]
        UploadFileResponse UploadFile(UploadFileRequest request);
    }
        
}
