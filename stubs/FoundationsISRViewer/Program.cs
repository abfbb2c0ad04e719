// Stand-in for FoundationsISRViewer.exe, the program through which ISitePACSViewer drives the iSite viewer (an
// outside program that is not rebuilt). With --detectEnv it prints the viewer's version as JSON {"versionInfo": …};
// otherwise it reads the JSON commands that the host writes, one a line, to the pipe whose handle is its first argument.
// It opens no viewer: what it is asked to do is written as lines to FoundationsISRViewer.log in the current directory.
using System;
using System.IO;
using System.IO.Pipes;

namespace FoundationsISRViewer
{
    public static class Program
    {
        public const string Version = "iSite stand-in 1.0";

        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--detectEnv")
            {
                Console.WriteLine("{\"versionInfo\": \"" + Version + "\"}");
                return;
            }
            Record("start " + string.Join(" ", args, 1, Math.Min(3, args.Length - 1)));
            using (var reader = new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, args[0])))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    Record(line);
            }
        }

        private static void Record(string line)
        {
            File.AppendAllText("FoundationsISRViewer.log", line + Environment.NewLine);
        }
    }
}
