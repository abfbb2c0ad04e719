// Stand-in for Amazon S3 and its token service (STS), which can't be had here: a small HTTP server on this
// machine that keeps each bucket's objects as files under a folder. It answers only what AWSConnector and
// TokenVendorBL call: put, get and delete an object, list a bucket's objects (path style: the SDK uses it for an address by IP),
// and GetFederationToken, which issues new temporary credentials. It does not check signatures.
// The AWS SDK reaches it through AWS_ENDPOINT_URL_S3 and AWS_ENDPOINT_URL_STS (see the README).
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace S3StandIn
{
    public static class S3Server
    {
        /// <summary>
        /// Starts a server on the port given (a free one when 0) of this machine that keeps objects under the folder; its address.
        /// </summary>
        public static string Start(string folder, int port = 0)
        {
            port = StandIns.Program.PortOrFree(port);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context, folder));
                }
            });
            return "http://127.0.0.1:" + port;
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                byte[] body = ReadBody(request);
                string form = Encoding.UTF8.GetString(body);
                if (request.HttpMethod == "POST" && form.Contains("Action=GetFederationToken"))
                {
                    Write(response, 200, "text/xml", FederationToken(form));
                    return;
                }
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
                int slash = path.IndexOf('/');
                string bucket = slash < 0 ? path : path.Substring(0, slash);
                string key = slash < 0 ? string.Empty : path.Substring(slash + 1);
                string bucketFolder = Path.Combine(folder, bucket);
                string file = Path.Combine(bucketFolder, key.Replace('/', Path.DirectorySeparatorChar));
                if (key.Length == 0 && request.HttpMethod == "GET")
                    Write(response, 200, "application/xml", List(bucket, bucketFolder, request.QueryString["prefix"] ?? string.Empty));
                else if (request.HttpMethod == "PUT")
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, body);
                    response.AddHeader("ETag", ETag(body));
                    Write(response, 200, null, string.Empty);
                }
                else if (request.HttpMethod == "DELETE")
                {
                    File.Delete(file);
                    Write(response, 204, null, string.Empty);
                }
                else if (!File.Exists(file))
                    Write(response, 404, "application/xml", "<Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message><Key>" + SecurityElement.Escape(key) + "</Key></Error>");
                else
                {
                    byte[] data = File.ReadAllBytes(file);
                    response.AddHeader("ETag", ETag(data));
                    response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("R"));
                    response.StatusCode = 200;
                    response.ContentType = "application/octet-stream";
                    response.ContentLength64 = data.Length;
                    if (request.HttpMethod != "HEAD")
                        response.OutputStream.Write(data, 0, data.Length);
                    response.Close();
                }
            }
            catch (Exception e)
            {
                Write(response, 500, "application/xml", "<Error><Code>InternalError</Code><Message>" + SecurityElement.Escape(e.Message) + "</Message></Error>");
            }
        }

        /// <summary>
        /// The request's body; an aws-chunked body (signed or with trailing checksums) without its chunk framing.
        /// </summary>
        private static byte[] ReadBody(HttpListenerRequest request)
        {
            var buffer = new MemoryStream();
            request.InputStream.CopyTo(buffer);
            byte[] raw = buffer.ToArray();
            string sha = request.Headers["x-amz-content-sha256"] ?? string.Empty;
            if (!sha.StartsWith("STREAMING-") && !(request.Headers["Content-Encoding"] ?? string.Empty).Contains("aws-chunked"))
                return raw;
            var data = new MemoryStream();
            int position = 0;
            while (position < raw.Length)
            {
                int lineEnd = IndexOfNewLine(raw, position);
                string header = Encoding.ASCII.GetString(raw, position, lineEnd - position);
                int size = Convert.ToInt32(header.Split(';')[0].Trim(), 16);
                position = lineEnd + 2;
                if (size == 0)
                    break;
                data.Write(raw, position, size);
                position += size + 2;
            }
            return data.ToArray();
        }

        private static int IndexOfNewLine(byte[] raw, int start)
        {
            for (int i = start; i < raw.Length - 1; i++)
                if (raw[i] == '\r' && raw[i + 1] == '\n')
                    return i;
            return raw.Length;
        }

        private static string List(string bucket, string bucketFolder, string prefix)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListBucketResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Name>")
                .Append(SecurityElement.Escape(bucket)).Append("</Name><Prefix>").Append(SecurityElement.Escape(prefix)).Append("</Prefix><IsTruncated>false</IsTruncated>");
            if (Directory.Exists(bucketFolder))
                foreach (string file in Directory.GetFiles(bucketFolder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string key = Path.GetRelativePath(bucketFolder, file).Replace(Path.DirectorySeparatorChar, '/');
                    if (!key.StartsWith(prefix, StringComparison.Ordinal))
                        continue;
                    xml.Append("<Contents><Key>").Append(SecurityElement.Escape(key)).Append("</Key><LastModified>")
                        .Append(File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")).Append("</LastModified><ETag>")
                        .Append(SecurityElement.Escape(ETag(File.ReadAllBytes(file)))).Append("</ETag><Size>").Append(new FileInfo(file).Length)
                        .Append("</Size><StorageClass>STANDARD</StorageClass></Contents>");
                }
            return xml.Append("</ListBucketResult>").ToString();
        }

        private static string FederationToken(string form)
        {
            string name = form.Split('&').Select(Uri.UnescapeDataString).FirstOrDefault(pair => pair.StartsWith("Name="))?.Substring(5) ?? "user";
            string accessKeyId = "ASIA" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            return "<GetFederationTokenResponse xmlns=\"https://sts.amazonaws.com/doc/2011-06-15/\"><GetFederationTokenResult><Credentials>"
                + "<SessionToken>" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)) + "</SessionToken>"
                + "<SecretAccessKey>" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(30)) + "</SecretAccessKey>"
                + "<Expiration>" + DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ") + "</Expiration>"
                + "<AccessKeyId>" + accessKeyId + "</AccessKeyId></Credentials><FederatedUser><Arn>arn:aws:sts::000000000000:federated-user/"
                + SecurityElement.Escape(name) + "</Arn><FederatedUserId>000000000000:" + SecurityElement.Escape(name) + "</FederatedUserId></FederatedUser>"
                + "<PackedPolicySize>1</PackedPolicySize></GetFederationTokenResult><ResponseMetadata><RequestId>" + Guid.NewGuid()
                + "</RequestId></ResponseMetadata></GetFederationTokenResponse>";
        }

        private static string ETag(byte[] data)
        {
            return "\"" + Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant() + "\"";
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string text)
        {
            response.StatusCode = status;
            if (contentType != null)
                response.ContentType = contentType;
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
