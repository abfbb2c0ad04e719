namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Encounters' images: the outcome codes of saving them.
    /// </summary>
    public class EncounterBL
    {
        public enum SP_SaveImageCodes
        {
            Success = 1
        }
    }
}
