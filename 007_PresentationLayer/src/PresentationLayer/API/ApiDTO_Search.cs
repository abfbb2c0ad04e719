/*
 * Search request; searchValue turns null into empty text, while searchCriteria has no such guard
 * and can be set to null.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_Search : ApiDTO
    {
        public string searchCriteria { get; set; }
        private string _searchValue;
        public string searchValue { get { return _searchValue; } set { _searchValue = value == null ? string.Empty : value; } }

        public ApiDTO_Search()
        {
            searchCriteria = string.Empty;
            _searchValue = string.Empty;
        }
    }
}
