/*
 * Base form for the add-in's web-page windows. Init attaches a script manager to the embedded
 * WebBrowser and gives the instance a run id for its log lines. The t-methods run on worker
 * threads started by the script manager and post through WGet.sUrlPost. They then use Invoke to
 * return to the UI thread before calling the page's zRetNative with the caller's token and a reply
 * string. A reply starting with '*' marks a failure: "*1001" comes from the request itself and
 * "*-34+" from an exception here.
 */
using Quarono.Lib;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Quarono.UI
{
    public class UWebBase : Form
    {
        /// <summary>
        /// Static, so all forms share the first object stored through ScriptManager_Base.nG.
        /// </summary>
        public static object gWeb = null;
        /// <summary>
        /// Read from storage when the form is constructed.
        /// </summary>
        public Account m_Account = Storage.GetAccountInfo();
        protected string m_WebBaseDir;
        protected WebBrowser uWB;

        // runid
        static int s_runid = 0;
        public int m_runid;
        private static Log m_g;

        /// <summary>
        /// uWB must already exist, because the script object is attached to it here. The page files
        /// are looked for in a WebUI folder next to the assembly.
        /// </summary>
        public void Init(ScriptManager_Base v_script)
        {
            m_g = ThisAddIn.g_log;
            Uri codeBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            string path = Path.GetDirectoryName(codeBase.LocalPath.ToString());
            uWB.ObjectForScripting = v_script;
            m_WebBaseDir = string.Concat(path, @"\WebUI\");
            // s_runid is shared by every form, and each Init takes the next value, so the first
            // form logs as "$0" and the next as "$1".
            m_runid = s_runid++;
            m_g.Printf(true, "$" + m_runid.ToString() + ":UBaseInit");
        }

        public void tUrlPost1(object o, string U, string P)
        {
            string ret;
            try
            {
                ret = WGet.sUrlPost(U, P);
                m_g.Printf(ThisAddIn.g_bDebugMode,
                    "$" + m_runid.ToString() + ":tUrlPost1:" + ret);
                // The WebBrowser document may be used only from the thread that owns the form, so
                // the reply goes through Invoke.
                Invoke(new MethodInvoker(() =>
                {
                    uWB.Document.InvokeScript("zRetNative", new Object[] { o, ret });
                }));
            }
            catch (Exception xp)
            {
                // sUrlPost turns its own failures into '*' replies, so exceptions here come from
                // Invoke or the script call. They are only logged, and the page gets no reply.
                ret = "*-34+\n" + xp.ToString();
                m_g.Printf(true, ret);
            }
        }
        public void tInitSession0(object o, string U, string P)
        {
            string jstr;
            string ret1;
            jstr = WGet.sUrlPost(U, P);
            // Failure replies from sUrlPost go to the page unchanged.
            if (jstr[0] == '*')
            {
                Invoke(new MethodInvoker(() => 
                {
                    uWB.Document.InvokeScript("zRetNative", new Object[] { o, jstr });
                }));
                return;
            }


            // A reply with no status throws below, and tInitSession turns that into a "*-34+"
            // reply.
            JM2kRet_Login jobj = JsonConvert.DeserializeObject<JM2kRet_Login>(jstr);
            JM2KRet_mSession v = new JM2KRet_mSession();
            if (jobj.status.code == 0)
            {
                string srv = m_Account.GetLoginHost();
                string email = Crypt.Decrypt(m_Account.GetName());
                v.aRet = 0; v.mSS = jobj.data;

                v.optDbg = m_Account.GetDebugMode();
                // A name without "@", or one that starts with it, gets "@" and the login host
                // appended: "u1" on host "h1" becomes "u1@h1".
                if (email.IndexOf("@") <= 0)
                {
                    v.user_id = email + '@' + srv;
                }
                else
                {
                    v.user_id = email;
                }
                v.mUrl = U;
                ret1 = JsonConvert.SerializeObject(v);
                Invoke(new MethodInvoker(() =>
                {
                    uWB.Document.InvokeScript("zRetNative", new Object[] { o, ret1 });
                }));
            }
            else
            {
                // In debug mode sUrlPost has already logged this response, so it is logged here
                // only outside debug mode.
                if (!ThisAddIn.g_bDebugMode)
                {
                    string strPostProc = WGet.sProcLogPost(P);
                    string s = string.Format("UrlPost: Url='{0}*{1}', Resp=\n{2}\n", U, strPostProc, jstr);
                    ThisAddIn.g_log.Printf(true, s);
                }

                // Code 65538 gets aRet 1 with a fixed wrong-account-or-password message. Any other
                // nonzero code gets aRet 2 with the server's own message.
                if (jobj.status.code == 65538)
                {
                    v.aRet = 1; v.aMsg = "帳號或密碼錯誤";
                }
                else
                {
                    v.aRet = 2; v.aMsg = jobj.status.message;
                }
                ret1 = JsonConvert.SerializeObject(v);
                Invoke(new MethodInvoker(() => 
                {
                    uWB.Document.InvokeScript("zRetNative", new Object[] { o, ret1 });
                }));
            }
        }

        /// <summary>
        /// Wraps tInitSession0 so that an exception, such as a reply that is not JSON, still
        /// reaches the page as a '*' reply carrying the exception text.
        /// </summary>
        public void tInitSession(object o, string U, string P)
        {
            try
            {
                tInitSession0(o, U, P);
            }
            catch (Exception xp)
            {
                string ret2 = "*-34+\n" + xp.ToString();
                ThisAddIn.g_log.Printf(true, ret2);
                Invoke(new MethodInvoker(() => 
                {
                    uWB.Document.InvokeScript("zRetNative", new Object[] { o, ret2 });
                }));
            }
        }

        protected void uWB_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }
    }
}
