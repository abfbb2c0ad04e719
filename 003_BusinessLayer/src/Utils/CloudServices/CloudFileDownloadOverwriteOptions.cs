/*
 * Overwrite choice passed to downloadFile, where zero is the default and means do not overwrite.
 */
namespace ValtaTo.BusinessLayer
{
    public enum CloudFileDownloadOverwriteOptions
    {
        DO_NOT_OVERWRITE = 0,
        OVERWRITE        = 1
    }
}
