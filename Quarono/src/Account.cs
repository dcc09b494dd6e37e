/*
 * Holds one account's settings: login and UDB hosts, name and data as byte arrays, SSL, a language
 * index, a debug flag, and several sync, folder and import options. Several setters reject input
 * by returning without change: null strings and arrays, a language index outside
 * ThisAddIn.g_pszLangs, and a negative delay are ignored, so the field keeps its earlier value.
 * String getters turn a null field into an empty string, so callers can append or compare without
 * null checks; GetM2kDirID is the exception and passes null through. Debug mode is written both to
 * this object and to G.g_log.fDbg.
 */
namespace Quarono
{
    public class Account
    {
        private string g_szLoginHost;
        private string g_szUDBHost;
        private byte[] g_btName;
        private byte[] g_btData;
        private bool g_bSSL;
        private int g_nLang;
        private bool g_bDebugMode;
        private int g_nOWSyncMode;
        private string g_szADBS;
        private int g_nCalOn;
        private string g_szTopLevelFolder;
        private bool g_bFullADBName;
        private int g_nOWSDelayTime;
        private string g_szM2kFSChkSum;
        private string g_szKeyM2kDirID;
        private int g_nImportFlag;

        public Account(){ }

        public Account(string szLoginHost, string szUDBHost, byte[] btName, byte[] btData,
            bool bSSL, int nLang, bool bDebugMode, int nOWSyncMode, string szADBS,
            int nCalOn, string szTopLevelFolder, bool bFullADBName, int nDelayTime,
            string szM2kFSChkSum, string szKeyM2kDirID, int nImportFlag)
        {
            // The checks are all-or-nothing. If either host, the name or the data is null, or the
            // language index is outside 0 to g_pszLangs.Length - 1, the constructor returns before
            // any field is set. That leaves every field at its default and G.g_log.fDbg untouched.
            // With three languages, nLang 3 is rejected and 2 is accepted.
            if (szLoginHost == null || szUDBHost == null || btName == null || btData == null ||
                0 > nLang || ThisAddIn.g_pszLangs.Length <= nLang) { return; }
            g_szLoginHost = szLoginHost;
            g_szUDBHost = szUDBHost;
            g_btName = btName;
            g_btData = btData;
            g_bSSL = bSSL;
            g_nLang = nLang;
            g_bDebugMode = bDebugMode;
            G.g_log.fDbg = bDebugMode;
            g_nOWSyncMode = nOWSyncMode;
            g_szADBS = szADBS;
            g_nCalOn = nCalOn;
            g_szTopLevelFolder = szTopLevelFolder;
            g_bFullADBName = bFullADBName;
            g_nOWSDelayTime = nDelayTime;
            g_szM2kFSChkSum = szM2kFSChkSum;
            g_szKeyM2kDirID = szKeyM2kDirID;
            g_nImportFlag = nImportFlag;
        }

        public void SetLoginHost(string szLoginHost)
        {
            if (szLoginHost == null) { return; }
            g_szLoginHost = szLoginHost;
        }

        public void SetUDBHost(string szUDBHost)
        {
            if (szUDBHost == null) { return; }
            g_szUDBHost = szUDBHost;
        }

        public void SetName(byte[] btName)
        {
            if (btName == null) { return; }
            g_btName = btName;
        }

        public void SetData(byte[] btData)
        {
            if (btData == null) { return; }
            g_btData = btData;
        }

        public void SetSSL(bool bSSL)
        {
            g_bSSL = bSSL;
        }

        public void SetLang(int nLang)
        {
            // Same range rule as the constructor; an out-of-range index keeps the current language
            // rather than being clamped.
            if (0 > nLang || ThisAddIn.g_pszLangs.Length <= nLang) { return; }
            g_nLang = nLang;
        }

        public void SetDebugMode(bool bDebugMode)
        {
            g_bDebugMode = bDebugMode;
            G.g_log.fDbg = bDebugMode;
        }

        public void SetADBS(string szADBS)
        {
            if (szADBS == null) { return; }
            g_szADBS = szADBS;
        }

        public void SetOWSyncMode(int nOWSyncMode)
        {
            g_nOWSyncMode = nOWSyncMode;
        }

        public void SetCalOn(int nCalOn)
        {
            g_nCalOn = nCalOn;
        }

        public void SetTopLevelFolder(string szTopLevelFolder)
        {
            if (szTopLevelFolder == null) { return; }
            g_szTopLevelFolder = szTopLevelFolder;
        }

        public void SetFullADBName(bool bFullADBName)
        {
            g_bFullADBName = bFullADBName;
        }

        public void SetDelayTime(int nDelayTime)
        {
            // Zero is accepted; a negative delay is dropped and the earlier value stays.
            if (0 <= nDelayTime) { g_nOWSDelayTime = nDelayTime; }
        }

        public void SetM2kFSChkSum(string szM2kFSChkSum)
        {
            if (szM2kFSChkSum == null) { return; }
            g_szM2kFSChkSum = szM2kFSChkSum;
        }

        public void SetM2kDirID(string szKeyM2kDirID)
        {
            // Unlike the other string setters, this one has no null check, so null can be stored
            // and is returned as is by GetM2kDirID.
            g_szKeyM2kDirID = szKeyM2kDirID;
        }

        public void SetImportFlag(int nImportFlag)
        {
            g_nImportFlag = nImportFlag;
        }

        public string GetHost()
        {
            // Prefers the UDB host and falls back to the login host when the UDB host is null or
            // empty; with both null the result is an empty string, by way of GetLoginHost.
            if (string.IsNullOrEmpty(g_szUDBHost)) { return GetLoginHost(); }
            return g_szUDBHost;
        }

        public string GetLoginHost()
        {
            if (g_szLoginHost == null) { return string.Empty; }
            return g_szLoginHost;
        }

        public string GetUDBHost()
        {
            if (g_szUDBHost == null) { return string.Empty; }
            return g_szUDBHost;
        }

        public byte[] GetName()
        {
            // Returns the stored array itself, not a copy, so edits by the caller change this
            // account's value.
            return g_btName;
        }

        public byte[] GetData()
        {
            return g_btData;
        }

        public bool GetSSL()
        {
            return g_bSSL;
        }

        public int GetLangIndex()
        {
            return g_nLang;
        }

        public bool GetDebugMode()
        {
            return g_bDebugMode;
        }

        public string GetADBS()
        {
            if (g_szADBS == null) { return string.Empty; }
            return g_szADBS;
        }

        public int GetOWSyncMode()
        {
            return g_nOWSyncMode;
        }

        public int GetCalOn()
        {
            return g_nCalOn;
        }

        public string GetTopLevelFolder()
        {
            if (g_szTopLevelFolder == null) { return string.Empty; }
            return g_szTopLevelFolder;
        }

        public bool GetFullADBName()
        {
            return g_bFullADBName;
        }

        public int GetDelayTime()
        {
            return g_nOWSDelayTime;
        }

        public string GetM2kFSChkSum()
        {
            if (g_szM2kFSChkSum == null) { return string.Empty; }
            return g_szM2kFSChkSum;
        }

        public string GetM2kDirID()
        {
            return g_szKeyM2kDirID;
        }

        public int GetImportFlag()
        {
            return g_nImportFlag;
        }
    }
}
