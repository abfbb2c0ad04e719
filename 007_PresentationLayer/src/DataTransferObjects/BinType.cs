namespace ValtaTo.DataTransferObjects
{
    public enum BinType
    {
        None,
        NoBins,
        Other
    }
}
