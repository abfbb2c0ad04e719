// Stand-in for an outside OpenID Connect identity provider, a sign-in service that isn't rebuilt: a small HTTP
// server on this machine with only the token endpoint that SSOAccountController.OpenIDLogin posts its
// authorization code to. The provider's own sign-in page is not rebuilt: the code a caller brings back is the
// e-mail address of the person who signed in, and the answer is an unsigned id_token for that address, issued
// by the stand-in's issuer to the client_id that asked. An OpenIDProviders row points its OpenIdTokenURL and
// OpenIDISS at it (see the README).
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace OpenIdProviderStandIn
{
    public static class OpenIdProvider
    {
        /// <summary>
        /// Starts the token endpoint on a port of this machine (a free one for 0); its URL.
        /// </summary>
        public static string Start(string issuer, int port = 0)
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
                    _ = Task.Run(() => Answer(context, issuer));
                }
            });
            return "http://127.0.0.1:" + port + "/token";
        }

        private static void Answer(HttpListenerContext context, string issuer)
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            Dictionary<string, string> form = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('=', 2))
                .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
            form.TryGetValue("code", out string email);
            JObject answer;
            if (context.Request.HttpMethod != "POST" || !form.TryGetValue("grant_type", out string grant) || grant != "authorization_code" || email == null || !email.Contains('@'))
            {
                context.Response.StatusCode = 400;
                answer = new JObject { ["error"] = "invalid_grant" };
            }
            else
            {
                string name = email.Split('@')[0];
                JObject claims = new JObject
                {
                    ["iss"] = issuer, ["aud"] = form.GetValueOrDefault("client_id"), ["email"] = email,
                    ["name"] = name, ["given_name"] = name, ["family_name"] = "", ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                };
                string idToken = Base64UrlEncoder.Encode("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64UrlEncoder.Encode(claims.ToString(Newtonsoft.Json.Formatting.None)) + ".";
                answer = new JObject { ["access_token"] = Guid.NewGuid().ToString("N"), ["token_type"] = "Bearer", ["expires_in"] = 3600, ["id_token"] = idToken };
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
