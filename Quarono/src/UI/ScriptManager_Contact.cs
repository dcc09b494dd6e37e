/*
 * Serves page script in the contact form: it hands the stored login settings to the page, adds
 * chosen contacts as recipients of the open Outlook mail, and keeps contact-list text in per-name
 * files under a cache folder in the log folder. The save, touch and load calls share
 * ContactListPath, so a name maps to the same file for all three. Load also reports how many
 * seconds have passed since the last save or touch.
 */
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Quarono.UI
{
    [ComVisible(true)]
    public class ScriptManager_Contact : ScriptManager_Base
    {
        public ScriptManager_Contact(UWebBase form)
            : base(form)
        {
        }
        /// <summary>
        /// The decrypted user name and password go to the page as plain JSON fields, alongside the
        /// host and SSL flag.
        /// </summary>
        public string nReadSetting()
        {
            JSettingM2K jobj = new JSettingM2K()
            {
                Srv = mForm.m_Account.GetLoginHost(),
                Usr = Crypt.Decrypt(mForm.m_Account.GetName()),
                Pwd = Crypt.Decrypt(mForm.m_Account.GetData()),
                SSL = mForm.m_Account.GetSSL()
            };
            return JsonConvert.SerializeObject(jobj);
        }
        public void nNavi(string u)
        {
            ((UContact)mForm).nNavi(u);
        }
        public void nNaviGo(string u)
        {
            ((UContact)mForm).nNaviGo(u);
        }
        /// <summary>
        /// Deserialization sits outside the try, so malformed JSON throws to the script caller;
        /// every later failure is logged and 0 is returned.
        /// </summary>
        public int nContactsAdd(string jstr)
        {
            if (ThisAddIn.g_bDebugMode)
            {
                string s = string.Format("Do_ContactsAdd: ParamJ='{0}'\n", jstr);
                ThisAddIn.g_log.Printf(true, s);
            }
            JContactsAdd jobj = JsonConvert.DeserializeObject<JContactsAdd>(jstr);
            try
            {
                int n = 1;
                // The numbers are Outlook's recipient types (1 To, 2 CC, 3 BCC); any other
                // RecipType, null included, stays To.
                if (jobj.RecipType == "To")
                    n = 1;
                else if (jobj.RecipType == "CC")
                    n = 2;
                else if (jobj.RecipType == "BCC")
                    n = 3;
                if (ThisAddIn.g_bDebugMode)
                {
                    string s = string.Format("Do_ContactsAdd: ParamN='{0},{1}'\n", n, jobj.ToString());
                    ThisAddIn.g_log.Printf(true, s);
                }
                // With no open inspector, or an item that is not a mail item, this throws into the
                // outer catch and nothing is added.
                Inspector ins = Globals.ThisAddIn.Application.ActiveInspector();
                MailItem mitm = (MailItem)ins.CurrentItem;
                String MsgBoxMsg = ThisAddIn.g_rm.GetString("MSG_ADD_RECPT_FAIL");
                bool bFailOut = false;
                foreach (JContact jCont in jobj.ContactS)
                {
                    String email = jCont.Email;
                    // Each address is tried on its own, so one bad address does not stop the rest.
                    // The failures are collected into a single message box after the loop, one
                    // address per line.
                    try
                    {
                        Recipient rcp = mitm.Recipients.Add(email);
                        rcp.Type = n;
                        rcp.Resolve();
                    }
                    catch (System.Exception e)
                    {
                        ThisAddIn.g_log.Printf(true, string.Format("AddMailsWithoutForm: ERRMSG='{0}'", e.Message));
                        if (!bFailOut)
                            bFailOut = true;
                        MsgBoxMsg = string.Format("{0}\n   {1}", MsgBoxMsg, email);
                    }
                }
                if (bFailOut)
                {
                    MessageBox.Show(MsgBoxMsg);
                }
            }
            catch (System.Exception e)
            {
                ThisAddIn.g_log.Printf(true, string.Format("AddMailsWithoutForm: ERRMSG='{0}'", e.Message));
            }
            return 0;
        }
        /// <summary>
        /// The name is appended to "ContactList_" and resolved under the cache folder inside
        /// Log.g_szLogFolder. The prefix check rejects names that climb out: "/../../y" resolves to
        /// the cache folder's parent and throws. Callers catch this and return their failure value.
        /// </summary>
        private static string ContactListPath(string n)
        {
            string baseDir = Path.GetFullPath(String.Format("{0}cache/", Log.g_szLogFolder));
            string fpath = Path.GetFullPath(Path.Combine(baseDir, "ContactList_" + n));
            if (!fpath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("contact list name is outside the cache folder", "n");
            return fpath;
        }
        /// <summary>
        /// Writes the list text as one line, replacing the file. Returns 0 on success and -1
        /// after a caught error.
        /// </summary>
        public int nSaveContactList(string n, string v)
        {
            try
            {
                String fpath = ContactListPath(n);
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("nSaveContactList: FPath='{0}', V=*{1}*", fpath, v));
                StreamWriter sw = new StreamWriter(fpath);
                if (sw == null)
                {
                    ThisAddIn.g_log.Printf(true, string.Format("nSaveContactList: FAILED='{0}'", fpath));
                    return -1;
                }
                // The finally closes the file even when the write throws, and the catch below
                // turns that into -1.
                try { sw.WriteLine(v); }
                finally { sw.Close(); }
                return 0;
            }
            catch (System.Exception e)
            {
                ThisAddIn.g_log.Printf(true, string.Format("nSaveContactList: ERRMSG='{0}'", e.Message));
            }
            return -1;
        }
        /// <summary>
        /// Only the file's write time is set to now, which restarts the age that nLoadContactList
        /// reports. v appears only in the log line, and a missing file is logged as an error.
        /// </summary>
        public int nTouchContactList(string n, string v)
        {
            try
            {
                String fpath = ContactListPath(n);
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("nTouchContactList: FPath='{0}', V=*{1}*", fpath, v));
                System.IO.File.SetLastWriteTimeUtc(fpath, DateTime.UtcNow);
                return 0;
            }
            catch (System.Exception e)
            {
                ThisAddIn.g_log.Printf(true, string.Format("nSaveContactList: ERRMSG='{0}'", e.Message));
            }
            return 0;
        }

        public string nLoadContactList(string n)
        {
            try
            {
                String fpath = ContactListPath(n);
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("nLoadContactList: FPath='{0}'", fpath));
                StreamReader sr = new StreamReader(fpath);
                if (sr == null)
                {
                    ThisAddIn.g_log.Printf(true, string.Format("nLoadContactList: FAILED='{0}'", fpath));
                    return null;
                }
                // Only the first line is read, matching the single WriteLine in nSaveContactList.
                string v = sr.ReadLine();
                sr.Close();

                DateTime dtFile = File.GetLastWriteTime(fpath);
                DateTime dtNow = DateTime.Now;
                TimeSpan deltadt = dtNow - dtFile;
                // The age is in whole seconds, truncated; e.g. a file written at 10:00:00 and read
                // at 10:02:30.7 gets "\n150" appended to its text.
                int isDt = (int)deltadt.TotalSeconds;
                ThisAddIn.g_log.Printf(true, string.Format("nLoadContactList:{0}:{1}:{2}", dtFile, dtNow, isDt));
                return v + "\n" + isDt.ToString();
            }
            catch (System.Exception e)
            {
                ThisAddIn.g_log.Printf(true, string.Format("nLoadContactList: ERRMSG='{0}'", e.Message));
            }
            // Reached on any failure, including a missing file or a rejected name.
            return null;
        }
    }
}
