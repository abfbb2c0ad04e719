using ValtaTo.Utilities;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Events from the browser (its exceptions and log files) come in through API/v3/ClientSideExceptions, which writes
    /// them to the error log and to object storage; at start there is nothing to prepare but to say so.
    /// </summary>
    public class ClientsideEventsCollectorBL
    {
        public static void Initialize()
        {
            TracerHelper.Info("ClientsideEventsCollectorBL initialized: client-side events go to the error log and object storage.", "Platform", "Initialize");
        }
    }
}
