namespace ValtaTo.DataTransferObjects
{
    public class Response_LockedForm
    {
    }
}
