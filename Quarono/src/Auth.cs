/*
 * Obtains a login cookie and crumb for an account, either by posting the stored name and data to a
 * login page or by letting the user supply them through a dialog. GetM2KCookie is the entry point:
 * it stores the account in static state and runs the automatic path. If that fails and the mode
 * allows, it runs the manual one, then copies the results to its out parameters. All state lives
 * in static fields shared by every call, so the helpers depend on GetM2KCookie having set
 * g_stAccount first. Results reach the fields through SetCookie and SetCrumb.
 */
using System;
using System.Net;

namespace Quarono
{
    public class Auth
    {
        private static string g_szCookie;
        private static string g_szCrumb;
        private static bool g_bSuccess;
        private static Form_GetM2kCookie g_form_getm2kcookie;
        private static Account g_stAccount;
        /// <summary>
        /// Mode values are bits: AUTO is 1 and MANUAL is 2, so a mode of 3 asks for both.
        /// </summary>
        public enum g_nMode { AUTO = 1, MANUAL };
        public static bool GetM2KCookie(Account stAccount, int nMode, out string szCookie, out string szCrumb)
        {
            szCookie = string.Empty;
            szCrumb = string.Empty;
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2KCookie: start get cookie, mode='{0}'", nMode));
            if (stAccount == null) { ThisAddIn.g_log.Printf(true, "GetM2KCookie: null account."); return false; }
            g_stAccount = stAccount;
            // Each mode is tested as a bit in nMode. With 3 the automatic path runs first, and the
            // manual path runs only if g_bSuccess is still false afterwards; with 1 only the
            // automatic path is tried.
            if ((int)g_nMode.AUTO == ((int)g_nMode.AUTO & nMode)) { GetM2KCookieAuto(); }
            if (!g_bSuccess && ((int)g_nMode.MANUAL == ((int)g_nMode.MANUAL & nMode)))
            {
                Form_Question fq = new Form_Question(ThisAddIn.g_rm.GetString("FORM_Q_TITLE"), ThisAddIn.g_rm.GetString("MSG_WARN_SETTING"));
                fq.ShowDialog();
                szCookie = string.Empty;
                szCrumb = string.Empty;
                GetM2KCookieManually();
            }
            // Out values are filled only on success; on failure both stay empty, even if a crumb
            // was already stored in g_szCrumb.
            if (g_bSuccess)
            {
                szCookie = g_szCookie;
                szCrumb = g_szCrumb;
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookie: set cookie and crumb.");
            }
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookie: end get cookie.");
            return g_bSuccess;
        }

        private static void GetM2KCookieAuto()
        {
            string szStatus = null;
            string szLoginUrl = null;
            string szLoginHost = null;
            string szName = null;
            string szData = null;
            bool bSuccess = false;
            CookieCollection ccCC = null;
            string szPostData = null;
            string szCookieValue = null;
            string szCrumb = null;

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieAuto: start get cookie auto.");

            if (g_stAccount == null) { ThisAddIn.g_log.Printf(true, "GetM2KCookieAuto: null account."); g_bSuccess = false; return; }

            szLoginHost = g_stAccount.GetLoginHost();
            szName = Crypt.Decrypt(g_stAccount.GetName());
            szData = Crypt.Decrypt(g_stAccount.GetData());
            // Both values are decrypted first; if either comes back null or empty, no request is
            // sent and the attempt fails.
            if (!string.IsNullOrEmpty(szName) && !string.IsNullOrEmpty(szData))
            {
                szLoginUrl = g_stAccount.GetSSL() ? Constants.HTTPS : Constants.HTTP;
                szLoginUrl += szLoginHost;
                szLoginUrl += Constants.CGI_OPTION_PATH;
                // Name and data are percent-encoded with Uri.EscapeDataString so characters such
                // as & or = cannot split the form body; the lang field is fixed.
                szPostData = string.Format("{0}={1}&{2}={3}&lang=tw",
                        Constants.USERID, Uri.EscapeDataString(szName), Constants.PASSWD, Uri.EscapeDataString(szData));
                if (HWR.GetCookiesCrumb(szLoginUrl, szPostData, out ccCC, out szStatus, out szCrumb))
                {
                    // The crumb is stored as soon as the request succeeds, before the cookie
                    // lookup, so a failed lookup can still leave g_szCrumb set.
                    SetCrumb(szCrumb);
                    // The cookie is found by its name, Constants.KEY; the host is passed only for
                    // the log.
                    if ((bSuccess = HWR.GetCookieByKey(ccCC, szLoginHost, Constants.KEY, out szCookieValue)))
                    {
                        ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieAuto: get cookie and crumb.");
                    }
                    else { ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2KCookieAuto: get cookie failed.")); }
                }
                else { ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieAuto: get cookie automatically failed."); }
            }
            else { ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieAuto: empty name or pass."); }
            if (bSuccess)
            {
                SetCookie(szCookieValue);
                g_bSuccess = true;
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieAuto: get cookie auto success.");
            }
            else
            {
                g_bSuccess = false;
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieAuto: get cookie auto failed.");
            }
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieAuto: end get cookie auto.");
        }

        private static void GetM2KCookieManually()
        {
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieManually: start get cookie manual.");
            // Clearing both first means only values delivered while this dialog is open count
            // toward success.
            g_szCrumb = null;
            g_szCookie = null;

            // The class and setter names are passed as plain strings, so the compiler does not
            // check them against SetCookie and SetCrumb below.
            g_form_getm2kcookie = new Form_GetM2kCookie(g_stAccount, typeof(Auth).FullName, "SetCookie", "SetCrumb");
            g_form_getm2kcookie.ShowDialog();
            if (!string.IsNullOrEmpty(g_szCookie) && !string.IsNullOrEmpty(g_szCrumb))
            {
                g_bSuccess = true;
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieAuto: get cookie manual success.");
            }
            else
            {
                g_bSuccess = false;
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieAuto: get cookie manual failed.");
            }
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "GetM2KCookieManually: end get cookie manual.");
        }

        // Do not remove
        public static void SetCookie(string szCookie)
        {
            g_szCookie = szCookie;
            // If a cookie dialog has been created, setting the cookie also closes it.
            if (g_form_getm2kcookie != null) { g_form_getm2kcookie.Close(); }
        }

        public static string GetCookie()
        {
            return g_szCookie;
        }

        // Do not remove
        public static void SetCrumb(string crumb)
        {
            g_szCrumb = crumb;
        }
    }
}
