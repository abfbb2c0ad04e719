namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// What the PDF maker (hlpdf.js, run by node) is to print: the report's address, the token to open it with, where the PDF goes.
    /// </summary>
    public class RequestPdfCreate
    {
        public string ReportUrl { get; set; }
        public string FileName { get; set; }
        public string ApplicationURL { get; set; }
        public string OutputAbsPath { get; set; }
        public string HeaderHtml { get; set; }
        public string FooterHtml { get; set; }
        public string AuthToken { get; set; }
        public bool isFullWidth { get; set; }
    }
}
