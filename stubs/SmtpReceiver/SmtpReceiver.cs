// Stand-in for the SMTP server that mail goes to, which can't be had here: a small SMTP receiver on this machine
// (HELO/EHLO, MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT; no authentication, no TLS) that keeps each message it
// is given as a .eml file in a folder, for a run or a test to read. The SMTPServerName and SMTPServerPort settings
// point the program at it (see the README).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SmtpReceiver
{
    public static class SmtpServer
    {
        /// <summary>
        /// Starts a receiver on the port given (a free one when 0) of this machine that keeps messages in the folder; its port.
        /// </summary>
        public static int Start(string folder, int port = 0)
        {
            Directory.CreateDirectory(folder);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Converse(client, folder));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Converse(TcpClient client, string folder)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost SMTP stand-in ready");
                var recipients = new List<string>();
                string from = null, line;
                while ((line = reader.ReadLine()) != null)
                {
                    string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (command == "EHLO" || command == "HELO")
                        writer.WriteLine("250 localhost");
                    else if (command == "MAIL")
                    {
                        from = line.Substring(line.IndexOf(':') + 1).Trim();
                        recipients.Clear();
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "RCPT")
                    {
                        recipients.Add(line.Substring(line.IndexOf(':') + 1).Trim());
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var message = new StringBuilder();
                        message.Append("X-Envelope-From: ").Append(from).Append("\r\n");
                        foreach (string recipient in recipients)
                            message.Append("X-Envelope-To: ").Append(recipient).Append("\r\n");
                        while ((line = reader.ReadLine()) != null && line != ".")
                            message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                        File.WriteAllText(Path.Combine(folder, DateTime.UtcNow.Ticks + "-" + Guid.NewGuid().ToString("N") + ".eml"), message.ToString());
                        writer.WriteLine("250 OK: queued");
                    }
                    else if (command == "RSET" || command == "NOOP")
                        writer.WriteLine("250 OK");
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        return;
                    }
                    else
                        writer.WriteLine("502 Command not implemented");
                }
            }
        }
    }
}
