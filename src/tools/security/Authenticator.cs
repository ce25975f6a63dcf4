/*
 * Builds the request object for sign-in or refresh and hands it to post. Post serialises the
 * request to JSON, sends it to the named endpoint and deserialises the reply into an AuthResponse,
 * whether the reply is a normal answer or a 403 body.
 */
using Newtonsoft.Json;
using RenroLor.minecraft;
using System.IO;
using System.Net;

namespace RenroLor.tools.security
{
    /// <summary>
    /// Posts requests to the account server at MojangConstants.authServer. A refused request
    /// (HTTP 403) answers with error and errorMessage set.
    /// </summary>
    class Authenticator
    {
        public static AuthResponse authenticate(string username, string password, string clientToken)
        {
            return post("authenticate", new AuthRequest(new Agent("Minecraft", "1"), username, password, clientToken));
        }

        public static AuthResponse refresh(string accessToken, string clientToken)
        {
            return post("refresh", new RefreshRequest(accessToken, clientToken));
        }

        private static AuthResponse post(string endpoint, object request)
        {
            string answer;
            using (WebClient client = new WebClient())
            {
                client.Proxy = null;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    answer = client.UploadString(MojangConstants.authServer + endpoint, JsonConvert.SerializeObject(request));
                }
                catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
                {
                    // Only a 403 is read as an answer. Any other status, or a connection failure,
                    // reaches the caller as a WebException.
                    using (StreamReader sr = new StreamReader(e.Response.GetResponseStream()))
                    {
                        answer = sr.ReadToEnd();
                    }
                }
            }
            return JsonConvert.DeserializeObject<AuthResponse>(answer);
        }
    }
}
