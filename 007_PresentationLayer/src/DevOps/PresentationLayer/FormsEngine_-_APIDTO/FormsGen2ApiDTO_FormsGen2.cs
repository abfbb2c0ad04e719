/*
 * Describes a form by schema URL, name, API path and an existence flag held as a string; all of
 * them start null.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class FormsGen2ApiDTO_FormsGen2 : ApiDTO
    {
        public string formSchemaURL {
            get; set; }

        public string formName {
            get; set; }

        public string form_api_UrlPath {
            get; set; }

        public string formExists {
            get; set; }
    }
}
