/*
 * Serves stored files by name. Each action looks up the stored object record for the file name,
 * takes the consuming type from the name's extension, reads the content through
 * AbstractionBL.ReadObject and returns the buffer as a file download. The two actions differ in
 * how they report failure and in which stored name they send back.
 */
using Microsoft.AspNetCore.Mvc;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using ValtaTo.BusinessLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using System.Text.Json;
using Microsoft.Extensions.Options;
using ValtaTo.CommonPlatform;
using System.Net;
using System.Net.Http.Headers;

namespace PresentationLayer.Controllers.API_V3
{
    [Route("API/v3/ALObject")]
    [ApiController]
    public class ALObjectController : ControllerBase
    {
        [HttpGet()]
        [Route("attachment")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ActionResult GetAttachment(string fileName)
        {
            string sSourceTable = string.Empty;
            DTO_User oUser = ControllerHelper.GetLoggedInUser(Request);

            try
            {
                DTO_ObjectStorageAbstraction oparentobject = AbstractionBL.ReadALObjectFromDBUsingFileName(fileName);
                // The consuming type is the extension without its dot, so "report.pdf" gives
                // "pdf". It is set on the record before ReadObject, so the read sees it.
                oparentobject.consumingtype = Path.GetExtension(fileName).TrimStart('.');
                oparentobject = AbstractionBL.ReadObject(oparentobject);

                if (oparentobject.objectfound)
                {
                    MemoryStream m = new MemoryStream(oparentobject.readobjectbuffer);
                    return File(m, Helper.GetMimeMapping(oparentobject.filename), oparentobject.filename);
                }
                else
                {
                    // The catch below also catches this exception. Callers therefore receive the
                    // "attachment not found" exception, and only after the error has been logged.
                    throw new FoundationsException("Internal server error: Error while downloading attachment", "Attachment Download Error");
                }
            }
            catch (Exception exc)
            {
                // When no proxy master user is set, an empty string is passed in place of its
                // name.
                ErrorHandler.AppHandleError(exc, oUser.FullName, "", oUser.proxyMasterUserName != null ? oUser.proxyMasterUserName : "");
                throw new FoundationsException("Internal server error: attachment not found", "attachment not found");
            }
        }

        [HttpGet()]
        [Route("ALObjectByFileName")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ActionResult getALObjectByFileName(string filename)
        {
            DTO_User oUser = ControllerHelper.GetLoggedInUser(Request);
            string sComments = string.Empty;

            sComments = string.Format("Accessing API: ALObject - getALObjectByFileName");
            AuditBL.AddAudit(oUser, AuditType.ToBeTaken, sComments);


            DTO_ObjectStorageAbstraction oRequest = new DTO_ObjectStorageAbstraction();
            // The record is read through AbstractionDAL here, while GetAttachment reads it through
            // AbstractionBL.
            oRequest = AbstractionDAL.ReadALObjectFromDBUsingFileName(filename);
            oRequest.consumingtype = Path.GetExtension(filename).TrimStart('.');
            oRequest = AbstractionBL.ReadObject(oRequest);

            if (oRequest.objectfound)
            {
                MemoryStream m = new MemoryStream(oRequest.readobjectbuffer);
                // Unlike GetAttachment, the MIME type and download name here come from fromFile
                // rather than filename.
                return File(m, Helper.GetMimeMapping(oRequest.fromFile), oRequest.fromFile);
            }
            else
            {
                // On a miss, the same audit comment is written a second time. The exception that
                // follows is not caught in this method.
                AuditBL.AddAudit(oUser, AuditType.ToBeTaken, sComments);
                throw new FoundationsException("Exception while accessing ALObjectController", "Exception while accessing ALObjectController");
            }
        }
    }
}
