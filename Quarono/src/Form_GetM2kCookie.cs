/*
 * Gets a login cookie and crumb by letting the user sign in through an embedded WebBrowser2. Load
 * makes sure a host is set and ends the WinInet browser session, and Shown opens the host's root
 * page. Each DocumentCompleted checks the URL: a "start" page leads to the matching "option" page,
 * from which the charset, the crumb and the "key" cookie are read. The crumb and cookie go,
 * through the named setter methods, to an object created by reflection from the type name given to
 * the constructor. bGetCookie ends this handling once the cookie is found, and navigation errors
 * replace the page with a local message.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Quarono
{
    public partial class Form_GetM2kCookie : Form
    {
        const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        private const string HTTP = "http://";
        private const string HTTPS = "https://";
        private const string CGI = "/cgi-bin/";
        private const string CGI_LOGIN = "login";
        private const string CGI_LOGIN_PATH = "/cgi-bin/login";
        private const string CGI_START = "start";
        private const string CGI_SUBMENU = "submenu";
        private const string CGI_OPTION = "option";
        private const string KEY = "key";


        private Account g_Account;

        /// <summary>
        /// Set only when the "key" cookie is found; later page loads are then ignored.
        /// </summary>
        private bool bGetCookie;
        private MethodInfo setCookieInfo;
        private MethodInfo setCrumbInfo;
        /// <summary>
        /// Instance created from szTypeName; setCookieInfo and setCrumbInfo are invoked on it.
        /// </summary>
        private object objClass;
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "InternetSetOption", CallingConvention = CallingConvention.StdCall)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
        
        /// <summary>
        /// Without an account and target there is nothing to fill, so this overload logs and calls
        /// Close.
        /// </summary>
        public Form_GetM2kCookie()
        {
            ThisAddIn.g_log.Printf(true, string.Format("Form_GetM2kCookie: no parent form.")); Close();
        }

        // Receives the account, and the type and the names of its methods that take the cookie
        // and the crumb.
        public Form_GetM2kCookie(Account stAccount, string szTypeName, string szSetCookieMethod, string szSetCrumbMethod)
        {
            if (stAccount == null || string.IsNullOrEmpty(szTypeName) || string.IsNullOrEmpty(szSetCookieMethod) || string.IsNullOrEmpty(szSetCrumbMethod))
            {
                ThisAddIn.g_log.Printf(true, "Form_GetM2kCookie: error params.");
                Close();
            }

            InitializeComponent();

            g_Account = stAccount;

            // Type.GetType must resolve szTypeName, and the type needs a public parameterless
            // constructor. Both methods must be public and take one string argument. GetMethod
            // returns null for a missing name, and the failure then surfaces at Invoke.
            Type t = Type.GetType(szTypeName);
            objClass = Activator.CreateInstance(t);
            setCookieInfo = t.GetMethod(szSetCookieMethod);
            setCrumbInfo = t.GetMethod(szSetCrumbMethod);
        }

        /// <summary>
        /// An empty host opens the settings dialog modally, and the account is then read again from
        /// storage, so only what that dialog stored counts. A host that is still empty closes the
        /// form.
        /// </summary>
        private void Form_GetM2kCookie_Load(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(g_Account.GetHost()))
            {
                ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), "Form_GetM2kCookie_Load: empty hostname, pop up setting.");
                UI.USetting f = new UI.USetting();
                f.ShowDialog();
                g_Account = Storage.GetAccountInfo();
            }
            if (string.IsNullOrEmpty(g_Account.GetHost()))
            {
                ThisAddIn.g_log.Printf(true, "Form_GetM2kCookie_Load: hostname still empty.");
                Close();
            }

            // Ends the WinInet browser session, with a null handle and buffer, so the embedded
            // browser starts a new session.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }
        private void Form_GetM2kCookie_Shown(object sender, EventArgs e)
        {
            string szUrl = null;
            string host = null;
            bool ssl = false;

            //parse account info.
            host = g_Account.GetHost();
            ssl = g_Account.GetSSL();

            if (string.IsNullOrEmpty(host))
            {
                Close();
                return;
            }

            // Only the scheme and host are used, with no path.
            szUrl = ssl ? HTTPS : HTTP;
            szUrl += host;

            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), string.Format("Form_GetM2kCookie_Shown: Url = '{0}'", szUrl));

            webBrowser.Navigate(szUrl);
            Refresh();
        }

        // Cookie could be got from webBrowser.Document.Cookie on the option page.
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            WebBrowser2 w;
            Match cookieMatch, crumbMatch, charsetMatch;
            string szPageText;

            if (bGetCookie)
            {
                // Cookie already obtained, skip it.
                return;
            }

            w = sender as WebBrowser2;

            // Example: ".../cgi-bin/start?s=1" becomes ".../cgi-bin/option?s=1". The regex
            // replaces "start" and the rest of the path with "option", and scheme, host, port and
            // query are kept. The new load raises this handler again with the option URL.
            if (w != null && w.Url.AbsolutePath.Contains(CGI_START))
            {
                // parse "option?<param>" from "start?<param>"
                string szOption = w.Url.GetLeftPart(UriPartial.Authority) + Regex.Replace(w.Url.AbsolutePath, "start.*", CGI_OPTION) + w.Url.Query;
                webBrowser.Navigate(szOption);
            }

            if (w != null && w.Url.AbsolutePath.Contains(CGI_OPTION))
            {
                szPageText = w.DocumentText;

                // Get user's charset

                charsetMatch = Regex.Match(szPageText, ThisAddIn.g_szRegexGetCharset);
                if (charsetMatch.Success)
                {
                    // Stored on ThisAddIn, outside this form.
                    ThisAddIn.g_szUserCharset = charsetMatch.Groups[1].Value;
                    ThisAddIn.g_log.Printf(true, string.Format("webBrowser_DocumentCompleted: get charset='{0}'", ThisAddIn.g_szUserCharset));
                }
                else
                {
                    ThisAddIn.g_log.Printf(true, "webBrowser_DocumentCompleted: get charset failed.");
                }

                // Get crumb

                crumbMatch = Regex.Match(szPageText, ThisAddIn.g_szRegexGetCrumb);
                if (crumbMatch.Success)
                {
                    // The crumb is set whenever the option page matches, apart from the cookie. A
                    // page without the cookie leaves bGetCookie false, so a later option page is
                    // read again.
                    object[] parametersArray2 = new object[] { crumbMatch.Groups[1].Value };
                    setCrumbInfo.Invoke(objClass, parametersArray2);
                    ThisAddIn.g_log.Printf(true, "webBrowser_DocumentCompleted: get crumb succeeded.");
                }
                else
                {
                    ThisAddIn.g_log.Printf(true, "webBrowser_DocumentCompleted: get crumb failed.");
                }

                // "key=xxxxxx;" --> key="xxxxxxxx"
                cookieMatch = Regex.Match(w.Document.Cookie, @"key=([^;\s]*)");
                // The value ends at a ';' or at the end, so "a=1; key=ab12; b=2" and "a=1; key=ab12"
                // both give "ab12".
                if (cookieMatch.Success)
                {
                    // The flag is set before Invoke, so a setter that throws still stops later
                    // pages from being read.
                    bGetCookie = true;
                    object[] parametersArray = new object[] { cookieMatch.Groups[1].Value };
                    setCookieInfo.Invoke(objClass, parametersArray);

                    ThisAddIn.g_log.Printf(true, "webBrowser_DocumentCompleted: get cookie succeeded.");
                }
                else
                {
                    ThisAddIn.g_log.Printf(true, "webBrowser_DocumentCompleted: get cookie failed.");
                }
            }
        }

        private void webBrowser_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            // e.StatusCode becomes the status shown on the error page.
            ShowErrorPage(e.StatusCode);
        }

        private void ShowErrorPage(int nStatus)
        {
            WebBrowser2 w = null;
            string szError = null;
            string szHost = null;
            string szBody = null;


            w = webBrowser;

            // Negative codes are shown in hex: -1 gives "0xffffffff", while 404 stays "404".
            szError = nStatus < 0 ? "0x" + Convert.ToString(nStatus, 16) : nStatus.ToString();

            szHost = g_Account.GetHost();


            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), string.Format("WB_ErrorPage: ERROR={0}, host='{1}', ssl={2}, lang='{3}'", szError, szHost, g_Account.GetSSL(), g_Account.GetLangIndex()));

            szBody = string.Format("<html><body><table width='100%' height='100%' align='center'><tr><td><div style='text-align:center'>{0}<br />{1}<br />", ThisAddIn.g_rm.GetString("MSG_ERR_WB_CONNECT"), ThisAddIn.g_rm.GetString("MSG_WEB_ADVICE"));

            // A status of zero leaves out the error code and host line.
            if (nStatus != 0)
                szBody += string.Format("(ERROR-{0}: {1})", szError, szHost);

            szBody += "</div></td></tr></table></body></html>";

            // Stop cancels the failing navigation before the page is replaced. The new document's
            // URL contains neither "start" nor "option", so DocumentCompleted ignores it.
            w.Stop();

            w.DocumentText = szBody;
            w.Visible = true;
        }
    }

}
