/*
 * Backs the settings page: it reads the stored account for display. On save, it encrypts the name
 * and password, builds a new Account, stores it and closes the form. The global debug flag is
 * switched only after storing, so logging from then on follows the saved choice.
 */
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace Quarono.UI
{
    [ComVisible(true)]
    public class ScriptManager_Setting : ScriptManager_Base
    {
        public ScriptManager_Setting(UWebBase form) : base(form)
        {
        }
        /// <summary>
        /// Like the contact form's version, but it also passes the debug and calendar settings.
        /// </summary>
        public string nReadSetting()
        {
            JSettingM2K v = new JSettingM2K()
            {
                Srv = mForm.m_Account.GetLoginHost(),
                Usr = Crypt.Decrypt(mForm.m_Account.GetName()),
                Pwd = Crypt.Decrypt(mForm.m_Account.GetData()),
                Dbg = mForm.m_Account.GetDebugMode(),
                Cal = mForm.m_Account.GetCalOn(),
                SSL = mForm.m_Account.GetSSL(),
            };
            return JsonConvert.SerializeObject(v);
        }
        /// <summary>
        /// Only server, name, password, SSL, debug and calendar come from the page. Every other
        /// Account field gets a fixed value here rather than being copied from the stored account.
        /// </summary>
        public int nSaveSetting(string jstr)
        {
            JSettingM2K jobj = JsonConvert.DeserializeObject<JSettingM2K>(jstr);
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("Button_Done_Click: encrypt name and data"));
            string myname = jobj.Usr;
            byte[] uname = Crypt.Encrypt(myname);
            byte[] udata = Crypt.Encrypt(jobj.Pwd);
            string srv_name = jobj.Srv;
            bool ssl = jobj.SSL;
            string adbs = "";
            int lang_id = 0;
            bool bDebugMode = jobj.Dbg;
            int owsyncmode = 0;
            string lastsyncdate = "";
            int cal = jobj.Cal;
            string apptFolderName = "AVC";
            bool bsyncFullAddrBook = false;
            int iSyncContactDelay = 20;
            string fulladbname = "";
            string fulladbkey = "";
            int fulladbstatus = 0;

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode,
            string.Format("Button_Done_Click: new account, url='{0}', name='{1}', ssl='{2}', lang='{3}', debugmode='{4}', owsyncmode='{5}', adbs='{6}', cal='{7}', toplevelfolder='{8}', fulladbname='{9}', chksum='{10}'",
            srv_name, myname, ssl, lang_id, bDebugMode, owsyncmode, lastsyncdate, cal, apptFolderName, bsyncFullAddrBook, fulladbname));
            Account acnt = new Account(
              srv_name,
              adbs,
              uname,
              udata,
              ssl,
              lang_id,
              bDebugMode,
              owsyncmode,
              lastsyncdate,
              cal,
              apptFolderName,
              bsyncFullAddrBook,
              iSyncContactDelay,
              fulladbname,
              fulladbkey,
              fulladbstatus
              );
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Button_Done_Click: set account info");
            Storage.SetAccountInfo(acnt);
            ThisAddIn.g_bDebugMode = bDebugMode;
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Button_Done_Click: close form setting");
            mForm.Close();
            return 0;
        }
        /// <summary>
        /// The dialog is modal, so the script call returns only after the viewer closes; the viewer
        /// is disposed afterwards.
        /// </summary>
        public int nViewDebug()
        {
            UViewTextFile x = new UViewTextFile(Log.g_szLogFName);
            x.ShowDialog();
            x.Dispose();
            return 0;
        }
    }
}
