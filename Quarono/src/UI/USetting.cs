/*
 * Hosts the settings page in a WebView2 control and exposes the stored account to callers. Load
 * starts CoreWebView2 with a ScriptManagerWV2_Setting bound to this form and uWV2. Only after that
 * await does UWV2LoadCont map m_WebBaseDir2 to a virtual host and open the page. The getters read
 * the inherited m_Account, decrypting the name and data fields, and SetADBS writes one value back
 * to it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Policy;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using static Quarono.ThisAddIn;
using Newtonsoft.Json;
using Application = Microsoft.Office.Interop.Outlook.Application;
using System.Security.Cryptography.X509Certificates;


namespace Quarono.UI
{
    /// <summary>
    /// Settings window showing a bundled page from m_WebBaseDir2.
    /// </summary>
    public class USetting : UWebVw2Base
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button uBn1;
        private System.Windows.Forms.Label uTV;

        public USetting()
        {
            // Creates uWV2 before Init and the Load handler touch it.
            InitializeComponent();
            Init();
            Text = ThisAddIn.g_rm.GetString("FORM_TEXT_SETTING");
            Icon = Properties.Resources.icon_setting;

        }

        /// <summary>
        /// Call only after CoreWebView2 initialization has completed.
        /// </summary>
        private void UWV2LoadCont()
        {
            // Same folder as contacts under a different host name, so each window has its own
            // origin.
            uWV2.CoreWebView2.SetVirtualHostNameToFolderMapping(
                "setting.m2kplugin",
                m_WebBaseDir2,
                Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.DenyCors);
            // Resolves to U/Setting/Home.htm under m_WebBaseDir2.
            uWV2.Source = new Uri("http://setting.m2kplugin/U/Setting/Home.htm");
        }

        /// <summary>
        /// Hides the base Init, and like the other windows it runs base.Init and then hooks Load.
        /// </summary>
        public new void Init()
        { 
            base.Init();
            Load += USetting_Load;
        }

        private async void USetting_Load(object sender, EventArgs e)
        { 
            ScriptManagerWV2_Base ms = new ScriptManagerWV2_Setting(this, uWV2);
            // Load returns here and UWV2LoadCont runs later on the UI thread, which keeps the call
            // after initialization as its summary requires.
            await InitializeCoreWebView2Async(ms);
            UWV2LoadCont();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only uWV2 is added to Controls, so it fills the 800x450 client area.
        /// </summary>
        private void InitializeComponent()
        {
            this.uWV2 = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.uBn1 = new System.Windows.Forms.Button();
            this.uTV = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.uWV2)).BeginInit();
            this.SuspendLayout();
            // 
            // uWV2
            // 
            this.uWV2.AllowExternalDrop = true;
            this.uWV2.CreationProperties = null;
            this.uWV2.DefaultBackgroundColor = System.Drawing.Color.White;
            this.uWV2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uWV2.Location = new System.Drawing.Point(0, 0);
            this.uWV2.MinimumSize = new System.Drawing.Size(20, 20);
            this.uWV2.Name = "uWV2";
            this.uWV2.Size = new System.Drawing.Size(800, 450);
            this.uWV2.TabIndex = 0;
            this.uWV2.ZoomFactor = 1D;
            // 
            // uBn1
            // 
            this.uBn1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.uBn1.Location = new System.Drawing.Point(0, 427);
            this.uBn1.Name = "uBn1";
            this.uBn1.Size = new System.Drawing.Size(800, 23);
            this.uBn1.TabIndex = 1;
            this.uBn1.Text = "button1";
            this.uBn1.UseVisualStyleBackColor = true;
            // 
            // uTV
            // 
            this.uTV.AutoSize = true;
            this.uTV.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.uTV.Location = new System.Drawing.Point(0, 412);
            this.uTV.Name = "uTV";
            this.uTV.Size = new System.Drawing.Size(41, 15);
            this.uTV.TabIndex = 2;
            this.uTV.Text = "label1";
            // 
            // USetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.uWV2);
            this.Name = "USetting";
            this.Text = "USetting";
            ((System.ComponentModel.ISupportInitialize)(this.uWV2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // The account as the older settings screens (Form_ChooseContacts) read and set it.
        public string GetHostText()
        {
            // Returns the login host from GetLoginHost, not the GetHost value that UCalendar signs
            // in with.
            return m_Account.GetLoginHost();
        }
        public string GetUDBHostText()
        {
            return m_Account.GetUDBHost();
        }
        public string GetNameText()
        {
            // Name and data are stored encrypted, and these getters return them decrypted by
            // Crypt.Decrypt.
            return Crypt.Decrypt(m_Account.GetName());
        }
        public string GetDataText()
        {
            return Crypt.Decrypt(m_Account.GetData());
        }
        public bool GetSSLChecked()
        {
            return m_Account.GetSSL();
        }
        public bool GetDebugMode()
        {
            return m_Account.GetDebugMode();
        }
        public string GetADBS()
        {
            return m_Account.GetADBS();
        }
        public void SetADBS(string szADBS)
        {
            m_Account.SetADBS(szADBS);
        }
    }
}
