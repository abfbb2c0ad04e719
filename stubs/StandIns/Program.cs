// Starts the stand-ins for the servers that the program talks to, on fixed ports of this machine, and runs until stopped:
// dotnet run --project stubs/StandIns -- <folder>. Each keeps its files (mail, indexes, buckets) under the folder.
namespace StandIns
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "standins");
            Console.WriteLine("SMTP:          127.0.0.1:" + SmtpReceiver.SmtpServer.Start(Path.Combine(folder, "mail"), 2525));
            Console.WriteLine("Elasticsearch: " + ElasticsearchStandIn.ElasticServer.Start(Path.Combine(folder, "elasticsearch"), 9200));
            Console.WriteLine("S3 and STS:    " + S3StandIn.S3Server.Start(Path.Combine(folder, "s3"), 9000));
            Console.WriteLine("OpenID token:  " + OpenIdProviderStandIn.OpenIdProvider.Start("http://127.0.0.1:9010", 9010));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// The port, or a free port of this machine when it is 0.
        /// </summary>
        public static int PortOrFree(int port)
        {
            if (port != 0)
                return port;
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
