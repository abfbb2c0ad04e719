/*
 * Holds one release's version label, its release date as text and its notes as a string array; all
 * three start null.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_ReleaseNotes : ApiDTO
    {
        public string? version { get; set; }
        public string? release_date { get; set; }
        public string[]? notes { get; set; }

        public ApiDTO_ReleaseNotes()
        {
        }
    }
}
