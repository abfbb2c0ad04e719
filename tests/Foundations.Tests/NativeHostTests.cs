using System.Diagnostics;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundations.Tests
{
    /// <summary>
    /// The native-messaging host (005) run with mono as the browser runs it: frames on its standard input and output,
    /// its PACS viewers' stand-ins, and a Foundations server that records what the host posts to it.
    /// </summary>
    public class NativeHostTests : IDisposable
    {
        private static readonly string HostFolder = BuiltPrograms.OutputFolder("005_FoundationsNativeMessaging", "net48");
        private readonly string workFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nativehost-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly HttpListener server = new HttpListener();
        private readonly List<(string Path, JObject Body)> posts = new List<(string, JObject)>();
        private readonly string serverUrl;

        public NativeHostTests()
        {
            int port = StandIns.Program.PortOrFree(0);
            serverUrl = "http://127.0.0.1:" + port + "/";
            server.Prefixes.Add(serverUrl);
            server.Start();
            Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context = await server.GetContextAsync();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (posts)
                        posts.Add((context.Request.Url.AbsolutePath, JObject.Parse(body)));
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            server.Close();
            Directory.Delete(workFolder, true);
        }

        private Process StartHost(params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono") { WorkingDirectory = workFolder, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(HostFolder, "FoundationsNativeMessagingHost.exe"));
            foreach (string argument in arguments)
                start.ArgumentList.Add(argument);
            start.Environment["PATH"] = HostFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            start.Environment["LD_PRELOAD"] = Path.Combine(HostFolder, "libkeepinheritedpipes.so");
            return Process.Start(start);
        }

        /// <summary>
        /// Sends the messages as frames and reads the answers: for each, the receipt and then the message that the host sends back.
        /// </summary>
        private List<JObject> Exchange(params JObject[] messages)
        {
            using Process host = StartHost();
            try
            {
                Stream input = host.StandardInput.BaseStream, output = host.StandardOutput.BaseStream;
                List<JObject> answers = new List<JObject>();
                foreach (JObject message in messages)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
                    input.Write(BitConverter.GetBytes(bytes.Length));
                    input.Write(bytes);
                    input.Flush();
                    for (int i = 0; i < 2; i++)
                    {
                        byte[] length = new byte[4];
                        output.ReadExactly(length);
                        byte[] answer = new byte[BitConverter.ToInt32(length)];
                        output.ReadExactly(answer);
                        answers.Add(JObject.Parse(Encoding.UTF8.GetString(answer)));
                    }
                }
                return answers;
            }
            finally
            {
                host.Kill();
            }
        }

        private JObject GoTo(string pacsType, string accession) => new JObject
        {
            ["command"] = "GoTo", ["PACSType"] = pacsType, ["userName"] = "drsmith", ["baseURL"] = "https://pacs.example", ["sessionId"] = "s-1",
            ["serverURL"] = serverUrl, ["accessionNum"] = accession, ["mrn"] = "MRN-7",
            ["foundationsUser"] = new JObject { ["userId"] = "5", ["userEmail"] = "ada@example.org", ["hl-user-token"] = "token-5" },
            ["PACSSpecificConfiguration"] = new JObject { ["serverIp"] = "localhost", ["imageSuiteDSN"] = "isite", ["userName"] = "reader", ["passWord"] = "secret" }
        };

        private string[] ViewerLog(string file) => File.ReadAllLines(Path.Combine(workFolder, file));

        [Fact]
        public void AGoTo_ReachesEachViewerWithItsAccessionNumber_IsAnswered_AndAudited()
        {
            foreach ((string type, string log, string expected) in new[]
            {
                ("intelerad", "InteleViewer.log", "loadOrderByAccessionNum ACC-100"),
                ("isite", "FoundationsISRViewer.log", "{\"command\":\"GoTo\",\"accesionNumber\":\"ACC-100\",\"patientMRN\":\"MRN-7\",\"hlToken\":\"token-5\",\"serverurl\":\"" + serverUrl + "\"}")
            })
            {
                JObject goTo = GoTo(type, "ACC-100");
                List<JObject> answers = Exchange(goTo);
                Assert.True(JToken.DeepEquals(new JObject { ["received"] = goTo }, answers[0]));
                Assert.True(JToken.DeepEquals(goTo, answers[1]));
                for (int i = 0; i < 50 && !(File.Exists(Path.Combine(workFolder, log)) && ViewerLog(log).Contains(expected)); i++)
                    Thread.Sleep(100);
                Assert.Contains(expected, ViewerLog(log));
            }
            lock (posts)
                Assert.Contains(posts, post => post.Path == "/API/v3/Audit/PACS" && ((string)post.Body["AuditMessage"]).EndsWith("accesionNumber: ACC-100"));
        }

        [Fact]
        public void Close_UnloadsTheOrderOfItsAccessionNumber_OrEveryOrderWithoutOne()
        {
            Exchange(GoTo("intelerad", "ACC-1"), new JObject { ["command"] = "Close", ["accessionNum"] = "ACC-1", ["patientMRN"] = "MRN-7" }, new JObject { ["command"] = "Close" });
            Assert.Equal(new[] { "close ACC-1 MRN-7 discard", "closeAll discard" }, ViewerLog("InteleViewer.log").Where(line => line.StartsWith("close")));
        }

        [Fact]
        public void TheISiteDriver_IsStartedOnce_GetsTheCloseAfterTheGoTo_AndIsStoppedByShutDown()
        {
            // the driver runs under mono: it is found by its command line and its folder
            Func<bool> driverRuns = () => Directory.GetDirectories("/proc").Any(process =>
            {
                try { return File.ReadAllText(process + "/cmdline").Contains("FoundationsISRViewer.exe") && new DirectoryInfo(process + "/cwd").LinkTarget == workFolder; }
                catch (IOException) { return false; }
                catch (UnauthorizedAccessException) { return false; }
            });
            Exchange(GoTo("isite", "ACC-1"), new JObject { ["command"] = "Close", ["accessionNum"] = "ACC-1" }, new JObject { ["command"] = "ShutDown", ["foundationsUser"] = GoTo("isite", "ACC-1")["foundationsUser"] });
            for (int i = 0; i < 50 && driverRuns(); i++)
                Thread.Sleep(100);
            Assert.False(driverRuns());
            string[] log = ViewerLog("FoundationsISRViewer.log");
            Assert.Equal(new[] { "start localhost isite reader", "{\"command\":\"close\"}" }, log.Where(line => line.StartsWith("start") || line.Contains("close")));
        }

        [Fact]
        public void AGoToWithoutAUserName_IsAnsweredAsSent_AndPostsTheErrorToTheServer()
        {
            JObject incomplete = GoTo("intelerad", "ACC-2");
            incomplete.Remove("userName");
            List<JObject> answers = Exchange(GoTo("intelerad", "ACC-1"), incomplete);
            Assert.True(JToken.DeepEquals(incomplete, answers[3]));
            lock (posts)
                Assert.Contains(posts, post => post.Path == "/API/v3/ClientSideExceptions"
                    && (string)post.Body["exception"]["Message"] == "PACS Username not provided for launching PACS viewer" && (string)post.Body["source"] == "Foundations Native Messaging App");
        }

        [Fact]
        public void DetectEnv_PrintsTheVersionThatTheInstalledViewerReports()
        {
            string ReadAll(Process process)
            {
                using (process)
                    return process.StandardOutput.ReadToEnd();
            }
            ProcessStartInfo viewer = new ProcessStartInfo("mono", Path.Combine(HostFolder, "FoundationsISRViewer.exe") + " --detectEnv") { RedirectStandardOutput = true };
            string reported = (string)JObject.Parse(ReadAll(Process.Start(viewer)))["versionInfo"];
            Assert.Contains("PACSViewer installation for isite detected with version: " + reported, ReadAll(StartHost("--detectEnv", "isite", "localhost", "isite", "reader", "secret")));
        }
    }
}
