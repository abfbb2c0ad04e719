/*
 * Upload result that reuses the boolean wrapper, whose Value starts false.
 */
namespace ValtaTo.PresentationLayer
{
    public class UploadFilesAPIdto_Upload : ApiDTO_Bool
    {
        public UploadFilesAPIdto_Upload()
        {
        }
    }
}
