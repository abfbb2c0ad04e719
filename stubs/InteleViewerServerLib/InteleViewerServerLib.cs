// Stand-in for InteleViewerServerLib, the COM library of Intelerad's InteleViewer (a desktop PACS viewer, an outside
// program that is not rebuilt): the interface and class that IntelleradPACSViewer calls. It opens no viewer; each call
// is written as a line to InteleViewer.log in the current directory, where a run can read what it was asked to do.
using System;
using System.IO;

namespace InteleViewerServerLib
{
    public interface IInteleViewerControl7
    {
        string username { get; set; }
        string baseUrl { get; set; }
        string sessionId { get; set; }
        string interfaceVersion { get; }
        void loadOrderByAccessionNum(string accessionNumber);
        void close(string accessionNumber, string patientMRN, string mode);
        void closeAll(string mode);
    }

    public class CInteleViewerControl : IInteleViewerControl7
    {
        private string user, url, session;

        public string username { get => user; set { user = value; Record("username " + value); } }
        public string baseUrl { get => url; set { url = value; Record("baseUrl " + value); } }
        public string sessionId { get => session; set { session = value; Record("sessionId " + value); } }
        public string interfaceVersion => "7.0 stand-in";

        public void loadOrderByAccessionNum(string accessionNumber) => Record("loadOrderByAccessionNum " + accessionNumber);

        public void close(string accessionNumber, string patientMRN, string mode) => Record("close " + accessionNumber + " " + patientMRN + " " + mode);

        public void closeAll(string mode) => Record("closeAll " + mode);

        private static void Record(string line)
        {
            File.AppendAllText("InteleViewer.log", line + Environment.NewLine);
        }
    }
}
