// Stand-in for the NativeMessaging package, which the registry does not serve: the browser's native-messaging
// channel as FoundationsHost uses it. Listen reads the frames that the browser writes to standard input (a 4-byte
// little-endian length, then that many bytes of UTF-8 JSON) and hands each message to ProcessReceivedMessage;
// SendMessage writes a frame the same way to standard output. Registering the host with the browsers is not done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NativeMessaging
{
    public class ChromiumBrowser
    {
        public static readonly ChromiumBrowser GoogleChrome = new ChromiumBrowser("Google Chrome");
        public static readonly ChromiumBrowser MicrosoftEdge = new ChromiumBrowser("Microsoft Edge");

        public string Name { get; }

        public ChromiumBrowser(string name)
        {
            Name = name;
        }
    }

    public abstract class Host
    {
        private readonly bool sendConfirmationReceipt;
        private readonly Stream input = Console.OpenStandardInput();
        private readonly Stream output = Console.OpenStandardOutput();

        public List<ChromiumBrowser> SupportedBrowsers { get; } = new List<ChromiumBrowser>();

        public abstract string Hostname { get; }

        /// <summary>
        /// With sendConfirmationReceipt, each message is acknowledged with a frame {"received": message} before it is processed.
        /// </summary>
        protected Host(bool sendConfirmationReceipt)
        {
            this.sendConfirmationReceipt = sendConfirmationReceipt;
        }

        protected abstract void ProcessReceivedMessage(JObject data);

        public virtual void UploadLogs()
        {
        }

        public virtual void DetectEnvironment(string PACSType, List<string> additionalParams)
        {
        }

        /// <summary>
        /// Reads and processes messages until standard input ends; an error in processing ends it only with stopOnError.
        /// </summary>
        public void Listen(bool stopOnError)
        {
            JObject message;
            while ((message = Read()) != null)
            {
                try
                {
                    if (sendConfirmationReceipt)
                        SendMessage(new JObject { ["received"] = message });
                    ProcessReceivedMessage(message);
                }
                catch (Exception) when (!stopOnError)
                {
                }
            }
        }

        public void SendMessage(JObject data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data.ToString(Formatting.None));
            lock (output)
            {
                output.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }

        private JObject Read()
        {
            byte[] length = ReadExactly(4);
            if (length == null)
                return null;
            byte[] bytes = ReadExactly(BitConverter.ToInt32(length, 0));
            return bytes == null ? null : JObject.Parse(Encoding.UTF8.GetString(bytes));
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, got; read < count; read += got)
            {
                got = input.Read(buffer, read, count - read);
                if (got == 0)
                    return null;
            }
            return buffer;
        }
    }
}
