/*
 * Logs in to a server's CGI API by posting a user id and password, and returns the data field of a
 * successful JSON reply or null. The request goes through WGet.sUrlPost, whose leading '*' marks a
 * failed exchange.
 */
using System;

using Newtonsoft.Json;

namespace Quarono.Lib
{
    public class M2KV7
    {
        private const int TIMEOUT = 30000;
        internal static class Constants
        {
            public const string HTTP = "http://";
            public const string HTTPS = "https://";
            public const string CGIAPI_PATH = "/cgi-bin/cgi_api";
            public const string CGICMD_LOGIN = "API_NAME=Core.Login&user_id={0}&password={1}";
        }
        public static string PASSWD = "password";
        public static string sLogin(string vHost, bool vSSL, string vA, string vP)
        {
            string url = vSSL ? Constants.HTTPS : Constants.HTTP;
            url += vHost + Constants.CGIAPI_PATH;
            string postd = string.Format(Constants.CGICMD_LOGIN, Uri.EscapeDataString(vA), Uri.EscapeDataString(vP));
            string rlt = WGet.sUrlPost(url, postd);
            if (!rlt.StartsWith("*"))
            {
                JM2kRet_Login jret1 = null;
                // A reply that is no JSON, or has no status, fails like a refused login.
                try { jret1 = JsonConvert.DeserializeObject<JM2kRet_Login>(rlt); } catch (JsonException) { }
                // Only status code 0 counts as success; a reply with no status gives null here and
                // falls through to the failure path.
                if (jret1?.status?.code == 0)
                {
                    return jret1.data;
                }
            }
            // In debug mode sUrlPost has already logged the response, so the failed exchange is
            // logged here only outside it, with the password masked.
            if (!ThisAddIn.g_bDebugMode)
            {
                string strPostProc = WGet.sProcLogPost(postd);
                string s = string.Format("UrlPost: Url='{0}*{1}', Resp=\n{2}\n", url, strPostProc, rlt);
                ThisAddIn.g_log.Printf(true, s);
            }
            return null;
        }
    }
}
