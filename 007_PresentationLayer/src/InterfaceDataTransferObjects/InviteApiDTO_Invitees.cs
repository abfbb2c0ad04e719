/*
 * Invitation request holding a list of invitees and a message, both starting empty.
 */
using ValtaTo.DataTransferObjects.APIDTOs;

namespace ValtaTo.DataTransferObjects.APIDTOs;

public class InviteApiDTO_Invitees : ValtaTo.CommonPlatform.ApiDTO
{

    public List<InviteApiDTO_Invitee> invitees { get; set; }
    public string message { get; set; }

    public InviteApiDTO_Invitees()
    {
        invitees = new List<InviteApiDTO_Invitee>();
        message = string.Empty;
    }

}
