/*
 * Synchronizes contacts between server address books (ADBs) and Outlook inside a progress dialog,
 * in the direction chosen by the caller value: M2O and M2O_DELETE import each changed ADB into an
 * Outlook folder, and O2M exports Outlook contacts as CSV and posts them to the server. The
 * constructor validates the caller and counts the work, Load builds one BackgroundWorker wired to
 * that direction's handlers, and Shown starts it only when a cookie is present. The worker sends
 * every UI change through ReportProgress, with a PROGRESS_MODE code in place of the percentage and
 * a List<object> payload that UpdateUIProgress dispatches. Closing while busy asks the user first
 * and cancels through CancelAsync.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Drawing;

using System.ComponentModel;
using System.Security;
using System.Security.Principal;


using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Quarono.Properties;

namespace Quarono
{
    public partial class Form_OWSync : Form
    {
        const int                   MAX_STR_LEN = 15;
        /// <summary>
        /// Holds the validated mode. Every handler branches on it, with M2O_DELETE following the
        /// M2O path everywhere in this form.
        /// </summary>
        int                         g_nCaller;
        /// <summary>
        /// Session cookie sent with every server request. When it is empty at Shown, the worker is
        /// never started and all of the work is reported as failed.
        /// </summary>
        string                      g_szCookie;
        /// <summary>
        /// Second request token. Only the O2M path needs it, and that path stops with an error when
        /// it is empty.
        /// </summary>
        string                      g_szCrumb;
        /// <summary>
        /// Supplies the host, SSL flag, modes, debug flag, directory id and stored checksums. It is
        /// written back through Storage.SetAccountInfo after M2O completes and after O2M reads a
        /// new directory id.
        /// </summary>
        Account                     g_Account;
        Form_GetM2kCookie           g_form_getm2kcookie;
        /// <summary>
        /// Only read in FormClosing, where a null value counts as not busy.
        /// </summary>
        BackgroundWorker            g_GetCookie;
        /// <summary>
        /// The single worker for this form. Load creates it and Shown starts it, so Shown relies on
        /// Load having run for a valid caller.
        /// </summary>
        BackgroundWorker            g_OWSync;
        /// <summary>
        /// Set only for O2M and passed unchanged to ContactsImport as the working directory name.
        /// </summary>
        string                      g_szM2KImportFolder;
        string                      g_szM2KExportFolders;
        /// <summary>
        /// The caller's list, held by reference. Its index order is the order of the ';'-separated
        /// checksum string built on M2O completion.
        /// </summary>
        List<ADB>                   g_stListADB;
        /// <summary>
        /// Name of the ADB being processed. The UI thread reads it when formatting
        /// M2O_SET_BAR_IMPORT messages and cards, so it must be set before those reports.
        /// </summary>
        string                      g_szSyncADBName = "";
        int                         g_bClean;
        /// <summary>
        /// Written by the question dialog through SetStopOWSync while ShowDialog blocks. True means
        /// the user confirmed stopping.
        /// </summary>
        bool                        g_bStop;
        bool                        g_bCanceled;
        /// <summary>
        /// Number of units to sync: the changed ADBs for M2O, or a fixed 1 for O2M. Together with
        /// g_nSuccess it picks the final icon and summary text.
        /// </summary>
        int                         g_nTotal;
        /// <summary>
        /// Incremented only inside DoWork on the worker thread. The UI reads it after the worker
        /// completes, or in Info_Click after the end screen is shown.
        /// </summary>
        int                         g_nSuccess;
        /// <summary>
        /// Count of all ADBs in the list, unchanged ones included. The loops index up to this
        /// value.
        /// </summary>
        int                         g_nADBS;
        /// <summary>
        /// Set to true only by Done. It lets FormClosing close without asking even while a worker
        /// is busy.
        /// </summary>
        private bool                bClose;
        static List<String>         stListSavedChkSum;
        /// <summary>
        /// Row index that the next result card gets in TableLayoutPanel_DetailsM2O. It grows by one
        /// per card.
        /// </summary>
        int                         g_nDetailsADBNum;
        /// <summary>
        /// Every details label gets this same name, so the name does not pick out a single card.
        /// </summary>
        string                      g_szLabelDetailName = "Label_Details";
        /// <summary>
        /// Shared by every card's hidden details panel, as with the label name above.
        /// </summary>
        string                      g_szPanelDetailName = "Panel_Details";

        #region Form functions

        /// <summary>
        /// Logs the missing caller, re-enables both add-in buttons and requests Close. It never
        /// calls InitializeComponent or creates a worker, so a form built this way does no sync.
        /// </summary>
        public Form_OWSync()
        {
            ThisAddIn.g_log.Printf(true, String.Format("Form_OWSync: no arguments 'caller'."));
            ThisAddIn.g_buttonM2O.Enabled = true;
            ThisAddIn.g_buttonO2M.Enabled = true;
            Close();
        }

        /// <summary>
        /// Subscribes FormClosing here so that every close attempt goes through the busy check,
        /// whether it comes from Cancel, Done or the window frame. stListADB is only read on the
        /// M2O path.
        /// </summary>
        public Form_OWSync(Account stAccount, string szCookie, string szCrumb, int caller, List<ADB> stListADB)
        {
            InitializeComponent();
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(Form_OWSync_FormClosing);

            // Callers M2O and M2O_DELETE run M2O and caller O2M runs O2M. Any other value closes
            // the form before any worker is created.
            if (caller == (int)OWSync.g_nMode.M2O || caller == (int)OWSync.g_nMode.O2M || caller == (int)OWSync.g_nMode.M2O_DELETE)
            {
                g_nCaller = caller;
            }
            else
            {
                // Returning here leaves the fields at their defaults, so Load creates no worker
                // for this form.
                ThisAddIn.g_log.Printf(true, String.Format("Form_OWSync: invalid caller '{0}'.", caller));
                ThisAddIn.g_buttonM2O.Enabled = true;
                ThisAddIn.g_buttonO2M.Enabled = true;
                Close();
                return;
            }
            // Cookie and crumb reach the log only through MaskSecret, so the log shows whether
            // each one is present but never its value.
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("Form_OWSync: caller='{0}', cookie='{1}', crumb='{2}'", caller, MaskSecret(szCookie), MaskSecret(szCrumb)));
            g_Account = stAccount;
            g_szCookie = szCookie;
            g_szCrumb = szCrumb;

            // The M2O view lists one result card per ADB in the table panel and hides the browser.
            if (g_nCaller == (int)OWSync.g_nMode.M2O || g_nCaller == (int)OWSync.g_nMode.M2O_DELETE)
            {
                this.Icon = Quarono.Properties.Resources.ico04;
                WebBrowser_Details.Visible = false;
                TableLayoutPanel_DetailsM2O.Visible = true;
                // stListADB must be non-null here because Count is read. For example, 5 ADBs with
                // 2 changed give g_nADBS 5 and g_nTotal 2.
                g_stListADB = stListADB;
                g_nADBS = g_stListADB.Count;
                g_nTotal = 0;
                foreach (ADB e in g_stListADB)
                {
                    if (e.ifChanged())
                    {
                        g_nTotal++;
                    }
                }
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("Form_OWSync: numChangedADB='{0}', numADB='{1}'", g_nTotal, g_nADBS));
            }
            else if (g_nCaller == (int)OWSync.g_nMode.O2M)
            {
                // O2M shows the server's HTML result in the browser, so the table view starts
                // hidden. It is revealed only when no HTML comes back.
                this.Icon = Quarono.Properties.Resources.ico03;
                WebBrowser_Details.Visible = true;
                TableLayoutPanel_DetailsM2O.Visible = false;
                // Passed as-is as the import working directory name.
                g_szM2KImportFolder = "D1@0:0";
                g_nTotal = 1;
            }

            // The icon and label both route to Info_Click, so clicking either one expands or
            // collapses the details area.
            PictureBox_Info.Image = Resources.icon10;
            this.PictureBox_Info.Click += new System.EventHandler(this.Info_Click);
            this.Label_Info.Click += new System.EventHandler(this.Info_Click);

        }

        /// <summary>
        /// Returns "" for null or empty input and "***" otherwise. A 40-character cookie and a
        /// 1-character one therefore log the same way.
        /// </summary>
        private static string MaskSecret(string szSecret)
        {
            return string.IsNullOrEmpty(szSecret) ? "" : "***";
        }

        /// <summary>
        /// Shows Panel_Details and hides the separator line, or the reverse, and swaps the label
        /// text and icon to match. The window is resized only for O2M when g_nTotal - g_nSuccess is
        /// at most 0; with one unit and one success that is 1 - 1 = 0. Collapsing caps the details
        /// at 410x155 and lets the form shrink to fit. Expanding removes the cap, sets a 452x344
        /// minimum and makes the form resizable, so the HTML result can be read. A failed O2M and
        /// all M2O runs keep their size.
        /// </summary>
        private void Info_Click(object sender, EventArgs e)
        {
            if (Panel_Details.Visible)
            {
                if (g_nCaller == (int)OWSync.g_nMode.O2M && (g_nTotal - g_nSuccess) <= 0)//O2M done window will change into small window when hide and larger when show
                {
                    Panel_Details.MaximumSize = new Size(410, 155);
                    this.MinimumSize = new Size(0, 0);
                    this.AutoSize = true;
                    this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    this.FormBorderStyle = FormBorderStyle.FixedSingle;
                }
                Panel_Details.Visible = false;
                Panel_Line.Visible = true;
                Label_Info.Text = ThisAddIn.g_rm.GetString("FORM_OWS_MORE_INFO"); //"顯示更多資訊";
                PictureBox_Info.Image = Resources.icon10;
            }
            else
            {
                Panel_Details.Visible = true;
                Panel_Line.Visible = false;
                Label_Info.Text = ThisAddIn.g_rm.GetString("FORM_OWS_HIDE_INFO"); //"隱藏更多資訊";
                PictureBox_Info.Image = Resources.icon09;
                if (g_nCaller == (int)OWSync.g_nMode.O2M && (g_nTotal - g_nSuccess) <= 0)
                {
                    // A MaximumSize of 0x0 means no maximum in WinForms, which removes the cap set
                    // when collapsing.
                    Panel_Details.MaximumSize = new Size(0, 0);
                    this.MinimumSize = new Size(452, 344);
                    this.AutoSize = false;
                    this.AutoSizeMode = AutoSizeMode.GrowOnly;
                    this.FormBorderStyle = FormBorderStyle.Sizable;
                }
            }

            // Repaints at once so the changed layout shows before the handler returns.
            this.Refresh();
        }

        /// <summary>
        /// Builds the worker for the current mode. In both modes it reports progress and supports
        /// cancellation, and the mode only decides which DoWork, ProgressChanged and
        /// RunWorkerCompleted handlers are attached.
        /// </summary>
        private void Form_OWSync_Load(object sender, EventArgs e)
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            if (g_nCaller == (int)OWSync.g_nMode.M2O || g_nCaller == (int)OWSync.g_nMode.M2O_DELETE)
            {
                ThisAddIn.g_log.Printf(true, "Form_OWSync_Load: init BW OWSync M2O.");
                g_OWSync = new BackgroundWorker();
                g_OWSync.WorkerReportsProgress = true;
                g_OWSync.WorkerSupportsCancellation = true;
                g_OWSync.DoWork += new DoWorkEventHandler(g_OWSyncM2O_DoWork);
                g_OWSync.ProgressChanged += new ProgressChangedEventHandler(g_OWSyncM2O_ProgressChanged);
                g_OWSync.RunWorkerCompleted += new RunWorkerCompletedEventHandler(g_OWSyncM2O_RunWorkerCompleted);
            }
            else if (g_nCaller == (int)OWSync.g_nMode.O2M)
            {
                ThisAddIn.g_log.Printf(true, "Form_OWSync_Load: init BW OWSync O2M.");

                g_OWSync = new BackgroundWorker();
                g_OWSync.WorkerReportsProgress = true;
                g_OWSync.WorkerSupportsCancellation = true;
                g_OWSync.DoWork += new DoWorkEventHandler(g_OWSyncO2M_DoWork);
                g_OWSync.ProgressChanged += new ProgressChangedEventHandler(g_OWSyncO2M_ProgressChanged);
                g_OWSync.RunWorkerCompleted += new RunWorkerCompletedEventHandler(g_OWSyncO2M_RunWorkerCompleted);
            }
        }

        /// <summary>
        /// Refresh paints the dialog before the labels are cleared. With no cookie, the end screen
        /// and failure cards are drawn directly on the UI thread and the worker never runs.
        /// </summary>
        private void Form_OWSync_Shown(object sender, EventArgs e)
        {
            this.Refresh();
            Label_TopText.Text = "";
            Label_BottonText.Text = "";

            if (string.IsNullOrEmpty(g_szCookie))
            {
                ThisAddIn.g_log.Printf(true, "Form_OWSync_Shown: get cookie failed.");
                UpdateUIAsCancelCookie(ThisAddIn.g_rm.GetString("FORM_OWS_MSG_ERR_SER"));
            }
            else
            {
                ThisAddIn.g_log.Printf(true, "Form_OWSync_Shown: get cookie complete, start OWSync.");
                if (g_OWSync == null) ThisAddIn.g_log.Printf(true, "Form_OWSync_Shown: null g_OWSync");
                else ThisAddIn.g_log.Printf(true, "Form_OWSync_Shown: not null g_OWSync");

                // g_OWSync is dereferenced here, so Load must have created it for this caller.
                g_OWSync.RunWorkerAsync();
            }
        }

        public void IsCleanContacts(int nClean)
        {
            g_bClean = nClean;
        }

        /// <summary>
        /// Called by the question dialog that FormClosing opens modally. FormClosing reads the
        /// value as soon as ShowDialog returns.
        /// </summary>
        public void SetStopOWSync(bool bStop)
        {
            g_bStop = bStop;
        }

        /// <summary>
        /// bClose makes FormClosing accept the close without asking.
        /// </summary>
        private void Button_Done_Click(object sender, EventArgs e)
        {
            bClose = true;
            Close();
        }

        /// <summary>
        /// With bClose false, FormClosing closes at once if the worker is idle and otherwise asks
        /// whether to stop.
        /// </summary>
        private void Button_Cancel_Click(object sender, EventArgs e)
        {
            bClose = false;
            Close();
        }

        /// <summary>
        /// The close goes ahead when Done was pressed, or when the cookie worker is absent or idle
        /// and the sync worker exists and is idle. Otherwise the close is cancelled and the user is
        /// asked. Confirming only calls CancelAsync, which sets CancellationPending; DoWork stops
        /// at its next check, RunWorkerCompleted then shows the end screen, and the form stays open
        /// until Done is pressed.
        /// </summary>
        private void Form_OWSync_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (bClose || ((g_GetCookie == null || g_GetCookie.IsBusy == false) && g_OWSync != null && g_OWSync.IsBusy == false))
            {
                e.Cancel = false;
                ThisAddIn.g_buttonM2O.Enabled = true;
                ThisAddIn.g_buttonO2M.Enabled = true;
            }
            else
            {
                e.Cancel = true;

                Form_Question question = new Form_Question(2, this);
                question.ShowDialog();
                // g_bStop is set by the question dialog through SetStopOWSync while ShowDialog
                // blocks.
                if (g_bStop)
                {
                    if (g_GetCookie != null)
                        g_GetCookie.CancelAsync();
                    if (g_OWSync != null)
                        g_OWSync.CancelAsync();
                    g_bCanceled = true;
                    // CancelAsync does not wait, so the canceling text is shown only while a
                    // worker is still running.
                    if ((g_GetCookie != null && g_GetCookie.IsBusy == true) || (g_OWSync != null && g_OWSync.IsBusy == true))
                        Label_BottonText.Text = ThisAddIn.g_rm.GetString("FORM_OWS_SYNC_CANCELING");
                }
            }
        }

        #endregion

        #region OWSync M2O

        /// <summary>
        /// Processes each changed ADB in list order. It takes the contact bytes, either already
        /// held by the ADB or exported from the server, checks for cancellation, and imports them
        /// into the Outlook folder named after the ADB through ImportData2. It then sets that ADB's
        /// save checksum from the outcome: the new checksum on success, an empty one once the
        /// import has run but failed or was cancelled, and the original one for any failure before
        /// import.
        /// </summary>
        private void g_OWSyncM2O_DoWork(object sender, DoWorkEventArgs e)
        {
            bool                            bStatus = false;
            string                          szM2KExportAddress = null;
            string                          szFolderName = null;
            byte[]                          pbtHTTPData = null;
            int[]                           nProgressPercentage = new int[2] { 0, 10 };
            int                             ADBSize = 0, nADBNum = 0, nSucTotal=0, nFailTotal = 0, nHTTPDataLen = 0;
            int                             truncate = 0;
            string                          szTopProg;
            string                          szBottomProg;
            ADB                             stADB;
            string                          szADBName;
            string                          szADBId;
            string                          szADBType;
            string                          szMDSUrl;
            int                             i;
            // Early exits report one card with a null result list and set no ADB's save checksum.
            // RunWorkerCompleted still runs and rebuilds the stored string.
            if (string.IsNullOrEmpty(g_szCookie) || g_Account == null)
            {
                ThisAddIn.g_log.Printf(true, String.Format("g_OWSyncM2O_DoWork: null cookie or account, Cookie='{0}', Account='{1}'.", MaskSecret(g_szCookie), g_Account?.ToString()));
                g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { ThisAddIn.g_rm.GetString("FORM_OWS_ERR_SYS"), ThisAddIn.g_rm.GetString("FORM_OWS_ERR_COOKIE_ACCOUNT"), null });
                return;
            }

            // A count of zero means no ADB reported a change, so there is nothing to export.
            if (g_nTotal == 0)
            {
                ThisAddIn.g_log.Printf(true, "g_OWSyncM2O_DoWork: g_stListM2KExpADBS is empty.");
                g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { ThisAddIn.g_rm.GetString("FORM_OWS_ERR_SYS"), ThisAddIn.g_rm.GetString("FORM_OWS_ERR_FOLDER"), null });
                return;
            }
            // The step is 45 / g_nTotal in integer division, and each changed ADB moves the bar two
            // steps (fetch and import). With 4 changed ADBs the step is 45 / 4 = 11, and the bar
            // starts at 10 - 11 = -1, so the first step in the loop brings it to 10. With 46 or more
            // changed ADBs the step is 0 and the bar stays at 10.
            nProgressPercentage[0] = 45 / g_nTotal;
            nProgressPercentage[1] -= nProgressPercentage[0];
            ADBSize = g_nTotal;//目前有變動ADB數
            // The same truncate value 1 goes to ImportData2 for every ADB.
            truncate = 1;
            g_nSuccess = 0;
            // i is declared outside the loop so that after a break it still points at the ADB that
            // was cancelled. The loop after this one starts just past it.
            for (i = 0; i < g_nADBS; i++)
            {
                stADB = g_stListADB[i];

                //找出需要同步的ADB
                if (!stADB.ifChanged())
                {
                    continue;
                }

                int nErrorFlag = 0;
                szADBId = stADB.getADBId();
                szADBType = stADB.getADBType();
                szADBName = stADB.getADBName();
                this.g_szSyncADBName = szADBName;

                // nADBNum counts only the changed ADBs, giving the "n of ADBSize" top text; the
                // third changed ADB out of 4 shows 3 and 4.
                nADBNum++;
                nProgressPercentage[1] += nProgressPercentage[0];

                szTopProg = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_M2O_TOP_PROG"), nADBNum, ADBSize);
                szBottomProg = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_M2O_BOTTOM_PROG_FETCH"), g_szSyncADBName);
                g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_PROGRESS, new List<object> { szTopProg, nProgressPercentage[1], szBottomProg });
                ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncM2O_DoWork: status='{0}'", szBottomProg));

                // When the ADB already holds contact bytes, they are used with getContactsLen and
                // no export request is sent. Otherwise the export URL is fetched with the cookie.
                pbtHTTPData = stADB.getContacts();
                if (pbtHTTPData == null)
                {
                    szM2KExportAddress = OWSync.getAdbExportUrl(g_Account, stADB);
                    ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncM2O_DoWork: before ComtactsExport, url='{0}', cookie='{1}'", szM2KExportAddress, MaskSecret(g_szCookie)));
                    bStatus = HWR.ContactsExport(g_OWSync, szM2KExportAddress, Constants.KEY, g_szCookie, out pbtHTTPData, out nHTTPDataLen);
                    // GetContentType sets nErrorFlag from the returned bytes. Only
                    // CE_M2K_EXPDIR_NOEXIST turns a successful request into a failure here.
                    HWR.GetContentType(pbtHTTPData, nHTTPDataLen, out nErrorFlag);
                    if ((int)Constants.ERR.CE_M2K_EXPDIR_NOEXIST == nErrorFlag) bStatus = false; //處理匯出錯誤狀況
                }
                else
                {
                    nHTTPDataLen = stADB.getContactsLen();
                    bStatus = true;
                }

                ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncM2O_DoWork: after ComtactsExport({0}), DataSize='{1}'", bStatus, nHTTPDataLen));

                // A cancel between fetch and import leaves Outlook untouched, so the original
                // checksum is kept as the save value.
                if (g_OWSync.CancellationPending)
                {
                    g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { g_szSyncADBName, ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_CANCEL"), null });
                    stADB.setSaveChkSum(stADB.getOrigChkSum());
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("g_OWSyncM2O_DoWork: cancel m2o sync, adbname='{0}', save old chksum='{1}'.", g_szSyncADBName, stADB.getOrigChkSum()));
                    break;
                }

                // When the export returned bytes, they are decoded as UTF-8, trailing NULs are
                // trimmed, and the text is quoted after the failure message; with no bytes only
                // the message is shown.
                if (bStatus == false)
                {
                    string sTransUTF8;

                    if (pbtHTTPData != null)
                    {
                        sTransUTF8 = (ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_M2KEXP") + ":'") + System.Text.Encoding.UTF8.GetString(pbtHTTPData).TrimEnd('\0') + "'";
                    }
                    else
                    {
                        //表示ContactsExport失敗，可能原因是該App無此目錄或無檔案，output null
                        sTransUTF8 = ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_M2KEXP");
                    }
                    g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { g_szSyncADBName, sTransUTF8, null });
                    // The save value stays the original checksum, so the stored checksum for this
                    // ADB does not advance.
                    stADB.setSaveChkSum(stADB.getOrigChkSum());
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("g_OWSyncM2O_DoWork: export m2k contacts failed, adbname='{0}', save old chksum='{1}'.", g_szSyncADBName, stADB.getOrigChkSum()));
                    continue;
                }

                //因為M2K的Adress Book for IMAP模式在初始狀態時data為0 len，所以如果是Mode2的情況下
                //此時會直接從/cgi-bin/adb2main_mds取出ADB Status
                if (nHTTPDataLen == 0 && (szADBType.Equals("2")))
                {
                    int                 nADBStatus = 0;
                    // Builds the status URL from the SSL-chosen scheme, the host, the CGI path and
                    // a query for page 1 of size 1 with command list and the escaped ADB id. An id
                    // containing a space, for example, is sent as %20.
                    szMDSUrl = g_Account.GetSSL() ? Constants.HTTPS : Constants.HTTP;
                    szMDSUrl += string.Format("{0}{1}?mode=ajax&pageno={2}&pagesize={3}&command={4}&workingabid={5}", g_Account.GetHost(), Constants.CGI_ADB2MAIN_MDS_PATH, 1, 1/*請求第一頁,請求頁面大小*/, "list", System.Uri.EscapeDataString(szADBId));/*workingabid*/
                    bool bGotStatus = HWR.MDS_ADB_Status(szMDSUrl, g_szCookie, out nADBStatus);
                    if (bGotStatus)
                    {
                        // Status 0 lets the import go ahead with the zero-length data. Any other
                        // status becomes this ADB's card message, and the original checksum is
                        // kept.
                        if (nADBStatus != 0)
                        {
                            g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { g_szSyncADBName, Constants.g_dicADB_ERRMSG[nADBStatus], null }); 
                            ThisAddIn.g_log.Printf(true, String.Format("g_OWSyncM2O_DoWork: ComtactsExport error({0})", nADBStatus));
                            stADB.setSaveChkSum(stADB.getOrigChkSum());
                            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("g_OWSyncM2O_DoWork: get mds adb status failed, adbname='{0}', save old chksum='{1}'.", g_szSyncADBName, stADB.getOrigChkSum()));
                            continue;
                        }
                    }
                    else
                    {
                        // If the status request itself fails, the ADB is treated like a failed
                        // export.
                        g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { g_szSyncADBName, ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_M2KEXP"), null });
                        stADB.setSaveChkSum(stADB.getOrigChkSum());
                        ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("g_OWSyncM2O_DoWork: get mds adb status failed, adbname='{0}', save old chksum='{1}'.", g_szSyncADBName, stADB.getOrigChkSum()));
                        continue;
                    }
                }

                /////////////////////////////////////
                //Export from M2K success, import to Outlook
                //Remind, truncate is deal on ImportData function
                /////////////////////////////////////
                List<String[]> listReturnResult = null;
                if (bStatus)
                {
                    // Second bar step for this ADB, so each ADB moves the bar twice: once for the
                    // fetch and once for the import.
                    nProgressPercentage[1] += nProgressPercentage[0];
                    szTopProg = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_M2O_TOP_PROG"), nADBNum, ADBSize);
                    // The count slot is left empty at first. ImportData2 fills it by reporting
                    // M2O_SET_BAR_IMPORT, which UpdateUIProgress formats together with
                    // g_szSyncADBName.
                    szBottomProg = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_M2O_BOTTOM_PROG_IMP"), "", g_szSyncADBName);
                    g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_PROGRESS, new List<object> { szTopProg, nProgressPercentage[1], szBottomProg });
                    ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncM2O_DoWork: status='{0}'", szBottomProg));

                    // The target Outlook folder is named after the ADB.
                    szFolderName = szADBName;

                    ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncM2O_DoWork: before ImportData2, workingdirname='{0}', Truncate='{1}', DataSize='{2}'", szFolderName, truncate, nHTTPDataLen));
                    bStatus = ContactsImportExport.ImportData2(
                        g_OWSync
                        , szFolderName
                        , truncate
                        , pbtHTTPData
                        , nHTTPDataLen
                        , g_Account.GetOWSyncMode()
                        , g_Account.GetImportFlag()
                        , out nSucTotal
                        , out nFailTotal
                        , out listReturnResult
                    );
                    ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncM2O_DoWork: after ImportData2({0}), TotalSuccess='{1}', TotalFail='{2}'", bStatus, nSucTotal, nFailTotal));

                    // The import has already run with truncate set, so the folder may no longer
                    // match its earlier contents. An empty save checksum is stored instead of the
                    // original, and the card still shows the counts and per-contact errors.
                    if (g_OWSync.CancellationPending)
                    {
                        g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { g_szSyncADBName, ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_CANCEL"), new List<object> { nSucTotal, nFailTotal, listReturnResult } });
                        stADB.setSaveChkSum("");
                        ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("g_OWSyncM2O_DoWork: cancel m2o sync, adbname='{0}', data deleted, save empty chksum.", g_szSyncADBName));
                        break;
                    }

                    // A false result from ImportData2 is treated like a cancel after import: empty
                    // save checksum, with the counts and errors kept for the card.
                    if (bStatus == false) //outlook problem
                    {
                        g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> {g_szSyncADBName, ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_OUTIMP"), new List<object> { nSucTotal, nFailTotal, listReturnResult }});
                        stADB.setSaveChkSum("");
                        ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("g_OWSyncM2O_DoWork: cancel m2o sync, data deleted, adbname='{0}', save empty chksum.", g_szSyncADBName));
                    }
                    else
                    {
                        // Only here does the success count grow, and the new checksum becomes the
                        // save value. An empty error message gives a card without an error label.
                        g_nSuccess++;
                        g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { g_szSyncADBName, "", new List<object> { nSucTotal, nFailTotal, listReturnResult } });
                        stADB.setSaveChkSum(stADB.getNewChkSum());
                        ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("g_OWSyncM2O_DoWork: success m2o sync, adbname='{0}', save new chksum='{1}'.", g_szSyncADBName, stADB.getNewChkSum()));
                    }
                }
            }

            // After a break, i is the cancelled ADB, which has already been reported, so ++i
            // starts at the next one. Each later changed ADB gets a cancel card and keeps its
            // original checksum. If the cancel arrives after the loop finished, i is already
            // g_nADBS and nothing runs.
            if (g_OWSync.CancellationPending)
            {
                for (++i; i < g_nADBS; i++)
                {
                    ADB e2 = g_stListADB[i];
                    if (e2.ifChanged())
                    {
                        this.g_szSyncADBName = e2.getADBName();
                        g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { g_szSyncADBName, ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_CANCEL"), null });
                        e2.setSaveChkSum(e2.getOrigChkSum());
                        ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("g_OWSyncM2O_DoWork: cancel m2o sync, adbname='{0}', save old chksum='{1}'.", g_szSyncADBName, e2.getOrigChkSum()));
                    }
                }
            }
        }

        /// <summary>
        /// Runs one O2M pass: fetch the Outlook root folder, check the tokens, export the contacts
        /// with ExportData, compose CSV text with CSV_Compose, post it with ContactsImport, then
        /// show the returned HTML and save the directory id it carries. Every failure or cancel
        /// reports SET_SYNC_RESULT with null HTML and returns, leaving g_nSuccess at 0.
        /// </summary>
        private void g_OWSyncO2M_DoWork(object sender, DoWorkEventArgs e)
        {
            string szUrl = null;
            string WorkingdirName = null;
            bool bStatus = false;
            string szComposeStatus = null;
            string szImportResult = null;
            string szTopProg;
            string szBottomProg;
            // Element 0 is the step size and element 1 is the current bar value. ExportData and
            // CSV_Compose only read them, to move the bar within the next step through
            // SET_PROGRESS2; the steps here add to element 1 itself.
            int[] nProgressPercentage = new int[2] { 30, 10 };
            List<string[]> listReturnResult = null;
            int truncate = 0;
            // The name is "Outlook" followed by a yyyyMMdd_HHmmss timestamp of the local time.
            string szCSVfileName = "Outlook" + string.Format("{0:yyyyMMdd_HHmmss}", DateTime.Now);
            Folder stRootFolder = null;

            //where m2o then o2m, but root folder is not obtain, because doesn't m2o
            ThisAddIn.g_log.Printf(true, "g_OWSyncO2M_DoWork: start sync O2M.");

            {
                // Clearing the shared root folder first makes GetRootFolder run again on every O2M
                // pass, instead of reusing a folder left by an earlier run.
                ThisAddIn.g_stRootFolder = null;
                if (ThisAddIn.g_stRootFolder == null)
                {
                    if (ThisAddIn.GetRootFolder())
                    {
                        stRootFolder = ThisAddIn.g_stRootFolder;
                    }
                    else
                    {
                        g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SYNC_RESULT, new List<object> { ThisAddIn.g_rm.GetString("FORM_OWS_ERR_SYS"), ThisAddIn.g_rm.GetString("FORM_OWS_ERR_OUTLOOK"), null });
                        return;
                    }
                }
            }

            // Unlike M2O, this path also needs the crumb, which is sent with the import request.
            if (string.IsNullOrEmpty(g_szCookie) || string.IsNullOrEmpty(g_szCrumb) || g_Account == null)
            {
                ThisAddIn.g_log.Printf(true, String.Format("g_OWSyncO2M_DoWork: null value, Cookie='{0}', Crumb='{1}', Account='{2}'", MaskSecret(g_szCookie), MaskSecret(g_szCrumb), g_Account));
                g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SYNC_RESULT, new List<object> { ThisAddIn.g_rm.GetString("Outlook_ADBName"), ThisAddIn.g_rm.GetString("FORM_OWS_ERR_COOKIE_ACCOUNT"), null });
                return;
            }

            WorkingdirName = g_szM2KImportFolder;
            truncate = 0;//不需要預先做截斷的動作，因devmode如果要刪除需要做全刪，做兩次截斷無意義。

            szTopProg = ThisAddIn.g_rm.GetString("FORM_OWS_O2M_TOP_PROG");
            szBottomProg = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_O2M_BOTTOM_PROG_FETCH"), "");
            g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_PROGRESS, new List<object> { szTopProg, nProgressPercentage[1], szBottomProg });
            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncO2M_DoWork: status='{0}'", szBottomProg));

            // The root folder is passed as both folder arguments, which is why the log prints its
            // path twice.
            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncO2M_DoWork: before ExportData, RFPath='{0}', SFPath='{1}', IMFolder='{2}'", stRootFolder.FolderPath, stRootFolder.FolderPath, szCSVfileName));
            bStatus = ContactsImportExport.ExportData(g_OWSync, nProgressPercentage, stRootFolder, stRootFolder, szCSVfileName, out listReturnResult);
            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncO2M_DoWork: after ExportData({0})", bStatus));

            if (g_OWSync.CancellationPending)
            {
                g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SYNC_RESULT, new List<object> { ThisAddIn.g_rm.GetString("Outlook_ADBName"), ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_CANCEL"), null });
                return;
            }

            if (bStatus == false)
            {
                g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SYNC_RESULT, new List<object> {ThisAddIn.g_rm.GetString("Outlook_ADBName"), ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_OUTLOOKEXP"), null});
                return;
            }

            // 10 + 30 = 40 as contacts are composed.
            nProgressPercentage[1] += nProgressPercentage[0];
            szTopProg = ThisAddIn.g_rm.GetString("FORM_OWS_O2M_TOP_PROG");
            szBottomProg = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_O2M_BOTTOM_PROG_PROCSS"), "");
            g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_PROGRESS, new List<object> { szTopProg, nProgressPercentage[1], szBottomProg });
            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncO2M_DoWork: status='{0}'", szBottomProg));

            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), "g_OWSyncO2M_DoWork: before CSV_Compose");
            // szComposeStatus carries the composed CSV text. It is logged and then posted as the
            // contacts argument of ContactsImport.
            CSV.CSV_Compose(g_OWSync, nProgressPercentage, listReturnResult, out szComposeStatus);
            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncO2M_DoWork: after CSV_Compose, CSVContacts='{0}'", szComposeStatus));

            if (g_OWSync.CancellationPending)
            {
                g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SYNC_RESULT, new List<object> { ThisAddIn.g_rm.GetString("Outlook_ADBName"), ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_CANCEL"), null });
                return;
            }

            // 40 + 30 = 70 for the upload.
            nProgressPercentage[1] += nProgressPercentage[0];
            szTopProg = ThisAddIn.g_rm.GetString("FORM_OWS_O2M_TOP_PROG");
            szBottomProg = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_O2M_BOTTOM_PROG_IMP"));
            g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_PROGRESS, new List<object> { szTopProg, nProgressPercentage[1], szBottomProg });
            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncO2M_DoWork: status='{0}'", szBottomProg));
            szUrl = OWSync.getAdbImportUrl(g_Account);
            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncO2M_DoWork: before ContactsImport, url='{0}', cookie='{1}', crumb='{2}', CSVContacts='{3}', workingdirid='{4}', truncate='{5}'", szUrl, MaskSecret(g_szCookie), MaskSecret(g_szCrumb), szComposeStatus, WorkingdirName, truncate));
            // The account's last known directory id is sent with the import. The reply may carry a
            // newer one, which is read below.
            bStatus = HWR.ContactsImport(g_OWSync, nProgressPercentage, szUrl, Constants.KEY, g_szCookie, g_szCrumb, szComposeStatus, WorkingdirName, truncate, g_Account.GetM2kDirID(), out szImportResult);
            ThisAddIn.g_log.Printf(g_Account.GetDebugMode(), String.Format("g_OWSyncO2M_DoWork: after ContactsImport({0}), Result='{1}'", bStatus, szImportResult));

            if (g_OWSync.CancellationPending)
            {
                g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SYNC_RESULT, new List<object> { ThisAddIn.g_rm.GetString("Outlook_ADBName"), ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_CANCEL"), null });
                return;
            }

            if (bStatus == false)
            {
                g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SYNC_RESULT, new List<object> {ThisAddIn.g_rm.GetString("Outlook_ADBName"), ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_M2KIMP"), null });
                return;
            }

            // With g_nTotal fixed at 1, this makes the run count as fully successful, which also
            // lets Info_Click resize the window. The HTML reply is passed as the third payload
            // item, so it is shown in the browser.
            g_nSuccess++;
            g_OWSync.ReportProgress((int)Constants.PROGRESS_MODE.SET_SYNC_RESULT, new List<object> { ThisAddIn.g_rm.GetString("Outlook_ADBName"), "", szImportResult });

            //Because we need to know the max dir id in import so that here we need to scan the dir id and compare with the known dirid.
            Match match1 = Regex.Match(szImportResult, @"<div\s*name=""m2k_outlook_sync_dirid""\s*m2kdirid=""(.*?)"".*>");
            if (match1.Success)
            {
                string szm2kDirID = match1.Groups[1].Value;
                g_Account.SetM2kDirID(szm2kDirID);
                // The new id is saved at once from the worker thread, before RunWorkerCompleted
                // runs.
                Storage.SetAccountInfo(g_Account);
            }
        }

        /// <summary>
        /// ProgressPercentage carries a PROGRESS_MODE code, not a percentage. The event is raised
        /// on the thread that called RunWorkerAsync, here the UI thread from Shown.
        /// </summary>
        private void g_OWSyncM2O_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int nMode = e.ProgressPercentage;
            List<object> listData = e.UserState as List<object>;
            UpdateUIProgress(nMode, listData);
        }

        /// <summary>
        /// Same dispatch as the M2O handler; both directions share UpdateUIProgress.
        /// </summary>
        private void g_OWSyncO2M_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int nMode = e.ProgressPercentage;
            List<object> listData = e.UserState as List<object>;
            UpdateUIProgress(nMode, listData);
        }

        /// <summary>
        /// Shows the end screen first, so the summary appears even when DoWork threw.
        /// </summary>
        private void g_OWSyncM2O_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ADB stADB;
            string szNewStrChkSum = string.Empty;

            UpdateUIEnd();
            // A sync that failed keeps the checksums it started with, so its books are synced again.
            if (e.Error != null)
            {
                ThisAddIn.g_log.Printf(true, String.Format("g_OWSyncM2O_RunWorkerCompleted: ERRMSG='{0}'", e.Error.Message));
                AddDetailsResults(ThisAddIn.g_rm.GetString("FORM_OWS_ERR_SYS"), e.Error.Message, null);
                return;
            }

            // Joins one checksum per ADB in list order: the save value for changed ADBs and the
            // original for unchanged ones. For three ADBs where only the second changed and its
            // import failed, the result is "o1;;o3", with the empty save value between the
            // separators.
            for (int i = 0; i < g_nADBS; i++)
            {
                stADB = g_stListADB[i];
                if (i != 0) szNewStrChkSum += ";";
                if (stADB.ifChanged())
                    szNewStrChkSum += stADB.getSaveChkSum();
                else
                    szNewStrChkSum += stADB.getOrigChkSum();
            }

            // The joined string replaces the account's stored checksums and is saved right away.
            g_Account.SetM2kFSChkSum(szNewStrChkSum);
            Storage.SetAccountInfo(g_Account);
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, String.Format("g_OWSyncM2O_RunWorkerCompleted: update checksum='{0}'", szNewStrChkSum));
        }

        /// <summary>
        /// No checksum or account update happens here; O2M saves its directory id inside DoWork.
        /// </summary>
        private void g_OWSyncO2M_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UpdateUIEnd();
            if (e.Error != null)
            {
                ThisAddIn.g_log.Printf(true, String.Format("g_OWSyncO2M_RunWorkerCompleted: ERRMSG='{0}'", e.Error.Message));
                AddDetailsResults(ThisAddIn.g_rm.GetString("FORM_OWS_ERR_SYS"), e.Error.Message, null);
            }
        }

        /// <summary>
        /// Dispatches a worker report by mode code and ignores a null payload. SET_PROGRESS expects
        /// [top text, bar value, bottom text], and the bar value must lie within the bar's Minimum
        /// and Maximum or the setter throws.
        /// </summary>
        private void UpdateUIProgress(int nMode, List<object> listData)
        {
            if (listData == null) return;

            if (nMode == (int)Constants.PROGRESS_MODE.SET_PROGRESS)
            {
                Label_TopText.Text = listData[0].ToString();
                ProgressBar_Progress.Value = (int)listData[1];
                Label_BottonText.Text = listData[2].ToString();
                return;
            }
            else if (nMode == (int)Constants.PROGRESS_MODE.M2O_SET_BAR_IMPORT)
            {
                Label_BottonText.Text = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_M2O_BOTTOM_PROG_IMP"), listData[0].ToString(), g_szSyncADBName);
                return;
            }
            else if (nMode == (int)Constants.PROGRESS_MODE.O2M_SET_BAR_FETCH)
            {
                Label_BottonText.Text = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_O2M_BOTTOM_PROG_FETCH"), listData[0].ToString());
                return;
            }
            else if (nMode == (int)Constants.PROGRESS_MODE.SET_PROGRESS2)
            {
                // The payload is [step, base value, fraction], and the bar gets base + step *
                // fraction truncated. For example, base 10, step 30 and fraction 0.5 give 25. The
                // fraction must be a boxed float, because unboxing any other type to float throws.
                ProgressBar_Progress.Value = ((int)listData[1]) + (int)(((int)listData[0]) * ((float)listData[2]));
                return;
            }
            else if (nMode == (int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE)
            {
                // The payload is [name, error message, result list or null]. A null list gives a
                // card with zero counts and no details link.
                string szADBName = (string)listData[0];
                string szERRMsg = (string)listData[1];
                List<object> listResult = (List<object>)listData[2];
                AddDetailsResults(szADBName, szERRMsg, listResult);
            }
            else if (nMode == (int)Constants.PROGRESS_MODE.SET_SYNC_RESULT)
            {
                string szADBName = (string)listData[0];
                string szERRMsg = (string)listData[1];
                string szHtml = (string)listData[2];

                // Inserts a base tag after every "<head>", so relative links resolve against the
                // account's host and open in a new window. HTML without that tag gets no base.
                if (szHtml != null)
                {
                    string baseurl = string.Empty;
                    string szHtmlmod = string.Empty;
                    baseurl = g_Account.GetSSL() ? Constants.HTTPS : Constants.HTTP;
                    baseurl += g_Account.GetHost();

                    szHtmlmod = Regex.Replace(szHtml, "<head>", "<head><base href=\"" + baseurl + "\" target=\"_blank\">");

                    // The two reply layouts are told apart by the "m2kv4_s" marker. Because ".*"
                    // does not cross line breaks here, each removal spans from the first match
                    // start to the last "</button>" or closing quote on the same line.
                    if (szHtml.Contains("m2kv4_s") == true)
                    {
                        szHtmlmod = Regex.Replace(szHtmlmod, "<button type=\"button\".*</button>", "");
                    }
                    else
                    {
                        //modify mds ADB layout to normal
                        szHtmlmod = Regex.Replace(szHtmlmod, "(<button name=\"Goto\".*</button>|onLoad=\".*\")", "");
                        szHtmlmod = Regex.Replace(szHtmlmod, "table width=\".*%\"", "table width=\"100%\"");
                        szHtmlmod = Regex.Replace(szHtmlmod, "\\.sylUL {", ".sylUL {white-space: nowrap;");
                    }
                    WebBrowser_Details.DocumentText = szHtmlmod;
                }
                else
                {
                    // Null HTML means the run failed, so the view switches from the browser to the
                    // table and one failure card is added.
                    WebBrowser_Details.Visible = false;
                    TableLayoutPanel_DetailsM2O.Visible = true;
                    AddDetailsResults(szADBName, szERRMsg, null);
                }
            }
        }

        /// <summary>
        /// Builds one white result card and adds it as a new row of the details table. The header
        /// shows an icon and the name, the next row shows the success count, the fail count when
        /// above 0, the error in parentheses, and a details link when there are per-contact errors.
        /// listResult must be [success count, fail count, List&lt;String[]&gt;] or null.
        /// </summary>
        private void AddDetailsResults(string szADBName, string szERRMsg, List<object> listResult)
        {
            int nSucNum = 0, nFailNum = 0;
            List<String[]> listReturnResult = null;

            if (listResult != null)
            {
                nSucNum = (int)listResult[0];
                nFailNum = (int)listResult[1];
                listReturnResult = (List<String[]>)listResult[2];
            }

            #region Create UI panel

            //外框
            Panel stPanel1 = new Panel();

            Panel stPanel2 = new Panel();
            Panel stPanel3 = new Panel();

            //通訊薄名稱和圖示
            Panel stPanel4 = new Panel();
            PictureBox stPBADBLogo = new PictureBox();
            Label stLabelADBName = new Label();

            //數量判斷和錯誤訊息
            Panel stPanel6 = new Panel();

            Label stLabelSuc = new Label();
            Label stLabelFail = new Label();
            Label stLabelM2OERRMessage = new Label();
            Label stLabelMore = new Label();

            Label stLabelDetails = new Label();

            #region panel4 : icon + id
            // The default ADB and the Outlook entry get one icon; every other ADB gets the other.
            if (szADBName.Equals(ThisAddIn.g_rm.GetString("DEFAULT_ABName")) || szADBName.Equals(ThisAddIn.g_rm.GetString("Outlook_ADBName")))
            {
                stPBADBLogo.Image = Resources.icon07; //綠色join
            }
            else
            {
                stPBADBLogo.Image = Resources.icon08; //綠色通訊錄
            }
            stPBADBLogo.Size = new Size(26, 16);
            stPBADBLogo.SizeMode = PictureBoxSizeMode.CenterImage;

            stLabelADBName.ForeColor = Color.Black;
            stLabelADBName.Font = new Font("Microsoft JhengHei", 12.0f, FontStyle.Bold);
            stLabelADBName.AutoSize = true;
            stLabelADBName.AutoEllipsis = true;
            stLabelADBName.Text = szADBName;
            stLabelADBName.TextAlign = ContentAlignment.MiddleLeft;
            this.ToolTip_Hint.SetToolTip(stLabelADBName, szADBName);

            stPanel4.Controls.Add(stLabelADBName);
            stPanel4.Controls.Add(stPBADBLogo);

            // The name may be at most as wide as the details panel minus the icon width minus 25;
            // a 400-pixel panel leaves 400 - 26 - 25 = 349. Longer names end in an ellipsis, and
            // the tooltip shows the full text.
            stLabelADBName.MaximumSize = new Size(Panel_Details.Width - stPBADBLogo.Width - 25, stLabelADBName.Height);
            stPanel4.Height = stLabelADBName.Height;

            stPBADBLogo.Dock = DockStyle.Left;
            stLabelADBName.Dock = DockStyle.Left;

            stLabelADBName.Visible = true;
            stPanel4.Visible = true;
            #endregion

            #region panel6 : content information

            stPanel6.AutoSize = false;
            int stPanelHeight = 0;

            stLabelSuc.ForeColor = Color.Gray;
            stLabelSuc.Font = new Font("Microsoft JhengHei", 9.0f);
            stLabelSuc.AutoSize = true;
            stLabelSuc.Text = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_CONT_SUC_NUM"), nSucNum); //聯絡人 0 筆;
            stLabelSuc.TextAlign = ContentAlignment.MiddleLeft;
            stLabelSuc.Visible = true;

            stPanel6.Controls.Add(stLabelSuc);
            stLabelSuc.Dock = DockStyle.Left;
            // The content row is exactly one label high. The fail, error and link labels are
            // placed side by side on that row instead of being stacked.
            stPanelHeight = stLabelSuc.Height;

            if (nFailNum > 0)
            {
                stLabelFail.ForeColor = Color.Red;
                stLabelFail.Font = new Font("Microsoft JhengHei", 9.0f);
                stLabelFail.AutoSize = true;
                stLabelFail.Text = string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_CONT_FAL_NUM"), nFailNum); //聯絡人 0 筆
                stLabelFail.TextAlign = ContentAlignment.MiddleLeft;
                stLabelFail.Height = stLabelSuc.Height;
                stLabelFail.Visible = true;
                stPanel6.Controls.Add(stLabelFail);
                // The fail label starts where the success label ends. The error label then follows
                // the fail label when there is one, and the success label otherwise.
                stLabelFail.Location = new Point(stLabelSuc.Width, stLabelSuc.Location.Y);
            }
            else
            {
                stLabelFail.Visible = false;
            }

            if (!string.IsNullOrEmpty(szERRMsg))
            {
                stLabelM2OERRMessage.ForeColor = Color.Gray;
                stLabelM2OERRMessage.Font = new Font("Microsoft JhengHei", 9.0f);
                stLabelM2OERRMessage.AutoSize = true;
                stLabelM2OERRMessage.Text = string.Format("({0})", szERRMsg);
                stLabelM2OERRMessage.TextAlign = ContentAlignment.MiddleLeft;
                stLabelM2OERRMessage.Visible = true;
                if (nFailNum > 0)
                {
                    stLabelM2OERRMessage.Location = new Point(stLabelFail.Location.X + stLabelFail.Size.Width, stLabelSuc.Location.Y);
                }
                else
                {
                    stLabelM2OERRMessage.Location = new Point(stLabelSuc.Width, stLabelSuc.Location.Y);//M2O error doesn't apper if nFail=0, so we need magin-left = stLabelSuc.Width
                }
                stPanel6.Controls.Add(stLabelM2OERRMessage);
            }
            stPanel6.Height = stPanelHeight;

            bool bIsFirstName = true;

            if (listReturnResult != null && listReturnResult.Count > 0)
            {
                stLabelMore.ForeColor = Color.DarkBlue;
                stLabelMore.Font = new Font("Microsoft JhengHei", 9.0f, FontStyle.Underline);
                stLabelMore.AutoSize = false;
                // The link is 60 pixels wide and its right edge sits 30 pixels inside the details
                // panel's width.
                stLabelMore.Size = new Size(60, stPanelHeight);
                stLabelMore.Text = ThisAddIn.g_rm.GetString("FORM_OWS_MORE_DETAILS");
                stLabelMore.TextAlign = ContentAlignment.MiddleRight;
                stLabelMore.Click += new EventHandler(stLabelMore_Click);
                stLabelMore.Location = new Point(Panel_Details.Width - stLabelMore.Width - 30, 0);
                stLabelMore.Cursor = Cursors.Hand;
                // The Tag carries this card's hidden details panel, so the click handler toggles
                // the right card without any lookup.
                stLabelMore.Tag = stPanel3;

                stLabelDetails.ForeColor = Color.Black;
                stLabelDetails.Font = new Font("Microsoft JhengHei", 9.0f);
                stLabelDetails.Name = g_szLabelDetailName;
                stLabelDetails.AutoSize = true;
                stLabelDetails.Location = new Point(20, 0);
                stLabelDetails.Visible = true;
                stLabelDetails.Text = "";
                // Each entry's first two strings fill the FAIL_DETAILS format. Every entry after
                // the first is preceded by a newline, so two entries give two lines.
                foreach (String[] stError in listReturnResult)
                {
                    if (bIsFirstName)
                    {
                        stLabelDetails.Text += string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_DETAILS"), stError[0], stError[1]);
                        bIsFirstName = false;
                    }
                    else
                    {
                        stLabelDetails.Text += string.Format("\n" + ThisAddIn.g_rm.GetString("FORM_OWS_FAIL_DETAILS"), stError[0], stError[1]);
                    }
                }

                stLabelMore.Visible = true;  
                stPanel6.Controls.Add(stLabelMore);

                stPanel3.AutoSize = true;
                stPanel3.Controls.Add(stLabelDetails);
                // The details stay hidden until the link is clicked.
                stPanel3.Visible = false;
                stPanel3.Name = g_szPanelDetailName;           
            }
            else
            {
                stLabelMore.Visible = false;
            }

            stPanel6.Visible = true;
            #endregion

            stPanel2.AutoSize = true;
            stPanel2.Controls.Add(stPanel4);
            stPanel2.Controls.Add(stPanel6);
            stPanel2.Visible = true;

            stPanel4.Dock = DockStyle.Top;
            stPanel6.Dock = DockStyle.Bottom;

            stPanel1.BackColor = Color.White;
            stPanel1.AutoScroll = false;
            stPanel1.AutoSize = true;
            stPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            stPanel1.Controls.Add(stPanel2);
            // The details panel is added only when there are per-contact errors; otherwise it is
            // created but never placed.
            if (listReturnResult != null && listReturnResult.Count > 0)
            {
                stPanel1.Controls.Add(stPanel3);
            }

            stPanel2.Dock = DockStyle.Top;
            if (listReturnResult != null && listReturnResult.Count > 0)
            {
                stPanel3.Dock = DockStyle.Bottom;
            }

            // When the next index reaches the number of row styles, one auto-size row is added and
            // RowCount is kept equal to it. Every card after the designer's rows therefore gets
            // its own row.
            if (this.g_nDetailsADBNum >= this.TableLayoutPanel_DetailsM2O.RowStyles.Count)
            {
                TableLayoutPanel_DetailsM2O.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                TableLayoutPanel_DetailsM2O.RowCount = TableLayoutPanel_DetailsM2O.RowStyles.Count;
            }
            TableLayoutPanel_DetailsM2O.Controls.Add(stPanel1, 0, this.g_nDetailsADBNum);
            stPanel1.Dock = DockStyle.Top;

            this.g_nDetailsADBNum++;
            #endregion
        }

        /// <summary>
        /// Toggles the panel stored in the link's Tag and swaps the link text. This handler is
        /// attached only in AddDetailsResults, where the sender is always a Label whose Tag is a
        /// Panel.
        /// </summary>
        private void stLabelMore_Click(object sender, EventArgs e)
        {
            Label clickLabel = sender as Label;
            Panel clickPanel = clickLabel.Tag as Panel;
            if (clickPanel.Visible)
            {
                clickPanel.Visible = false;
                clickLabel.Text = ThisAddIn.g_rm.GetString("FORM_OWS_MORE_DETAILS");
                
            }
            else
            {
                clickPanel.Visible = true;
                clickLabel.Text = ThisAddIn.g_rm.GetString("FORM_OWS_HIDE_DETAILS");
            }
        }

        /// <summary>
        /// Replaces the progress view with the final summary and switches Cancel to Done. For M2O
        /// with a total of 4 and 3 successes, the text is the success part, "，", then the fail part
        /// with 1, ending in "。", with the alert icon. A total of 0 shows only the fail part with
        /// 0, also with the alert icon.
        /// </summary>
        private void UpdateUIEnd()
        {
            Label_TopText.Text = ThisAddIn.g_rm.GetString("FORM_OWS_END");
            string szBottomProg = "";

            if (g_nCaller == (int)OWSync.g_nMode.M2O || g_nCaller == (int)OWSync.g_nMode.M2O_DELETE)
            {
                Panel_Res.Visible = true;

                if (g_nSuccess > 0) szBottomProg += string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_M2O_SUC_NUM"), g_nSuccess);
                if ((g_nTotal - g_nSuccess) > 0 || g_nTotal == 0)
                {
                    PictureBox_Res.Image = Resources.icon_alert;
                    if (!szBottomProg.Equals("")) szBottomProg += "，";
                    szBottomProg += string.Format(ThisAddIn.g_rm.GetString("FORM_OWS_M2O_FAL_NUM") , (g_nTotal - g_nSuccess));
                }
                else
                {
                    PictureBox_Res.Image = Resources.icon_success;
                }
                szBottomProg += "。";
            }
            else if (g_nCaller == (int)OWSync.g_nMode.O2M)
            {
                // O2M has one unit, so the outcome depends only on whether g_nSuccess is above 0.
                Panel_Res.Visible = true;
                if (g_nSuccess > 0)
                {
                    szBottomProg = ThisAddIn.g_rm.GetString("FORM_OWS_O2M_SUC") + "。";
                    PictureBox_Res.Image = Resources.icon_success;
                }
                else
                {
                    szBottomProg = ThisAddIn.g_rm.GetString("FORM_OWS_O2M_FAL") + "。";
                    PictureBox_Res.Image = Resources.icon_alert;
                }

            }
            Label_BottonText.Text = szBottomProg;
            Label_BottonText.TextAlign = ContentAlignment.TopLeft;
            // Each call adds the extra heights again. Here it runs once per form, because
            // UpdateUIAsCancelCookie is used only when the worker never started.
            TableLayoutPanel_Main.RowStyles[0].Height += 13;
            Panel_BottomText.Height += 12;
            TableLayoutPanel_Main.RowStyles[1].Height = 0;
            Panel_Progress.Visible = false;

            Panel_Info.Visible = true;

            Button_Cancel.Visible = false;
            Button_Done.Visible = true;
            this.Refresh();
        }

        /// <summary>
        /// Draws the end screen, then reports the cookie error as if the worker had: one card for
        /// each changed ADB in M2O, or one O2M result with null HTML, which switches to the table
        /// view. It calls UpdateUIProgress directly, since it already runs on the UI thread.
        /// </summary>
        private void UpdateUIAsCancelCookie(String szErrMsg)
        {
            string szADBName = "";

            UpdateUIEnd();

            if (g_nCaller == (int)OWSync.g_nMode.M2O || g_nCaller == (int)OWSync.g_nMode.M2O_DELETE)
            {
                for (int i = 0; i < g_nADBS; i++)
                {
                    ADB stADB = g_stListADB[i];
                    if (stADB.ifChanged())
                    {
                        szADBName = stADB.getADBName();
                        this.g_szSyncADBName = szADBName;
                        UpdateUIProgress((int)Constants.PROGRESS_MODE.SET_SUCCESS_ADB_MESSAGE, new List<object> { szADBName, szErrMsg, null });
                    }
                }
            }
            else if (g_nCaller == (int)OWSync.g_nMode.O2M)
            {
                UpdateUIProgress((int)Constants.PROGRESS_MODE.SET_SYNC_RESULT, new List<object> { ThisAddIn.g_rm.GetString("Outlook_ADBName"), szErrMsg, null });
            }
        }

        #endregion
    }
}
