namespace ValtaTo.DataTransferObjects
{
    public class KeyValueItem
    {
    }
}
