/*
 * One invitee's first name, last name and email address, each starting as an empty string.
 */
namespace ValtaTo.DataTransferObjects.APIDTOs;
public class InviteApiDTO_Invitee : ValtaTo.CommonPlatform.ApiDTO
{
    public string firstName { get; set; }

    public string lastName { get; set; }

    public string emailAddress { get; set; }

    public InviteApiDTO_Invitee()
    {

        firstName = string.Empty;
        lastName = string.Empty;
        emailAddress = string.Empty;

    }
}
