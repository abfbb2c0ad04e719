/*
 * A request with a user id, which defaults to -1, and a comment, plus a boolean result type that
 * adds nothing to its base.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_RejectUserAccountReq : ApiDTO
    {
        public int userId { get; set; }

        public string comment { get; set; }
        public ApiDTO_RejectUserAccountReq()
        {
            userId = -1;
            comment = string.Empty;
        }

    }

    public class ApiDTO_RejectUserAccount : ApiDTO_Bool
    {
        public ApiDTO_RejectUserAccount() : base() { }
    }
}
