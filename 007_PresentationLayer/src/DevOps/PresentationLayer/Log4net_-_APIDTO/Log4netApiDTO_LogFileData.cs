/*
 * Adds nothing to the string response base it inherits.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Net.Http;

namespace ValtaTo.PresentationLayer
{
    public class Log4netApiDTO_LogFileData : ApiDTO_String
    {

    }
}
