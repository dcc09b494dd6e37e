/*
 * Posts form data over HTTP or HTTPS and returns the response text. Any failure becomes a string
 * starting with '*', so callers branch on the first character instead of catching. Before logging,
 * sProcLogPost masks the password value in the post body.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text;

namespace Quarono.Lib
{
    public class WGet
    {
        const int TIMEOUT = 30000;
        /// <summary>
        /// The greedy first group runs to the end of the string, so everything after "password=" is
        /// masked, later fields included: "user_id=a&amp;password=x&amp;y=1" becomes
        /// "user_id=a&amp;password=***". A body without the key is returned unchanged.
        /// </summary>
        public static string sProcLogPost(string szPostData)
        {
            string szPasswdKey = M2KV7.PASSWD;
            return System.Text.RegularExpressions.Regex.Replace(szPostData, szPasswdKey + "=(.*)([&]?.*)$", szPasswdKey + "=***$2");
        }
        public static string sUrlPost(string vUrl, string vPost)
        {
            byte[] postd = null;
            HttpWebRequest requestReport = null;
            HttpWebResponse response = null;
            // These ServicePointManager settings are process-wide, so each call also sets them for
            // every other request made in the add-in.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                //開啟請求
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                requestReport =
                    (HttpWebRequest)HttpWebRequest.Create(vUrl);

                // The per-request callback applies the same certificate check to this request
                // alone.
                requestReport.ServerCertificateValidationCallback = ValidateServerCertificate;
                requestReport.Timeout = TIMEOUT;
                requestReport.Method = "POST";   //@'GET'/'POST'

                //設定送出資料的緩衝
                requestReport.AllowWriteStreamBuffering = true;

                //設定POST的編碼(UTF-8)與參數
                postd = Encoding.UTF8.GetBytes(vPost);
                // ContentLength counts the UTF-8 bytes written below, not the string's characters;
                // e.g. one CJK character adds 3.
                requestReport.ContentLength = postd.Length;
                //送出POST的封包訊息
                Stream sendPostdata = requestReport.GetRequestStream();
                sendPostdata.Write(postd, 0, postd.Length);
                sendPostdata.Close();

                //取得回傳值
                response = (HttpWebResponse)requestReport.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                string rlt = streamReader.ReadToEnd();
                // Successful exchanges are logged only in debug mode; failures are logged in the
                // catch below in any mode.
                if (ThisAddIn.g_bDebugMode)
                {
                    string strPostProc = sProcLogPost(vPost);
                    string s = string.Format("UrlPost: Url='{0}*{1}', Resp=\n{2}\n", vUrl, strPostProc, rlt);
                    ThisAddIn.g_log.Printf(true, s);

                }
                stream.Close();
                streamReader.Close();
                response.Close();
                return rlt;
            }
            catch (Exception xpt)
            {
                string strPostProc = sProcLogPost(vPost);
                string s = string.Format("UrlPost: Url='{0}*{1}', ERRMSG='{2}'", vUrl, strPostProc, xpt.Message);
                ThisAddIn.g_log.Printf(true, s);
                // What a failed write or read left open is let go of.
                response?.Close();
                requestReport?.Abort();
                // The "*1001" marker is followed by the logged line, so the caller gets the cause
                // along with the marker.
                return "*1001\n" + s;
            }
        }
        /// <summary>
        /// Accepts a certificate only when the platform reported no chain, name-mismatch or
        /// missing-certificate error.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
