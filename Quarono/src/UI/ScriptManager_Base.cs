/*
 * Exposes methods that page script in the form's WebBrowser calls through ObjectForScripting,
 * which is why the class is COM-visible. Calls that go to the network start a new thread and
 * return at once. The form later hands the result back to the page's zRetNative function, together
 * with the caller's token aR.
 */
using Quarono.Lib;

using Quarono.UI;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Quarono.UI
{
    public class JStrS
    {
        public System.Collections.Generic.List<string> StrS { get; set; }
    }
    [ComVisible(true)]
    public class ScriptManager_Base
    {
        protected UWebBase mForm;
        public ScriptManager_Base(UWebBase form)
        {
            mForm = form;
        }
        /// <summary>
        /// The page sends its content size as the first two entries of IntS, and 24 pixels are
        /// added to each; e.g. [800,600] gives a client area of 824 by 624.
        /// </summary>
        public void Init(string jstr)
        {
            JIntS jobj = JsonConvert.DeserializeObject<JIntS>(jstr);
            int w = jobj.IntS[0] + 24;
            int h = jobj.IntS[1] + 24;
            System.Drawing.Size s = new System.Drawing.Size(w, h);
            mForm.ClientSize = s;
        }

        public int nClose()
        {
            mForm.Close();
            return 0;
        }

        /// <summary>
        /// The first call stores v in the static UWebBase.gWeb, which all forms share; later calls
        /// ignore v and return that first object.
        /// </summary>
        public Object nG(Object v)
        {
            if (UWebBase.gWeb != null)
                return UWebBase.gWeb;
            UWebBase.gWeb = v;
            return v;
        }

        /// <summary>
        /// Builds the same login request as M2KV7.sLogin from the stored account, sending a missing
        /// name or password as empty. tInitSession posts it off the UI thread.
        /// </summary>
        public void naOpenSession(Object aR)
        {
            string U;
            JSettingM2K jobj = new JSettingM2K();
            string srv = mForm.m_Account.GetLoginHost();
            string email = Crypt.Decrypt(mForm.m_Account.GetName());
            string pd = Crypt.Decrypt(mForm.m_Account.GetData());
            jobj.SSL = mForm.m_Account.GetSSL();
            if (jobj.SSL)
            {
                U = "https://" + srv + "/cgi-bin/cgi_api";
            }
            else
            {
                U = "http://" + srv + "/cgi-bin/cgi_api";
            }
            string P = "API_NAME=Core.Login&user_id=" + Uri.EscapeDataString(email ?? "") + "&password=" + Uri.EscapeDataString(pd ?? "");
            new Thread(() => mForm.tInitSession(aR, U, P)).Start();
        }

        public void naUrlPost(Object aR, string u, string p)
        {
            new Thread(() => mForm.tUrlPost1(aR, u, p)).Start();
        }

        public void nPrintLog(string u)
        {
            ThisAddIn.g_log.Printf(true, u);
        }
    }
}
