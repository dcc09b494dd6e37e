/*
 * Checks whether an account's address books changed on the server and, depending on the account's
 * sync mode, opens the sync window. runOWSync drives the run. For the M2O modes it parses the
 * stored book list with ADBS_Str2Obj, gets a cookie and crumb through Auth, fetches each book's
 * checksum or contents in GetM2kFSChkSum, compares old and new checksums in DiffChkSum, and then
 * hands the ADB list to Sync_M2O. For O2M it only authenticates and calls Sync_O2M. The Sync
 * methods work with their dialogs through the shared ThisAddIn.g_bDoSync flag, which they clear
 * before showing the dialog and read after it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Web;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace Quarono
{
    public class OWSync
    {
        /// <summary>
        /// Sync direction read from the account as an int by runOWSync. NONE is 0, so the implicit
        /// values are M2O 1, O2M 2 and M2O_DELETE 3, and both M2O values take the same checking
        /// path here.
        /// </summary>
        public enum g_nMode : int
        {
            NONE = 0,
            M2O,
            O2M,
            M2O_DELETE,
        };

        public enum g_nFlags : int
        {
            /// <summary>
            /// Bit tested with a mask in runOWSync. When it is set, error and no-change popups are
            /// skipped, manual login is not tried, and a found change needs a Yes from a message
            /// box before syncing.
            /// </summary>
            OWS_AUTO = 0x0001,
        };

        /// <summary>
        /// Replaces stListADBS with ADB objects parsed from the account's book list:
        /// semicolon-separated entries of comma-separated id, type and name, matched by position to
        /// the semicolon-separated checksum string. For example "7,1,Home;9,2,Work" with "aa;bb"
        /// gives two books whose original checksums are aa and bb. Returns false only for a null
        /// account.
        /// </summary>
        public static bool ADBS_Str2Obj(Account stAccount, ref List<ADB> stListADBS)
        {
            string m_szADBs = null;
            string m_szChkSums = null;
            List<string> listADBS = null;
            List<string> listCHKSUM = null;

            if (stAccount == null)
            {
                ThisAddIn.g_log.Printf(true, "ADBS_Str2Obj: err. params.");
                return false;
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "ADBS_Str2Obj: start init ADBS");

            stListADBS = new List<ADB>();

            m_szADBs = stAccount.GetADBS();
            m_szChkSums = stAccount.GetM2kFSChkSum();
            // An empty list string yields an empty list and still returns true; otherwise the
            // number of split entries sets how many books and checksums are read.
            if (!m_szADBs.Equals(string.Empty))
            {
                listADBS = m_szADBs.Split(';').ToList();
                int nUbound = listADBS.Count;
                if (string.IsNullOrEmpty(m_szChkSums))
                {
                    // With no stored checksums every book gets an empty original checksum, so any
                    // non-empty new checksum later counts as a change.
                    listCHKSUM = Enumerable.Repeat("", nUbound).ToList();
                }
                else
                {
                    listCHKSUM = m_szChkSums.Split(';').ToList();
                }

                for (int i = 0; i < nUbound; i++)
                {
                    string[] x = null;
                    ADB stADB = new ADB();
                    // Fields are taken by position, so each entry needs at least three
                    // comma-separated parts; a name containing a comma keeps only its first part.
                    x = listADBS[i].Split(',');
                    stADB.setADBId(x[0]);
                    stADB.setADBType(x[1]);
                    stADB.setADBName(x[2]);
                    stADB.setOrigChkSum(listCHKSUM[i]);

                    stListADBS.Add(stADB);
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("ADBS_Str2Obj: add ADB, id='{0}', type='{1}', name='{2}', cheksum='{3}'", x[0], x[1], x[2], listCHKSUM[i]));
                }
            }
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "ADBS_Str2Obj: end init ADBS");

            return true;
        }

        /// <summary>
        /// Builds the export URL from the account's scheme, host and a type-dependent path. Type
        /// "2" books use the MDS path and MDS root directory id, all other types the default ones.
        /// The directory and book ids are percent-escaped, so reserved characters in an id can't
        /// break the query string.
        /// </summary>
        public static string getAdbExportUrl(Account stAccount, ADB stADB)
        {
            string szURI = null;
            string szADBid = null, szADBtype = null, szADBname = null;

            szADBid = stADB.getADBId();
            szADBtype = stADB.getADBType();
            szADBname = stADB.getADBName();

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("getAdbExportUrl: id='{0}', type='{1}', name='{2}'", szADBid, szADBtype, szADBname));

            szURI = stAccount.GetSSL() ? Constants.HTTPS : Constants.HTTP;
            if (szADBtype.Equals("2"))
            {
                szURI += string.Format("{0}{1}?{2}&{3}={4}&{5}={6}",
                    stAccount.GetHost(),
                    Constants.CGI_ADB2EXPORT_MDS_PATH,
                    Constants.CGI_ADB2EXPORT_GET,
                    Constants.WORKINGDIRID, Uri.EscapeDataString(Constants.ROOT_DIRID_MDS),
                    Constants.WORKINGABID, Uri.EscapeDataString(szADBid));
            }
            else
            {
                szURI += string.Format("{0}{1}?{2}&{3}={4}&{5}={6}",
                    stAccount.GetHost(),
                    Constants.CGI_ADB2EXPORT_PATH,
                    Constants.CGI_ADB2EXPORT_GET,
                    Constants.WORKINGDIRID, Uri.EscapeDataString(Constants.ROOT_DIRID),
                    Constants.WORKINGABID, Uri.EscapeDataString(szADBid));
            }
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("getAdbExportUrl: url='{0}'", szURI));

            return szURI;
        }

        public static string getAdbInfoUrl(Account stAccount, ADB stADB)
        {
            string uri = getAdbExportUrl(stAccount, stADB);

            // Type 2 books get no getAdbInfo parameter, so their request stays the plain export
            // URL; other types have the info parameter appended to the same query.
            if ("2".Equals(stADB.getADBType()))
            {
                return uri;
            }
            else
            {
                uri += "&getAdbInfo=1";
            }

            return uri;
        }

        /// <summary>
        /// Unlike the export URLs this carries no query string, only scheme, host and the import
        /// path.
        /// </summary>
        public static string getAdbImportUrl(Account stAccount)
        {
            string uri = null;
            uri = stAccount.GetSSL() ? Constants.HTTPS : Constants.HTTP;
            uri += stAccount.GetHost() + Constants.CGI_ADB2IMPORT_PATH;
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("getAdbImportUrl: url='{0}'", uri));

            return uri;
        }

        /// <summary>
        /// Runs one request per book and fills in each book's new checksum. A failed request and
        /// the failure content types copy the stored checksum across; a reply GetContentType does
        /// not recognise leaves the new checksum empty, so a book with a stored checksum then shows
        /// up as changed. Always returns true once the parameters pass the check.
        /// </summary>
        private static bool GetM2kFSChkSum(Account stAccount, string szCookie, string szCrumb, ref List<ADB> stListADBS)
        {
            string szADBUrl = null;
            byte[] pContent = null;
            int nContentLength = 0;
            int ubound = 0;
            bool bRet = false;

            // Both cookie and crumb must be non-empty, although only the cookie is passed into the
            // requests below.
            if (stAccount == null || string.IsNullOrEmpty(szCookie) || string.IsNullOrEmpty(szCrumb) || stListADBS == null)
            {
                ThisAddIn.g_log.Printf(true, "GetM2kFSChkSum: err. params.");
                return false;
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: cookie length='{0}', crumb length='{1}'", szCookie.Length, szCrumb.Length));
            ubound = stListADBS.Count;
            for (int i = 0; i < ubound; i++)
            {
                var nContentType = 0;
                var obj = stListADBS[i];
                string szOrigChkSum = string.Empty;
                string szNewChkSum = string.Empty;

                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: start get adbinfo, id='{0}', type='{1}', name='{2}'", obj.getADBId(), obj.getADBType(), obj.getADBName()));
                szADBUrl = getAdbInfoUrl(stAccount, obj);
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: before ComtactsExport, url='{0}'", szADBUrl));
                bRet = HWR.ContactsExport(null, szADBUrl, Constants.KEY, szCookie, out pContent, out nContentLength);
                // Read for every book so each branch below can fall back to the stored checksum.
                szOrigChkSum = obj.getOrigChkSum();
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: after ComtactsExport, ret='{0}'", bRet));
                if (bRet)
                {
                    // The parsed content type picks the branch. Every branch ends the iteration,
                    // so one book's reply never affects another book.
                    HWR.GetContentType(pContent, nContentLength, out nContentType);
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: dataType='{0}'", nContentType));
                    switch (nContentType)
                    {
                        // This content type leaves the new checksum at its empty default, as the
                        // default case does.
                        case 3:
                            {
                                continue;
                            }

                        case (int)HWR.ContentType.GETADBINFO_SUCCESS:
                            {
                                JavaScriptSerializer json = new JavaScriptSerializer();
                                // Only the first nContentLength bytes are decoded as UTF-8 before
                                // deserializing into adbInfo.
                                string szJsonStr = Encoding.GetEncoding("UTF-8").GetString(pContent, 0, nContentLength);
                                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: adbinfo='{0}'", szJsonStr));
                                adbInfo adbinfos = json.Deserialize<adbInfo>(szJsonStr);
                                // Only a version-1 info object supplies the new checksum. A null
                                // result or another version keeps the stored checksum, so that
                                // book compares as unchanged.
                                if (adbinfos != null && 1 == adbinfos.ver)
                                {
                                    szNewChkSum = adbinfos.checksum;
                                    obj.setNewChkSum(szNewChkSum);
                                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: json decode success, save new chksum='{0}'", szNewChkSum));
                                }
                                else
                                {
                                    obj.setNewChkSum(szOrigChkSum);
                                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: json decode failed, save old chksum='{0}'", szOrigChkSum));
                                }

                                continue;
                            }

                        case (int)HWR.ContentType.GETADBINFO_FAILED:
                            {
                                obj.setNewChkSum(szOrigChkSum);
                                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: getAdbInfo failed, save old chksum='{0}'", szOrigChkSum));
                                continue;
                            }

                        case (int)HWR.ContentType.CONTACTS_SUCCESS:
                            {
                                // The reply bytes are hashed with SHA-1 and written as lowercase
                                // two-digit hex, so 20 hash bytes give a 40-character checksum.
                                // The content and its length are also stored on the ADB.
                                using (var sha = new SHA1CryptoServiceProvider())
                                {
                                    var builder = new StringBuilder();
                                    byte[] hashValue = null;
                                    hashValue = sha.ComputeHash(pContent);

                                    foreach (byte b in hashValue)
                                    {
                                        builder.Append(b.ToString("x2"));
                                    }

                                    szNewChkSum = builder.ToString();
                                    obj.setNewChkSum(szNewChkSum);
                                    obj.setContacts(pContent, nContentLength);
                                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: contacts export success, save new chksum='{0}'", szNewChkSum));
                                }
                                continue;
                            }

                        case (int)HWR.ContentType.CONTACTS_FAILED:
                            {
                                obj.setNewChkSum(szOrigChkSum);
                                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: contacts export failed, save old chksum='{0}'", szOrigChkSum));
                                continue;
                            }

                        default:
                            {
                                continue;
                            }
                    }
                }
                else
                {
                    // export failed
                    obj.setNewChkSum(szOrigChkSum);
                    // Keeping the stored checksum makes an unreachable book compare as unchanged
                    // in DiffChkSum.
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("GetM2kFSChkSum: export failed, save old chksum='{0}'", szOrigChkSum));
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the changed flag on each ADB whose original and new checksums differ by ordinal
        /// comparison, and returns true if at least one does. It never clears a flag, and an empty
        /// list returns false. For example, original "" and new "3f…" marks the book, while two
        /// empty strings do not.
        /// </summary>
        private static bool DiffChkSum(ref List<ADB> stListADBS)
        {
            bool bRet = false;
            int ubound = 0;

            if (stListADBS == null)
            {
                ThisAddIn.g_log.Printf(true, "DiffChkSum: err. params.");
                return false;
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "DiffChkSum: start check changed adbs.");

            ubound = stListADBS.Count;
            for (int i = 0; i < ubound; i++)
            {
                var obj = stListADBS[i];
                if (!(obj.getOrigChkSum()).Equals(obj.getNewChkSum()))
                {
                    obj.setChanged(true);
                    bRet = true;
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("DiffChkSum: adb changed, id='{0}', type='{1}', name='{2}'", obj.getADBId(), obj.getADBType(), obj.getADBName()));
                }
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "DiffChkSum: end check changed adbs.");
            return bRet;
        }

        /// <summary>
        /// Disables the M2O button and clears g_bDoSync before anything else, so a value left from
        /// an earlier run can't start a sync. Form_InfoM2O is shown modally with the book list.
        /// Only if g_bDoSync is true after it closes is the modeless sync window opened with the
        /// same list and the account's mode. Returns false only for a null account.
        /// </summary>
        private static bool Sync_M2O(Account stAccount, string szCookie, string szCrumb, List<ADB> stListADBS)
        {
            // Lock
            ThisAddIn.g_buttonM2O.Enabled = false;
            ThisAddIn.g_bDoSync = false;

            if (stAccount == null)
            {
                ThisAddIn.g_log.Printf(true, "Sync_M2O: err. params.");
                return false;
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Sync_M2O: start owsync m2o.");

            Form_InfoM2O frm_InfoM2O = new Form_InfoM2O(stListADBS);
            frm_InfoM2O.ShowDialog();
            // g_bDoSync is read only after ShowDialog returns, so whatever the info dialog set
            // decides whether the sync window opens.
            if (ThisAddIn.g_bDoSync)
            {
                Form_OWSync frm_OWSync = new Form_OWSync(stAccount, szCookie, szCrumb, stAccount.GetOWSyncMode(), stListADBS);
                if (frm_OWSync != null)
                {
                    frm_OWSync.Show();
                }
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Sync_M2O: end owsync m2o.");
            return true;
        }

        /// <summary>
        /// Uses the same handshake through g_bDoSync as Sync_M2O, but with the O2M button and
        /// Form_InfoO2M, and the sync window receives a null book list.
        /// </summary>
        private static bool Sync_O2M(Account stAccount, string szCookie, string szCrumb)
        {
            // Lock
            ThisAddIn.g_buttonO2M.Enabled = false;
            ThisAddIn.g_bDoSync = false;

            if (stAccount == null)
            {
                ThisAddIn.g_log.Printf(true, "Sync_O2M: err. params.");
                return false;
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Sync_O2M: start owsync o2m.");

            Form_InfoO2M frm_InfoO2M = new Form_InfoO2M();
            frm_InfoO2M.ShowDialog();
            if (ThisAddIn.g_bDoSync)
            {
                Form_OWSync frm_OWSync = new Form_OWSync(stAccount, szCookie, szCrumb, stAccount.GetOWSyncMode(), null);
                frm_OWSync.Show();
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Sync_O2M: end owsync o2m.");

            return true;
        }

        /// <summary>
        /// Entry point for a sync run, where nFlags is a bit mask of g_nFlags. With OWS_AUTO clear
        /// (for example nFlags 0), manual login may be tried and the user is told about errors or
        /// no changes. With nFlags 1 those stay silent and a found change is confirmed through a
        /// Yes/No box. Any other mode, such as NONE, only logs the mode.
        /// </summary>
        public static void runOWSync(int nFlags)
        {
            Account stAccount = null;
            string szCookie = null;
            string szCrumb = null;
            bool bRet = false;
            int nSyncMode = 0;
            bool bChanged = false;
            List<ADB> stListADBS = new List<ADB>();
            bool bADBSParsed = false;

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("runOWSync: start sync, nFlags='{0}'", nFlags));

            // 0
            stAccount = Storage.GetAccountInfo();
            // The mode is an int, compared below against g_nMode values cast to int.
            nSyncMode = stAccount.GetOWSyncMode();
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("runOWSync: syncMode='{0}'", nSyncMode));

            // M2O, M2O_DELETE
            if (nSyncMode == (int)OWSync.g_nMode.M2O || nSyncMode == (int)OWSync.g_nMode.M2O_DELETE)
            {
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "runOWSync: in m2o.");

                // 1
                bADBSParsed = ADBS_Str2Obj(stAccount, ref stListADBS);
                // ADBS_Str2Obj fails only for a null account, so an empty book list still
                // continues to login.
                if (!bADBSParsed)
                {
                    ThisAddIn.g_log.Printf(true, "runOWSync: string to ADB failed.");
                    return;
                }

                // 2
                bRet = Auth.GetM2KCookie(stAccount, (int)Auth.g_nMode.AUTO, out szCookie, out szCrumb);
                // Manual login is tried only after automatic login fails and only when OWS_AUTO is
                // clear, so an automatic run never uses the manual mode.
                if (!bRet && (nFlags & (int)g_nFlags.OWS_AUTO) == 0)
                {
                    bRet = Auth.GetM2KCookie(stAccount, (int)Auth.g_nMode.MANUAL, out szCookie, out szCrumb);
                }

                if (bRet) // succ.
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "runOWSync: get cookie success.");

                    // 3
                    bRet = GetM2kFSChkSum(stAccount, szCookie, szCrumb, ref stListADBS);
                    if (bRet)
                    {
                        // 4
                        bChanged = DiffChkSum(ref stListADBS);
                    }
                    else
                    {
                        bChanged = false;
                    }
                }
                else // failed
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "runOWSync: get cookie failed.");
                    // popup
                    if ((nFlags & (int)g_nFlags.OWS_AUTO) == 0)
                    {
                        Form_Question f = new Form_Question(ThisAddIn.g_rm.GetString("FORM_Q_TITLE"), ThisAddIn.g_rm.GetString("FORM_OWS_MSG_ERR_SER"));
                        f.ShowDialog();
                    }
                    bChanged = false;
                }

                // 5
                if (bChanged)
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "runOWSync: adb changed.");
                    bool bSync = true;
                    // Only automatic runs ask before syncing. A non-automatic run goes straight to
                    // Sync_M2O, which still shows its own info dialog.
                    if (((int)g_nFlags.OWS_AUTO == (nFlags & (int)g_nFlags.OWS_AUTO)))
                    {
                        DialogResult result = System.Windows.Forms.MessageBox.Show(ThisAddIn.g_rm.GetString("OWS_CHANGED"), ThisAddIn.g_rm.GetString("FORM_Q_TITLE"),
                            System.Windows.Forms.MessageBoxButtons.YesNo);
                        if (DialogResult.Yes == result)
                        {
                            bSync = true;
                        }
                        else
                        {
                            bSync = false;
                        }
                    }

                    if (bSync)
                    {
                        Sync_M2O(stAccount, szCookie, szCrumb, stListADBS);
                    }
                }
                else
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "runOWSync: adb not changed.");
                    // bChanged is also false after a failed login or a parameter failure, so in a
                    // non-automatic run the no-change popup follows the error popup.
                    if ((nFlags & (int)g_nFlags.OWS_AUTO) == 0)
                    {
                        // popup
                        Form_Question f2 = new Form_Question(ThisAddIn.g_rm.GetString("FORM_Q_TITLE"), ThisAddIn.g_rm.GetString("OWS_NO_CHANGED"));
                        f2.ShowDialog();
                    }
                }
            }
            else if (nSyncMode == (int)OWSync.g_nMode.O2M) // O2M
            {
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "runOWSync: in o2m.");
                // 1
                bRet = Auth.GetM2KCookie(stAccount, (int)(Auth.g_nMode.AUTO | Auth.g_nMode.MANUAL), out szCookie, out szCrumb);
                // 2
                if (bRet)
                {
                    Sync_O2M(stAccount, szCookie, szCrumb);
                }
                else // failed, as in m2o
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "runOWSync: get cookie failed.");
                    // As in the M2O branch, the login-error popup is shown only when OWS_AUTO is
                    // clear.
                    if ((nFlags & (int)g_nFlags.OWS_AUTO) == 0)
                    {
                        Form_Question f = new Form_Question(ThisAddIn.g_rm.GetString("FORM_Q_TITLE"), ThisAddIn.g_rm.GetString("FORM_OWS_MSG_ERR_SER"));
                        f.ShowDialog();
                    }
                }
            }

        }
    }
}
