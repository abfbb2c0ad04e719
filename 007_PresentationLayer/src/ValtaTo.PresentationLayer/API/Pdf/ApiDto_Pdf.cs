using ValtaTo.CommonPlatform;
using ValtaTo.Utilities;


namespace PresentationLayer.APIDTOs
{
    /// <summary>
    /// Pacs
    /// </summary>
    /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
    public class ApiDto_Pacs : ApiDTO
    {
        /// <summary>
        /// Token
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string token { get; set; }
        /// <summary>
        /// pacsInstanceName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string pacsInstanceName { get; set; }
        /// <summary>
        /// Both fields start as null, unlike most DTOs here that default to empty strings. Readers
        /// must check for null.
        /// </summary>
        public ApiDto_Pacs()
        {
            token = null;
            pacsInstanceName = null;
        }

    }
    /// <summary>
    /// All strings default to null and isFullWidth to false, because the constructor below sets
    /// nothing.
    /// </summary>
    public class ApiDto_Pdf : ApiDTO
    {
        /// <summary>
        /// OutputAbsPath
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string OutputAbsPath { get; set; }
        /// <summary>
        /// FileName
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string FileName { get; set; }

        /// <summary>
        /// ReportUrl
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string ReportUrl { get; set; }

        /// <summary>
        /// HeaderHtml
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string HeaderHtml { get; set; }

        /// <summary>
        /// FooterHtml
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string FooterHtml { get; set; }
        /// <summary>
        /// ApplicationURL
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string ApplicationURL { get; set; }
        /// <summary>
        /// AuthToken
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Text</remarks>
        public string AuthToken { get; set; }
        /// <summary>
        /// isFullWidth
        /// </summary>
        /// <remarks>API Attributes: +DataType:All -Format:Numeric</remarks>
        public bool isFullWidth { get; set; }

        /// <summary>
        /// No field is initialised, so a caller that skips a path or URL passes null onward.
        /// </summary>
        public ApiDto_Pdf()
        {
        }

    }

    /// <summary>
    /// createPDF
    /// </summary>
    /// <remarks>API Attributes: +DataType:name -Format:Text</remarks>
    public class ApiDto_createPDF : ApiDTO
    {
        /// <summary>
        /// pdfcreated
        /// </summary>
        /// <remarks>API Attributes: +DataType:name -Format:Text</remarks>
        public string pdfcreated { get; set; }
        /// <summary>
        /// objId
        /// </summary>
        /// <remarks>API Attributes: +DataType:id -Format:Numeric</remarks>
        
        public int objId { get; set; }
        /// <summary>
        /// objId stays 0 and pdfcreated stays null until the handler fills them. 0 is
        /// indistinguishable from a real id of 0.
        /// </summary>
        public ApiDto_createPDF()
        {

        }

    }

}
