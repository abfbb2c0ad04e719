/*
 * Carries one form name string, which the constructor sets to empty so it does not start null.
 */
using ValtaTo.CommonPlatform;
using System.Net.Http;

namespace ValtaTo.PresentationLayer
{
    public class FormsEngineApiDTO_CurrentForm : ApiDTO
    {
        public string CurrentForm { get; set; }
        public FormsEngineApiDTO_CurrentForm()
        {
            CurrentForm = string.Empty;
        }
    }
}
