namespace ValtaTo.ServiceLayer
{
    /// <summary>
    /// The caller's session as the platform's services see it.
    /// </summary>
    public interface IService
    {
    }
}
