namespace ValtaTo.DataTransferObjects
{
    public class KVPair
    {
    }
}
