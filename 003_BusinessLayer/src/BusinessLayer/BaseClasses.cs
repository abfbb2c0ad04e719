/*
 * Empty abstract base for client request objects; it holds no state.
 */
namespace ValtaTo.BusinessLayer.Utils.FoundationsRequest
{
    public abstract class ClientDtoRequest
    {
        public ClientDtoRequest()
        {
        }
    }
}
