/*
 * Lets the user pick entries from a list fetched from the server and writes the choice back to the
 * parent UI.USetting form. Shown copies the parent's current field values into the account, gets a
 * cookie and crumb through Auth, and starts g_BWGetADBS. Its DoWork requests the adb2tree2 CGI,
 * reads the JSON carried in the CDATA under /Infos/Info and keeps adbTree.rgAdbooks.
 * RunWorkerCompleted then turns each entry into a checkbox row, pre-checking the IDs found in the
 * parent's saved string. g_szStatus carries any error across these steps, with empty meaning
 * success, and Done joins the checked rows' tags with ';' and passes them to SetADBS.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml;

namespace Quarono
{
    public partial class Form_ChooseContacts : Form
    {
        private const string HTTP = "http://";
        private const string HTTPS = "https://";
        private const string CGI = "/cgi-bin/";
        private const string CGI_LOGIN = "login";
        /// <summary>
        /// Query part of the list request; DoWork appends "&amp;lang=" and ThisAddIn.g_szLangPara
        /// after it.
        /// </summary>
        private const string CGI_ADB2TREE2 = "adb2tree2?command=getsub&showallab=1";
        private const string USERID = "USERID";
        private const string PASSWD = "PASSWD";

        /// <summary>
        /// ID given to entries whose ID comes back empty, so they can be matched and saved like any
        /// other entry.
        /// </summary>
        private string g_szDefaultABID;
        private string g_szDefaultABName;
        /// <summary>
        /// Row index for the next checkbox in TableLayoutPanel_ListADBS; it is raised only after a
        /// row is actually added.
        /// </summary>
        private int g_nCheckboxNum;

        /// <summary>
        /// Empty means no error so far. Shown, DoWork and its catch write a localized message here,
        /// and the completed handler shows it in Label_Msg instead of the list.
        /// </summary>
        private string g_szStatus;

        //Cookie, Crumb from login
        private string g_szCookie;
        private string g_szCrumb;

        private UI.USetting g_parent_setting;
        private Account g_Account;

        private BackgroundWorker g_BWGetADBS;
        /// <summary>
        /// Each inner list is read by index: [0] ID, [1] type, where "0" picks icon07 and anything
        /// else icon08, and [2] display name. It stays null unless DoWork parses a reply.
        /// </summary>
        private List<List<string>> g_stM2KADBS;

        private int g_nMaxCBWidth;
        /// <summary>
        /// Number of checked rows, kept by stCheckBox_CheckedChanged; Button_Done is enabled only
        /// while it is above zero.
        /// </summary>
        private int g_nCheckedCount;

        /// <summary>
        /// Without a settings form there is nothing to edit, so this overload logs and calls Close;
        /// InitializeComponent is not run here.
        /// </summary>
        public Form_ChooseContacts()
        {
            g_szDefaultABID = "";
            g_szDefaultABName = ThisAddIn.g_rm.GetString("DEFAULT_ABName");

            g_szStatus = string.Empty;

            ThisAddIn.g_log.Printf(true, "Form_ChooseContacts: no arguments 'form_setting'.");
            Close();
        }

        public Form_ChooseContacts(UI.USetting form_setting)
        {
            g_szDefaultABID = "";
            g_szDefaultABName = ThisAddIn.g_rm.GetString("DEFAULT_ABName");

            g_szStatus = string.Empty;

            InitializeComponent();

            g_parent_setting = form_setting;

            // Starting account read from storage; Shown overwrites its fields with the parent
            // form's current values before any request.
            g_Account = Storage.GetAccountInfo();
        }

        private void Form_ChooseContacts_Load(object sender, EventArgs e)
        {
            // Done stays off until the list is built and either a saved selection exists or a box
            // is checked.
            Button_Done.Enabled = false;

            PictureBox_Wait.Image = Properties.Resources.ajax_loader;
            PictureBox_Error.Image = Properties.Resources.alertIcon2;

            // Created here so that Shown, which runs after Load, can start it.
            g_BWGetADBS = new BackgroundWorker();
            g_BWGetADBS.DoWork += g_BWGetADBS_DoWork;
            g_BWGetADBS.RunWorkerCompleted += g_BWGetADBS_RunWorkerCompleted;
            g_BWGetADBS.WorkerSupportsCancellation = true;

            TableLayoutPanel_ListADBS.Select();
            // Gives focus back to the list each time the pointer enters it.
            TableLayoutPanel_ListADBS.MouseEnter += TableLayoutPanel_ListADBS_MouseEnter;
        }

        private void TableLayoutPanel_ListADBS_MouseEnter(object sender, EventArgs e)
        {
            TableLayoutPanel_ListADBS.Select();
        }

        private void Form_ChooseContacts_Shown(object sender, EventArgs e)
        {
            Label_Msg.Visible = true;
            PictureBox_Wait.Visible = true;

            // Values come from the parent form as currently typed, so a request uses them even if
            // they have not been saved. Name and data are stored through Crypt.Encrypt.
            g_Account.SetLoginHost(g_parent_setting.GetHostText());
            g_Account.SetUDBHost(g_parent_setting.GetUDBHostText());
            g_Account.SetName(Crypt.Encrypt(g_parent_setting.GetNameText()));
            g_Account.SetData(Crypt.Encrypt(g_parent_setting.GetDataText()));
            g_Account.SetSSL(g_parent_setting.GetSSLChecked());
            g_Account.SetDebugMode(g_parent_setting.GetDebugMode());


            bool res = false;
            // The second call, with mode MANUAL, runs only when the first, with mode AUTO, fails.
            // Both write into the same cookie and crumb fields.
            res = Auth.GetM2KCookie(g_Account, (int)Auth.g_nMode.AUTO, out g_szCookie, out g_szCrumb);
            if (!res)
            {
                res = Auth.GetM2KCookie(g_Account, (int)Auth.g_nMode.MANUAL, out g_szCookie, out g_szCrumb);
            }

            // The worker is still started after a failed login: DoWork sees the status and
            // returns, and the completed handler shows the message.
            if (!res)
            {
                g_szStatus = ThisAddIn.g_rm.GetString("MSG_ERR_SER_DATA");
            }

            g_BWGetADBS.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a pool thread and touches no controls; it hands its results to the completed
        /// handler through g_szStatus and g_stM2KADBS.
        /// </summary>
        private void g_BWGetADBS_DoWork(object sender, DoWorkEventArgs e)
        {
            // check g_szStatus
            if (!g_szStatus.Equals(string.Empty))
            {
                return;
            }

            string szUrl = string.Empty;
            string szResRootXmlpath = "/Infos/Info";
            string host = string.Empty;
            bool bSSL = false;

            host = g_Account.GetHost();
            bSSL = g_Account.GetSSL();

            // The URL is the scheme picked by the SSL flag, then the host, "/cgi-bin/", the
            // adb2tree2 query and the lang parameter.
            szUrl += bSSL ? HTTPS : HTTP;
            szUrl += host + CGI + CGI_ADB2TREE2;
            szUrl += "&lang=" + ThisAddIn.g_szLangPara;

            //get xml res root childs
            try
            {
                // clear g_szStatus
                g_szStatus = string.Empty;

                byte[] bXmlData;
                int nLength;

                //get xml data
                if (!HWR.GetResponse(szUrl, g_szCookie, out g_szStatus, out bXmlData, out nLength))
                {
                    ThisAddIn.g_log.Printf(true, string.Format("g_BWGetADBS_DoWork: get xml response failed.({0})", g_szStatus));
                    return;
                }

                // This reader only detects the encoding declared by the reply; the bytes are then
                // decoded with it and loaded as text into xmlDoc.
                XmlTextReader xmlreader = new XmlTextReader(new MemoryStream(bXmlData, 0, nLength));
                xmlreader.MoveToContent();
                System.Text.Encoding encoding = xmlreader.Encoding;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(encoding.GetString(bXmlData, 0, nLength));

                //Get childs
                XmlNode xml_child = xmlDoc.DocumentElement.SelectSingleNode(szResRootXmlpath).ChildNodes[0];

                //parse childs
                if (xml_child is XmlCDataSection)
                {
                    // Reached only when /Infos/Info exists and its first child is CDATA. A missing
                    // path throws into the catch, and a missing or other child goes to the else
                    // branch; both end with MSG_ERR_SER_DATA.
                    string szJson = (xml_child as XmlCDataSection).Value;
                    var stM2KJson = new JavaScriptSerializer();
                    adbTree stM2KADBS = stM2KJson.Deserialize<adbTree>(szJson);

                    g_stM2KADBS = stM2KADBS.rgAdbooks;
                }
                else { g_szStatus = ThisAddIn.g_rm.GetString("MSG_ERR_SER_DATA"); }
            }
            catch (Exception ex)
            {
                // A message already set by HWR.GetResponse is kept; only an empty status is
                // replaced with the generic one.
                if (g_szStatus.Equals(string.Empty))
                {
                    g_szStatus = ThisAddIn.g_rm.GetString("MSG_ERR_SER_DATA");
                }
                ThisAddIn.g_log.Printf(true, string.Format("g_BWGetADBS_DoWork: ERRMSG='{0}'", ex.Message));
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork. A non-empty status or a missing list shows the error
        /// icon and message in place of the wait image and adds no rows.
        /// </summary>
        private void g_BWGetADBS_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string szInputADBS = null;

            List<string[]> lstInputADBS = new List<string[]>();

            bool bSaved;

            if (!g_szStatus.Equals(string.Empty) || g_stM2KADBS == null)
            {
                // show the error in place of the wait image
                PictureBox_Wait.Visible = false;
                PictureBox_Error.Visible = true;

                Label_Msg.Text = g_szStatus;
                PictureBox_Wait.Image = Properties.Resources.alertIcon2;

                g_nMaxCBWidth = Panel_Msg.Width;
                return;
            }

            TableLayoutPanel_ListADBS.Visible = true;

            // The saved string is ';'-separated entries of "ID,type,name", the form Button_Done
            // builds from checkbox tags; only the ID part is compared below. "a,1,A;b,0,B" gives
            // two arrays with IDs "a" and "b".
            szInputADBS = g_parent_setting.GetADBS();

            foreach (string szTmpADB in szInputADBS.Split(';'))
            {
                lstInputADBS.Add(szTmpADB.Split(','));
            }

            // Later check changes recompute this from g_nCheckedCount.
            if (string.IsNullOrEmpty(szInputADBS))
            {
                Button_Done.Enabled = false;
            }
            else
            {
                Button_Done.Enabled = true;
            }

            // Row 0 gets the same fixed 29-pixel height that CreateCheckbox gives the rows it
            // adds.
            TableLayoutPanel_ListADBS.RowStyles[0] = new RowStyle(SizeType.Absolute, 29.0f);

            //main list process
            foreach (List<string> List_M2KADB in g_stM2KADBS)
            {
                // Null entries are passed over and take no row.
                if (List_M2KADB == null)
                {
                    continue;
                }

                bSaved = false;

                string szADBName;
                // With the full-name setting and a non-zero type, the text after the first '@' in
                // the ID is appended. ID "id@dom" with name "Staff" gives "Staff (dom)". A trailing
                // '@' gives "(System)", and no '@' at all gives "()".
                if (g_Account.GetFullADBName() && !List_M2KADB[1].Equals("0"))
                {
                    string szDomainName = "";
                    Match domainMatch = Regex.Match(List_M2KADB[0], "@(.*)$");
                    if (domainMatch.Success)
                    {
                        szDomainName = domainMatch.Groups[1].Value;
                        if (szDomainName.Equals(""))
                        {
                            szDomainName = "System";
                        }
                    }
                    szADBName = string.Format("{0} ({1})", List_M2KADB[2], szDomainName);
                }
                else
                {
                    szADBName = List_M2KADB[2];
                }

                // Matching runs only when a selection was saved; otherwise every entry is added
                // unchecked below.
                if (!string.IsNullOrEmpty(szInputADBS))
                {

                    //Global Address Book (empty ABID) is shown under g_szDefaultABID and g_szDefaultABName
                    if (List_M2KADB[0].Equals(string.Empty))
                    {
                        // The rewrite comes before matching so that a saved entry stored under
                        // g_szDefaultABID matches it. szADBName was built earlier, so the label
                        // keeps the server's name while the tag uses the rewritten ID.
                        List_M2KADB[0] = g_szDefaultABID;
                        List_M2KADB[2] = g_szDefaultABName;
                    }

                    foreach (string[] lstInputADB in lstInputADBS)
                    {
                        // The first saved ID that matches adds the row checked and stops the
                        // search. An entry matching none is added unchecked below, so each entry
                        // gets one row.
                        if (lstInputADB[0] == List_M2KADB[0])
                        {
                            CreateCheckbox(List_M2KADB[0], List_M2KADB[1], szADBName, true);
                            bSaved = true;
                            break;
                        }
                    }
                }

                if (!bSaved)
                {
                    CreateCheckbox(List_M2KADB[0], List_M2KADB[1], szADBName, false);
                }
            }

        }

        //gererate CheckBox Function
        private void CreateCheckbox(string szABID, string szABType, string szABName, bool bChecked)
        {
            // Adds one row, a Panel holding a CheckBox, at row g_nCheckboxNum of
            // TableLayoutPanel_ListADBS.
            CheckBox stCheckBox = new CheckBox();
            Panel stPanel = new Panel();

            int nWidth;

            // When both ID and name are empty, the default ID and name are used instead.
            if (szABID.Equals(string.Empty) && szABName.Equals(string.Empty))
            {
                szABID = g_szDefaultABID;
                szABName = g_szDefaultABName;
            }

            // A null ID or an empty name is logged and no row is added, leaving g_nCheckboxNum
            // unchanged.
            if (szABID == null || string.IsNullOrEmpty(szABName))
            {
                ThisAddIn.g_log.Printf(true, string.Format("CreateCheckbox: ERROR Param, abid='{0}', abname='{1}', checked={2}", szABID, szABName, bChecked));
                return;
            }

            stCheckBox.AutoSize = true;
            stCheckBox.Text = " " + szABName;
            // Button_Done joins these tags with ';', and the completed handler later splits them
            // on ';' and ','. The name here is the displayed one, so "id@dom,1,Staff (dom)" keeps
            // its domain suffix.
            stCheckBox.Tag = string.Format("{0},{1},{2}", szABID, szABType, szABName);
            stCheckBox.FlatStyle = FlatStyle.Standard;
            stCheckBox.Font = new Font("Microsoft JhengHei", 9.75f);
            stCheckBox.Location = new Point(6, 0);
            stCheckBox.Visible = true;

            if (szABType.Equals("0"))
            {
                stCheckBox.Image = Properties.Resources.icon07;
            }
            else
            {
                stCheckBox.Image = Properties.Resources.icon08;
            }

            stCheckBox.TextImageRelation = TextImageRelation.ImageBeforeText;
            stCheckBox.FlatStyle = FlatStyle.Standard;
            stCheckBox.CheckedChanged += stCheckBox_CheckedChanged;
            stCheckBox.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            stCheckBox.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;

            stPanel.AutoSize = false;
            stPanel.Controls.Add(stCheckBox);
            stPanel.Cursor = Cursors.Hand;

            // The width is measured while AutoSize is on, then AutoSize is turned off so the
            // height can be fixed at 26 with the width kept. The panel adds 30 pixels to that
            // width.
            nWidth = stCheckBox.Width;
            stCheckBox.AutoSize = false;
            stCheckBox.Height = 26;
            stCheckBox.Width = nWidth;
            stCheckBox.CheckedChanged += stCheckBox_CheckedChanged;

            stPanel.Height = stCheckBox.Height;
            stPanel.Width = nWidth + 30;
            stPanel.Click += stPanel_Click;

            // Row styles grow one at a time as the index reaches their count, each with the
            // 29-pixel height used for row 0.
            if (g_nCheckboxNum >= TableLayoutPanel_ListADBS.RowStyles.Count)
            {
                TableLayoutPanel_ListADBS.RowStyles.Add(new RowStyle(SizeType.Absolute, 29.0f));
                TableLayoutPanel_ListADBS.RowCount = TableLayoutPanel_ListADBS.RowStyles.Count;
            }

            TableLayoutPanel_ListADBS.Controls.Add(stPanel, 0, g_nCheckboxNum);

            stPanel.Dock = DockStyle.Top;
            // Checked is set only after the panel is in place, because CheckedChanged colours the
            // parent. Checking raises the event and counts the row; false raises nothing, since a
            // new box starts unchecked.
            stCheckBox.Checked = bChecked;

            g_nCheckboxNum++;

        }

        /// <summary>
        /// Makes the whole row clickable: a click on the panel flips the checkbox inside it, which
        /// then runs stCheckBox_CheckedChanged. A panel whose first child is not a CheckBox is
        /// ignored.
        /// </summary>
        private void stPanel_Click(object sender, EventArgs e)
        {
            Panel stPanel = sender as Panel;

            if (!(stPanel.Controls[0] is CheckBox))
            {
                return;
            }

            CheckBox stCheckBox = (stPanel.Controls[0]) as CheckBox;
            stCheckBox.Checked = !stCheckBox.Checked;
        }

        // check checkbox for save tag
        private void stCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checked rows get a Bisque background and unchecked ones white.
            CheckBox stCheckBox = sender as CheckBox;
            if (stCheckBox.Checked)
            {
                stCheckBox.Parent.BackColor = System.Drawing.Color.Bisque;
                g_nCheckedCount += 1;
            }
            else
            {
                stCheckBox.Parent.BackColor = System.Drawing.Color.White;
                g_nCheckedCount -= 1;
            }

            if (0 < g_nCheckedCount)
            {
                Button_Done.Enabled = true;
            }
            else
            {
                Button_Done.Enabled = false;
            }
        }

        /// <summary>
        /// Closes without calling SetADBS, so the parent's saved selection stays as it was.
        /// </summary>
        private void Button_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Walks the rows top to bottom; each cell holds the panel from CreateCheckbox, and the
        /// panel's first child is the checkbox. Two checked rows give "tagA;tagB", and none checked
        /// gives an empty string.
        /// </summary>
        private void Button_Done_Click(object sender, EventArgs e)
        {
            String szADBS = string.Empty;

            // get all rows
            for (int i = 0; i < TableLayoutPanel_ListADBS.RowCount; i++)
            {
                //defind Control be a objecy
                Control.ControlCollection stControls = TableLayoutPanel_ListADBS.GetControlFromPosition(0, i)?.Controls;
				
                Control stControl = null;

                //just 1 object; a row without a control is passed over
                if (stControls != null && 0 < stControls.Count)
                {
                    stControl = stControls[0];

                    //check object type
                    if (stControl is CheckBox)
                    {
                        CheckBox stCheckBox = stControl as CheckBox;
                        if (stCheckBox.Checked)
                        {
                            // gen result string
                            if (szADBS.Equals(string.Empty))
                            {
                                szADBS += string.Format("{0}", stCheckBox.Tag.ToString());
                            }
                            else
                            {
                                szADBS += string.Format(";{0}", stCheckBox.Tag.ToString());
                            }

                        }
                    }
                }
            }
            
            // Passed to the parent even when empty.
            g_parent_setting.SetADBS(szADBS);

            Close();
        }
    }
}
