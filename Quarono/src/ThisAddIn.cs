using System;
using System.Resources;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;

namespace Quarono
{
    /// <summary>
    /// The add-in. Its statics are shared by the forms: the log, the debug flag, the message
    /// strings, the ribbon buttons the forms switch, and the contacts folder the sync works in.
    /// </summary>
    public partial class ThisAddIn
    {
        public static Log g_log;
        public static bool g_bDebugMode;
        public static ResourceManager g_rm = Message.Message.ResourceManager;
        /// <summary>The webmail user's charset, the default for contact fields without a known charset.</summary>
        public static string g_szUserCharset = "utf-8";
        public static string g_szRegexGetCrumb = "crumb=([^&\"'\\s;<>]+)";
        public static string g_szRegexGetCharset = "charset=[\"']?([^\"'\\s;<>]+)";
        /// <summary>The webmail's languages, by the account's language index.</summary>
        public static string[] g_pszLangs = { "en", "zh_TW", "zh_CN" };
        public static string g_szLangPara = g_pszLangs[0];
        public static RibbonButton g_buttonCalendar;
        public static RibbonButton g_buttonM2O;
        public static RibbonButton g_buttonO2M;
        public static bool g_bDoSync;
        public static Folder g_stRootFolder;

        public static string GetLangString(int nLang)
        {
            return g_pszLangs[nLang];
        }

        /// <summary>Takes the session's default Contacts folder as the root folder; false when there is none.</summary>
        public static bool GetRootFolder()
        {
            try
            {
                g_stRootFolder = Globals.ThisAddIn.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            }
            catch (System.Exception e)
            {
                g_log.Printf(true, "GetRootFolder: ERRMSG=" + e.Message);
                g_stRootFolder = null;
            }
            return g_stRootFolder != null;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            g_log = G.g_log = new Log(false);
            Account acct = Storage.GetAccountInfo();
            g_bDebugMode = g_log.fDbg = acct.GetDebugMode();
            g_szLangPara = GetLangString(acct.GetLangIndex());
            g_log.Printf(true, "Startup: Ver=" + GetType().Assembly.GetName().Version);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            g_log.Printf(true, "Shutdown");
        }

        private void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }
    }
}
