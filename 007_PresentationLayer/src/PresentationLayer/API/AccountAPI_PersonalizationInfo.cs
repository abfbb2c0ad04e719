/*
 * Maps each personalization key to a list of strings; the parameterless constructor creates an
 * empty dictionary, and the other keeps the one it is given.
 */
namespace ValtaTo.PresentationLayer
{
    using System.Collections.Generic;

    public class AccountAPI_PersonalizationInfo : ApiDTO_Dictionary<string, List<string>>
    {
        public AccountAPI_PersonalizationInfo(Dictionary<string, List<string>> incoming) : base(incoming)
        {

        }
        public AccountAPI_PersonalizationInfo() : base()
        {
            this.Value = new Dictionary<string, List<string>>();
        }
    }
}
