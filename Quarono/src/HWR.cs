/*
 * Performs the add-in's HTTP exchanges with a web service: posting form data to collect session
 * cookies (following a page whose body-onload form names another action), extracting a crumb token
 * and a charset, uploading contacts as a multipart CSV, and downloading data with a session
 * cookie. Every request first installs ValidateServerCertificate as the process-wide certificate
 * callback. The downloads grow a shared static buffer through s_ContentBufCheck, and
 * GetContentType classifies downloaded bytes by how they start and by known error strings.
 * GetCookiesCrumb stores the user charset that ContactsImport later uses to decode its reply, so
 * it has to run first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

#pragma warning disable IDE1006    // THIS: disable rule of naming style

namespace Quarono
{
    public class HWR
	{
        /// <summary>
        /// Milliseconds, applied by GetCookies (through SetWebRequest), GetCookiesCrumb,
        /// GetResponse and GetResponseString; ContactsImport and ContactsExport keep the request's
        /// default timeout.
        /// </summary>
        const int   TIMEOUT = 30000;    // 30sec = 30 * 1000
        const string PASSWD = "PASSWD";

        /// <summary>
        /// The values are single bits (1, 2, 4, 8), but GetContentType assigns at most one of them,
        /// cast to int.
        /// </summary>
        public enum ContentType
        {
            NONE = 0,
            GETADBINFO_SUCCESS = (1 << 0),
            GETADBINFO_FAILED = (1 << 1),
            CONTACTS_SUCCESS = (1 << 2),
            CONTACTS_FAILED = (1 << 3),
        }
        /// <summary>
        /// Substrings GetContentType looks for in a contacts export reply; any hit means
        /// CONTACTS_FAILED, and they are tested only after every success and info-failure test.
        /// </summary>
        static readonly string[] g_szM2KContactExpFailMsg = { "adb2export: Type", "Missing System File.", "ADB2 initialization failed.", "Permission denied.", "Download function has been disabled.", "No address book id.", "Read mds tree failed."};
        /// <summary>
        /// A hit on this substring means GETADBINFO_FAILED; it is tested right after the JSON check
        /// and before any contacts test.
        /// </summary>
        static readonly string[] g_szM2KAdbInfoExpFailMsg = { "ADB2 get check sum failed.", };

        /// <summary>
        /// Scans cookies in order and returns the value of the first one whose text starts with
        /// szKey followed by '='; szHost only appears in the log. With no match it returns false
        /// and szCookie stays null.
        /// </summary>
        public static bool GetCookieByKey(CookieCollection cookies, string szHost, string szKey, out string szCookie)
        {
            bool bRet = false;
            string szCook = null;
            string szKeyEq;

            szCookie = null;

            foreach (var oneCookie in cookies)
            {
                // For an ordinary cookie this text is name=value, so the prefix test below
                // compares the whole name up to '=', case-sensitively because ignoreCase is false.
                szCook = oneCookie.ToString();
                // Only the part before the first '=' is logged, so cookie values stay out of the
                // log.
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("HWR-GetCookieByKey: cookie='{0}', host='{1}'", szCook.Split('=')[0], szHost));

                // For szKey "SID" the prefix is "SID=", so "SID=abc" yields "abc", while "SIDX=1"
                // is skipped.
                szKeyEq = string.Format("{0}=", szKey);

                if (string.Compare(szCook, 0, szKeyEq, 0, szKeyEq.Length, false) == 0)
                {
                    szCookie = szCook.Substring(szKeyEq.Length);
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("HWR-GetCookieByKey: get cookie='{0}'", szKey));
                    bRet = true;
                    break;
                }
            } // foreach (Cookie oneCookie ......

            return bRet;
        }

        /// <summary>
        /// Every request in this class installs this as the process-wide ServicePointManager
        /// callback; it accepts a certificate only when no SSL policy error is reported.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Posts szPostData to szUrl and returns the response's cookies and status text. If
        /// IsUDBService recognizes the first reply as an intermediate page, szUrl is replaced by
        /// the form action it names and the same data is posted again; callers see the new URL
        /// through the ref parameter. Any exception gives false, null cookies and the exception
        /// message as szStatus.
        /// </summary>
        public static bool GetCookies(ref string szUrl, string szPostData, out CookieCollection outCookies, out string szStatus)
        {
            bool bRet = false;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            string szLog = null;

            if (ThisAddIn.g_bDebugMode)
            {
                // The greedy (.*) takes everything after PASSWD=, leaving $2 empty, so
                // "USER=a&PASSWD=x&LANG=b" is logged as "USER=a&PASSWD=***".
                szLog = Regex.Replace(szPostData, "PASSWD=(.*)([&]?.*)$", "PASSWD=***$2");
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("HWR-GetCookies: Url='{0}', PostData='{1}'", szUrl, szLog));
            }

            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                SetWebRequest(out request, szUrl, szPostData);

                response = (HttpWebResponse)request.GetResponse();
                // IsUDBService has already read this first response's body, so the second request
                // is built from scratch with the rewritten URL.
                if (IsUDBService(response, ref szUrl))
                {
                    SetWebRequest(out request, szUrl, szPostData);
                    response = (HttpWebResponse)request.GetResponse();
                }

                szStatus = response.StatusCode.ToString();
                // The collection holds the server's cookies because SetWebRequest gives each
                // request its own CookieContainer.
                outCookies = response.Cookies;

                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("HWR-GetCookies: response status='{0}', #_cookies='{1}'", szStatus, outCookies.Count));

                response.Close();
                bRet = true;
            }
            catch (Exception ex)
            {
                szStatus = ex.Message;
                outCookies = null;
                // response is still null when the exception came from building the request or from
                // GetResponse itself, hence the null-conditional close.
                response?.Close();
                bRet = false;
                // The password is masked here whatever the debug mode, because this error line is
                // always logged.
                szLog = Regex.Replace(szPostData, "PASSWD=(.*)([&]?.*)$", "PASSWD=***$2");
                ThisAddIn.g_log.Printf(true, string.Format("HWR-GetCookies: Url='{0}', PostData='{1}', ERRMSG='{2}'", szUrl, szLog, ex.Message));
            }

            return bRet;
        }

        /// <summary>
        /// Builds a POST to szUrl with the TIMEOUT value and writes szPostData as its body. The
        /// body is ASCII-encoded, so characters outside ASCII become '?', and no other encoding is
        /// applied to the caller's string.
        /// </summary>
        public static void SetWebRequest(out HttpWebRequest request, string szUrl, string szPostData)
        {
            CookieCollection cookies = null;

            byte[] pbtPostData = null;

            request = (HttpWebRequest)WebRequest.Create(szUrl);
            request.Timeout = TIMEOUT;
            // An empty container is enough: its presence makes the response's Cookies collection
            // pick up what the server sets.
            request.CookieContainer = new CookieContainer();
            cookies = new CookieCollection();
            request.CookieContainer.Add(cookies);

            request.Method = "POST";
            request.AllowWriteStreamBuffering = true;
            pbtPostData = ASCIIEncoding.ASCII.GetBytes(szPostData);
            request.ContentLength = pbtPostData.Length;

            // ContentLength is set before the stream is opened because HttpWebRequest rejects
            // changes to it once the request has started.
            Stream writeStream = request.GetRequestStream();
            writeStream.Write(pbtPostData, 0, pbtPostData.Length);
            writeStream.Close();
        }

        /// <summary>
        /// Reads the whole response body and decides whether it is an intermediate page, which
        /// needs "&lt;body onload=" (case-insensitive) and then action=" before &lt;/body&gt;. On a
        /// hit, szUrl keeps everything before the first '/' after "//" and gets the action text
        /// appended, and true is returned. The response stream is consumed either way.
        /// </summary>
        public static bool IsUDBService(HttpWebResponse response, ref string szUrl)
        {
            var receivedStream = response.GetResponseStream();
            var readStream = new StreamReader(receivedStream);

            var receivedHtml = readStream.ReadToEnd();

            readStream.Close();
            receivedStream.Close();

            var info = CultureInfo.CurrentCulture.CompareInfo;
            var keyword = "<body onload=";
            var index = info.IndexOf(receivedHtml, keyword, CompareOptions.IgnoreCase);
            if (index < 0) return false;

            keyword = "</body>";
            var indexEndBody = info.IndexOf(receivedHtml, keyword, CompareOptions.IgnoreCase);

            keyword = "action=\"";
            // The search is limited to the text between the onload body tag and </body>; if
            // </body> is absent the negative count makes IndexOf throw, and GetCookies reports
            // that as a failure.
            var begin = info.IndexOf(receivedHtml, keyword, index, indexEndBody - index, CompareOptions.IgnoreCase);

            if (begin >= 0)
            {
                begin += keyword.Length;
                var end = receivedHtml.IndexOf("\">", begin);
                szUrl = szUrl.Substring(0, szUrl.IndexOf("/", szUrl.IndexOf("//") + 2)) + receivedHtml.Substring(begin, end - begin);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Works like GetCookies but without the second post: it also reads the UTF-8 body, takes
        /// the crumb from group 1 of ThisAddIn.g_szRegexGetCrumb, and sets the shared
        /// ThisAddIn.g_szUserCharset from g_szRegexGetCharset. A pattern that does not match yields
        /// an empty string, not null. szCrumb starts as null, and any exception returns false.
        /// </summary>
        public static bool GetCookiesCrumb(string szUrl, string szPostData, out CookieCollection outCookies, out string szStatus, out string szCrumb)
        {
            bool bRet = false;
            CookieCollection cookies = null;
            byte[] pbtPostData = null;
            HttpWebResponse response = null;
            string szLog = null;

            if (ThisAddIn.g_bDebugMode)
            {
                szLog = Regex.Replace(szPostData, "PASSWD=(.*)([&]?.*)$", "PASSWD=***$2");
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("HWR-GetCookiesCrumb: Url='{0}', PostData='{1}'", szUrl, szLog));
            }

            szCrumb = null;

            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(szUrl);
                request.Timeout = TIMEOUT;
                request.CookieContainer = new CookieContainer();
                cookies = new CookieCollection();
                request.CookieContainer.Add(cookies);

                request.Method = "POST";
                request.AllowWriteStreamBuffering = true;
                pbtPostData = ASCIIEncoding.ASCII.GetBytes(szPostData);
                request.ContentLength = pbtPostData.Length;

                Stream writeStream = request.GetRequestStream();
                writeStream.Write(pbtPostData, 0, pbtPostData.Length);
                writeStream.Close();

                response = (HttpWebResponse)request.GetResponse();
                Stream receivedStream = response.GetResponseStream();
                Encoding encoding = Encoding.GetEncoding("utf-8");
                StreamReader readStream = new StreamReader(receivedStream, encoding);
                string receivedHtml = readStream.ReadToEnd();
                // In debug mode the whole page, crumb included, goes to the log.
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("HWR-GetCookiesCrumb: response='{0}'", receivedHtml));

                szCrumb = Regex.Match(receivedHtml, ThisAddIn.g_szRegexGetCrumb).Groups[1].Value;
                // ContactsImport decodes its reply with this charset, so this call has to come
                // before it.
                ThisAddIn.g_szUserCharset = Regex.Match(receivedHtml, ThisAddIn.g_szRegexGetCharset).Groups[1].Value;

                szStatus = response.StatusCode.ToString();
                outCookies = response.Cookies;

                receivedStream.Close();
                readStream.Close();
                response.Close();
                bRet = true;
            }
            catch (Exception ex)
            {
                szStatus = ex.Message;
                outCookies = null;
                response?.Close();
                bRet = false;
                szLog = Regex.Replace(szPostData, "PASSWD=(.*)([&]?.*)$", "PASSWD=***$2");
                ThisAddIn.g_log.Printf(true, string.Format("HWR-GetCookiesCrumb: Url='{0}', PostData='{1}', ERRMSG='{2}'", szUrl, szLog, ex.Message));
            }

            return bRet;
        }

        /// <summary>
        /// Uploads szCSVContacts as a multipart/form-data POST made of the form fields below plus a
        /// file part, sending the single cookie szKey=szCookie. The reply text comes back in
        /// szResult. A cancellation seen after the upload aborts the request and returns true with
        /// szResult null; any exception returns false.
        /// </summary>
        public static bool ContactsImport(BackgroundWorker stBW, int[] nProgress, string szUrl, string szKey, string szCookie, string szCrumb,
            string szCSVContacts, string szWorkingdirid, int nTruncate, string szM2kDirID, out string szResult)
        {
            bool bRet = false;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            string szPostData = null;

            szResult = null;

            try
            {
                // The boundary ends in the current tick count, so each upload gets a different
                // one; multipart parsing needs it to be absent from the CSV text.
                string szBoundaryTimeStamp = "------------------------" + DateTime.Now.Ticks.ToString();
                // Multipart lines end in CRLF on every system.
                string szEndLine = "\r\n";
                // Each field part is --boundary, a Content-Disposition header naming field {0}, a
                // blank line, then value {1}. The file format also closes the body with
                // --boundary--, so it has to be appended last.
                string szStringFormat = "--" + szBoundaryTimeStamp + szEndLine +
                    "Content-Disposition: form-data; name=\"{0}\"" + szEndLine + szEndLine + "{1}" + szEndLine;
                string szFileFormat = "--" + szBoundaryTimeStamp + szEndLine +
                    "Content-Disposition: form-data; name=\"adbookfile\"; filename=\"Quarono.csv\"" + szEndLine +
                    "Content-Type: text/plain" + szEndLine + szEndLine +
                    "{0}" + szEndLine + "--" + szBoundaryTimeStamp + "--" + szEndLine;

                szPostData = "";
                // Fields with an empty value are still sent, each as a part with nothing between
                // the blank line and the next boundary.
                szPostData += String.Format(szStringFormat, "delentry", szM2kDirID);
                szPostData += String.Format(szStringFormat, "mode", "ajax");
                szPostData += String.Format(szStringFormat, "workingabid", String.Empty);
                szPostData += String.Format(szStringFormat, "workingdirid", szWorkingdirid);
                szPostData += String.Format(szStringFormat, "tofield", String.Empty);
                szPostData += String.Format(szStringFormat, "ssnid", String.Empty);
                szPostData += String.Format(szStringFormat, "crumb", szCrumb);
                szPostData += String.Format(szStringFormat, "m", String.Empty);
                szPostData += String.Format(szStringFormat, "type", "M2KV40");
                szPostData += String.Format(szStringFormat, "truncate", nTruncate);
                szPostData += String.Format(szFileFormat, szCSVContacts);

                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                request = (HttpWebRequest)WebRequest.Create(szUrl);
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + szBoundaryTimeStamp;
                request.CookieContainer = new CookieContainer();
                // The cookie is bound to szUrl's host and path through the Uri, which is what lets
                // the container attach it to this request.
                request.CookieContainer.Add(new Uri(szUrl), new Cookie(szKey, szCookie));
                request.AllowWriteStreamBuffering = true;
                request.KeepAlive = true;
                request.Credentials = CredentialCache.DefaultCredentials;

                // The body is UTF-8, unlike SetWebRequest's ASCII, so non-ASCII contact text
                // survives; ContentLength counts bytes, not characters.
                byte[] bytes = Encoding.UTF8.GetBytes(szPostData);
                request.ContentLength = bytes.Length;
                var stream = request.GetRequestStream();
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();

                // Cancellation is checked only here, after the whole body has been written, so the
                // upload itself is not interrupted.
                if (null != stBW && stBW.CancellationPending)
                {
                    request.Abort();
                    return true;
                }

                response = (HttpWebResponse)request.GetResponse();

                Stream receivedStream = response.GetResponseStream();
                // Uses the charset name GetCookiesCrumb stored; a name GetEncoding does not know
                // throws, and the catch turns that into false.
                Encoding encoding = Encoding.GetEncoding(ThisAddIn.g_szUserCharset);
                var reader = new StreamReader(receivedStream, encoding);

                szResult = reader.ReadToEnd();
                reader.Close();
                receivedStream.Close();
                response.Close();

                bRet = true;
            }

            catch (Exception ex)
            {
                ThisAddIn.g_log.Printf(true, string.Format("ContactsImport: ERRMSG='{0}'", ex.Message));
                response?.Close();
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// 1 MiB read chunk (1,048,576 bytes). The initial capacity is 3 MiB, and s_ContentBufCheck
        /// may raise g_nContentBufSize for all later calls.
        /// </summary>
        static int BUF_SIZE = (1 << 20);

        static int g_nContentBufSize = (BUF_SIZE * 3);

        /// <summary>
        /// Decodes the first nDataSize bytes as UTF-8 and classifies them with tests in a fixed
        /// order: a leading '{' is address-book info, then the known info failure text, then an
        /// empty reply or a leading '"' is contacts data, then the known contacts failure text.
        /// Anything else, and a null buffer, leaves NONE.
        /// </summary>
        public static void GetContentType(byte[] pbtContent, int nDataSize, out int nContentType)
        {
            nContentType = (int)ContentType.NONE;
            if (null == pbtContent)
            {
                ThisAddIn.g_log.Printf(true, "GetContentType: err. params.");
                return;
            }

            string szContent = System.Text.Encoding.UTF8.GetString(pbtContent, 0, nDataSize);

            // Tested first, so a JSON reply counts as success even if it happens to contain one of
            // the failure strings.
            if (szContent.StartsWith("{"))  // json format string
            {
                nContentType = (int)ContentType.GETADBINFO_SUCCESS;
                return;
            }

            foreach(var szFailMsg in g_szM2KAdbInfoExpFailMsg)
            {
                if (szContent.Contains(szFailMsg))
                {
                    nContentType = (int)ContentType.GETADBINFO_FAILED;
                    return;
                }
            }

            // A CSV export that starts with a quoted header such as "Name","Email" counts as
            // CONTACTS_SUCCESS, and so does a reply of zero bytes.
            if (szContent.Equals(string.Empty) || szContent.StartsWith("\"")) // "None Record" or [CSVHeader]
            {
                nContentType = (int)ContentType.CONTACTS_SUCCESS;
                return;
            }

            foreach(var szFailMsg in g_szM2KContactExpFailMsg)
            {
                if (szContent.Contains(szFailMsg))
                {
                    nContentType = (int)ContentType.CONTACTS_FAILED;
                    return;
                }
            }

            return;
        }   // public static void GetContentType(byte[] pbtContent, int nDataSize, out int nContentType)

        /// <summary>
        /// Downloads szUrl with a GET that carries the cookie szKey=szCookie, reading 1 MiB chunks
        /// into pbtContent, which is usually longer than the data, so callers must use nDataSize.
        /// Cancellation is checked before the request and after each chunk and returns true either
        /// way: with pbtContent null in the first case, and with the bytes read so far in the
        /// second. Any exception returns false with pbtContent null.
        /// </summary>
        public static bool ContactsExport(BackgroundWorker stBW, string szUrl, string szKey, string szCookie, out byte[] pbtContent, out int nDataSize)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream receivedStream = null;
            byte[] pbtDataBuffer = new byte[BUF_SIZE];
            pbtContent = null;
            nDataSize = 0;

            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                request = (HttpWebRequest)WebRequest.Create(szUrl);
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(new Uri(szUrl), new Cookie(szKey, szCookie));
                request.Method = "GET";
                request.AllowWriteStreamBuffering = true;

                if (null != stBW && stBW.CancellationPending)
                {
                    request.Abort();
                    return true;
                }

                response = (HttpWebResponse)request.GetResponse();
                receivedStream = response.GetResponseStream();
                int rlen = 0;
                int idx = 0;
                // The buffer starts at the shared capacity, which earlier large downloads may
                // already have raised.
                pbtContent = new byte[g_nContentBufSize];

                // Read may return fewer than BUF_SIZE bytes; only rlen bytes are copied, at offset
                // idx, which runs alongside nDataSize.
                while ((rlen = receivedStream.Read(pbtDataBuffer, 0, BUF_SIZE)) > 0)
                {
                    nDataSize += rlen;

                    // The running total is checked before the copy, so the buffer has already been
                    // grown to hold this chunk.
                    if (0 == s_ContentBufCheck(ref pbtContent, nDataSize))
                    {
                        Array.Copy(pbtDataBuffer, 0, pbtContent, idx, rlen);
                        idx = idx + rlen;
                    }

                    Array.Clear(pbtDataBuffer, 0, BUF_SIZE);
                    if (null != stBW && stBW.CancellationPending)
                    {
                        receivedStream.Close();
                        response.Close();
                        request.Abort();
                        return true;
                    }
                }

                receivedStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                ThisAddIn.g_log.Printf(true, string.Format("ComtactsExport: ERRMSG='{0}'", ex.Message));
                response?.Close();
                pbtContent = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The same chunked download as ContactsExport, but with the TIMEOUT value, the cookie name
        /// fixed to Constants.KEY and no cancellation. szStatus stays empty on success and holds
        /// the exception message on failure.
        /// </summary>
        public static bool GetResponse(string szUrl, string szCookie, out string szStatus, out byte[] pbtContent, out int nDataSize)
        {
            bool bRet = false;
            HttpWebResponse response = null;
            byte[] pbtDataBuffer = new byte[BUF_SIZE];
            pbtContent = null;
            nDataSize = 0;
            szStatus = string.Empty;

            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(szUrl);
                request.Timeout = TIMEOUT;
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(new Uri(szUrl), new Cookie(Constants.KEY, szCookie));
                request.Method = "GET";

                response = (HttpWebResponse)request.GetResponse();
                Stream receivedStream = response.GetResponseStream();
                int rlen = 0;
                int idx = 0;
                pbtContent = new byte[g_nContentBufSize];

                while ((rlen = receivedStream.Read(pbtDataBuffer, 0, BUF_SIZE)) > 0)
                {
                    nDataSize += rlen;

                    if (0 == s_ContentBufCheck(ref pbtContent, nDataSize))
                    {
                        Array.Copy(pbtDataBuffer, 0, pbtContent, idx, rlen);
                        idx = idx + rlen;
                    }

                    Array.Clear(pbtDataBuffer, 0, BUF_SIZE);
                }

                receivedStream.Close();
                response.Close();

                bRet = true;
            }
            catch (Exception ex)
            {
                szStatus = ex.Message;
                ThisAddIn.g_log.Printf(true, string.Format("GetResponse: ERRMSG='{0}'", ex.Message));
                response?.Close();
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// GETs szUrl with the cookie szKey=szCookie and returns the whole body decoded as UTF-8;
        /// on an exception it logs, leaves szResponse empty and returns false.
        /// </summary>
        public static bool GetResponseString(string szUrl, string szKey, string szCookie, out string szResponse)
        {
            bool bRet = false;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            szResponse = string.Empty;

            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                request = (HttpWebRequest)WebRequest.Create(szUrl);
                request.Timeout = TIMEOUT;
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(new Uri(szUrl), new Cookie(szKey, szCookie));
                request.Method = "GET";
                request.AllowWriteStreamBuffering = true;

                response = (HttpWebResponse)request.GetResponse();
                Stream receivedStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(receivedStream, Encoding.UTF8);

                szResponse = reader.ReadToEnd();
                receivedStream.Close();
                response.Close();
                bRet = true;
            }
            catch (Exception ex)
            {
                ThisAddIn.g_log.Printf(true, string.Format("GetResponseString: ERRMSG='{0}'", ex.Message));
                response?.Close();
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Fetches a status page and turns it into an error code. The returned bool only reports
        /// whether the fetch worked; nErrorMsg stays 0 when the fetch fails or the pattern is
        /// absent.
        /// </summary>
        public static bool MDS_ADB_Status(string szUrl, string szCookie, out int nErrorMsg)
        {
            // Either alternative can match: a line nAppErr: '12', gives group 1 "12", while the
            // "dir get failed." branch has no group, so group 1 is empty.
            const string szRegexStatus = @"nAppErr:\s*'(.*)'\s*,|dir get failed.";

            nErrorMsg = 0;
            string szResponse;

            bool bRet = GetResponseString(szUrl, Constants.KEY, szCookie, out szResponse);

            if (bRet)
            {
                Match match = Regex.Match(szResponse, szRegexStatus);
                if (match.Success)
                {
                    string errmsg = match.Groups[1].Value;
                    // An empty capture, from that branch or from nAppErr: '', becomes -5;
                    // otherwise the captured text is parsed as an integer.
                    nErrorMsg = errmsg.Equals(string.Empty) ? -5 : Convert.ToInt32(errmsg);
                }

            }

            return bRet;
        }

        /// <summary>
        /// Returns -51 for a size of zero or less, and 0 when the size fits in g_nContentBufSize.
        /// Otherwise capacity grows by 1.5x until it covers the need: for 5,000,000 it goes
        /// 3,145,728 → 4,718,592 → 7,077,888. Array.Resize keeps the bytes already copied.
        /// </summary>
        private static int s_ContentBufCheck(ref byte[] pbtContent, int nNeedBytes)
        {
            int i;

            if (0 >= nNeedBytes)
            {
                // Callers copy a chunk only when this returns 0, so a non-positive need never
                // reaches the copy.
                return (-51);   // internal error
            }
            else if (nNeedBytes <= g_nContentBufSize)
            {
                return 0;
            }

            // The loop has no body; it only multiplies i by 1.5 from the current capacity until i
            // reaches nNeedBytes.
            for (i = g_nContentBufSize; i < nNeedBytes; i = (int)(i * 1.5))
            {
            }
            Array.Resize(ref pbtContent, i);

            if (null == pbtContent)
            {
                return (-52);
            }
            else
            {
                g_nContentBufSize = i;
            }

            return 0;
        }
    }
}
