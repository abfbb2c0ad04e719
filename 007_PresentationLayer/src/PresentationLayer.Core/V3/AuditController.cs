/*
 * Records audit entries sent by clients and returns filtered, paged audit history. AddAudit copies
 * the posted fields into a DTO_Audit and routes by audit type: sign-out and session-extend entries
 * go to AuditBL.AuditExtendSessionorSignout, and all other types go to AuditBL.AddAudit. PACSAudit
 * records an entry only when both a type and a message are present. GetAuditData turns the request
 * strings into a DTO_AuditFilter and looks up the user behind each row. Each method resolves the
 * calling user from the request before it calls the business layer.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataTransferObjects.APIDTOs;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Mvc;

namespace ValtaTo.PresentationLayer.Controllers.API_V3;

[ApiController]
[Route("API/v3/Audit")]
public class AuditController : ControllerBase
{
    [Route("")]
    [HttpPost]
    [RequiresAuthentication]
    public ApiDTO_Audit AddAudit([FromForm] ApiDTO_Audit auditData)
    {
        int response = 0;
        // The logged-in caller is passed to the business layer alongside the audit data, so the
        // entry is tied to whoever made this request.
        DTO_User user = ControllerHelper.GetLoggedInUser(base.Request);
        DTO_Audit auditData2 = new DTO_Audit();
        auditData2.Id = auditData.Id;
        auditData2.UserId = auditData.UserId;
        auditData2.SessionId = auditData.SessionId;
        auditData2.AuditedOn = auditData.AuditedOn;
        auditData2.AuditType = auditData.AuditType;
        auditData2.AuditMessage = auditData.AuditMessage;
        auditData2.fk_AutoTestRun = auditData.fk_AutoTestRun;

        // Only the sign-out and extend-session path receives the whole DTO, including Id,
        // SessionId, AuditedOn and fk_AutoTestRun. The default path forwards only the type and
        // message, so the other copied fields go unused there.
        switch (auditData.AuditType)
        {
            case AuditType.UserSignOutV1:
            case AuditType.UserExtendSessionV1:
                response = AuditBL.AuditExtendSessionorSignout(auditData2, user);
                break;
            default:
                response = AuditBL.AddAudit(user, auditData2.AuditType, auditData2.AuditMessage, null);
                break;
        }
        // A positive count from the business layer means the entry was stored, and the input is
        // echoed back unchanged. Zero or less becomes an exception.
        if (response > 0)
        {
            return auditData;
        }
        else
        {
            throw new FoundationsException("Add Audit not working", "");
        }
    }


    [Route("PACS")]
    [HttpPost]
    [RequiresAuthentication]
    public ApiDTO_Audit PACSAudit(ApiDTO_Audit auditData)
    {
        // When the type is kNone or the message is empty, nothing is recorded and an empty
        // ApiDTO_Audit is returned instead of an error.
        if (auditData.AuditType != AuditType.kNone && !string.IsNullOrEmpty(auditData.AuditMessage))
        {
            int response = 0;
            DTO_User user = ControllerHelper.GetLoggedInUser(base.Request);
            DTO_Audit newAuditData = new DTO_Audit();
            newAuditData.AuditType = auditData.AuditType;
            newAuditData.AuditMessage = auditData.AuditMessage;

            response = AuditBL.AddAudit(user, newAuditData.AuditType, newAuditData.AuditMessage, null);

            if (response > 0)
            {
                return auditData;
            }
            else
            {
                throw new FoundationsException("Add Audit not working for PACS", "");
            }
        }

        return new ApiDTO_Audit();
    }




    [Route("GetAuditData")]
    [HttpPost]
    [RequiresAuthentication]
    public ApiDTO_AuditData GetAuditData([FromBody] AuditApiDTO_AuditData request)
    {
        DTO_User callingUser = ControllerHelper.GetLoggedInUser(base.Request);
        ApiDTO_AuditData response = new ApiDTO_AuditData();
        // Dates must match "MM/dd/yyyy h:mm tt" exactly in the invariant culture, or ParseExact
        // throws a FormatException. A missing date leaves that bound null. Page number 0 or less
        // becomes 1. A page size outside 1..499 becomes 200: 500 gives 200, 0 gives 200, and 50
        // stays 50.
        DTO_AuditFilter filter = new DTO_AuditFilter
        {
            AuditFrom = (string.IsNullOrEmpty(request.auditFrom) ? null : (new DateTime?(DateTime.ParseExact(request.auditFrom.Trim(), "MM/dd/yyyy h:mm tt", System.Globalization.CultureInfo.InvariantCulture)))),
            AuditTo = (string.IsNullOrEmpty(request.auditTo) ? null : (new DateTime?(DateTime.ParseExact(request.auditTo.Trim(), "MM/dd/yyyy h:mm tt", System.Globalization.CultureInfo.InvariantCulture)))),
            AuditUser = request.auditUser,
            AuditMessage = request.auditMessage?.Trim(),
            PageNumber = ((request.pageNumber <= 0) ? 1 : request.pageNumber),
            PageSize = ((request.pageSize > 0 && request.pageSize < 500) ? request.pageSize : 200)
        };
        List<DTO_AuditDetails> allAuditData = AuditBL.GetAuditData(filter, callingUser);
        // When the business layer returns null, the endpoint returns null rather than an empty
        // list.
        if (allAuditData != null)
        {
            List<ApiDTO_AuditInfo> responseAuditDate = new List<ApiDTO_AuditInfo>();
            foreach (DTO_AuditDetails dtoAudit in allAuditData)
            {
                // One user lookup is made per audit row. If the user is not found, the row shows
                // "Unknown" as the first name and an empty last name.
                DTO_User dtoUserInAudit = UserBL.GetUserById(dtoAudit.UserId, false, false);
                responseAuditDate.Add(new ApiDTO_AuditInfo
                {
                    FirstName = ((dtoUserInAudit != null) ? dtoUserInAudit.FirstName : "Unknown"),
                    LastName = ((dtoUserInAudit != null) ? dtoUserInAudit.LastName : ""),
                    AuditedOn = Helper.GetDateTimeFormattedActual(Helper.ConvertToDateTime_AllowNull(dtoAudit.AuditedOn)),
                    AuditType = dtoAudit.AuditType,
                    AuditMessage = Helper.Encode(dtoAudit.AuditMessage),
                    pageSize = filter.PageSize,
                    pageNumber = filter.PageNumber
                });
            }
            response.AuditData = responseAuditDate;
            return response;
        }
        return null;
    }
}
