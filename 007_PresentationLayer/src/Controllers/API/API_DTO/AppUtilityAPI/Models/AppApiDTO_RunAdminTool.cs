/*
 * Returns an admin tool's output as HTML text, a message, a success flag and nested result tables,
 * all starting empty or false.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    public class AppApiDTO_RunAdminTool : ApiDTO
    {
        public string resultAsHtml { get; set; }
        public string displayMessage { get; set; }
        public bool InvalidationSuccess { get; set; }
        /// <summary>
        /// Three levels: a list of tables, each a list of rows, each row a dictionary from string
        /// key to value.
        /// </summary>
        public  List<List<Dictionary<string, object>>> resultTable { get; set; }
        public AppApiDTO_RunAdminTool()
        {
            this.resultAsHtml = string.Empty;
            this.displayMessage = string.Empty;
            this.InvalidationSuccess = false;
            this.resultTable = new  List<List<Dictionary<string, object>>>();
        }
    }
}
