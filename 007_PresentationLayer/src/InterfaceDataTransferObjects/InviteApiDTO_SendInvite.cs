/*
 * Send-invite request and its response; the response copies the message results from a
 * DTO_SendEmail when one is given.
 */
namespace ValtaTo.DataTransferObjects.APIDTOs;

public class InviteApiDTO_SendInvite : ValtaTo.CommonPlatform.ApiDTO
{
    public List<DTO_Invitee> Invitees { get; set; }
    public string EmailMessage { get; set; }


    public InviteApiDTO_SendInvite()
    {
        Invitees = new List<DTO_Invitee>();
    }
}
public class EmailInviteResponse : ValtaTo.CommonPlatform.ApiDTO
{
    public bool status = false;
    /// <summary>
    /// This property hides ApiDTO.MessageResults, so code typed as ApiDTO sees the base list, not
    /// this one.
    /// </summary>
    public List<MessageResult> MessageResults { get; set; }
    public EmailInviteResponse(DTO_SendEmail responseSendInvite)
    {
        if (responseSendInvite != null)
        {
            this.MessageResults = responseSendInvite.MessageResults;

        }
    }

}
