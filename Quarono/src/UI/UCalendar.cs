/*
 * Hosts a calendar web page from the configured server inside a WebView2 form. On load, the
 * WebView2 core is set up with a script manager first. Then the stored account is read and passed
 * to XLib.M2KV7.sLogin. The returned key is stored as a cookie for the host, and the view
 * navigates to cal_main. If sLogin returns null, a message is shown, m_next2setting becomes 1 and
 * the form closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Policy;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using static Quarono.ThisAddIn;
using Newtonsoft.Json;
using System.Reflection;
using Application = Microsoft.Office.Interop.Outlook.Application;
using System.Security.Cryptography.X509Certificates;


using Quarono.XLib;


namespace Quarono.UI
{
    public class UCalendar : UWebVw2Base
    {

        const string HTTP = "http://";
        const string CGI = "/cgi-bin/";
        const string HTTPS = "https://";
        const string CGI_LOGIN = "login";
        const string CGI_LOGIN_PATH = "/cgi-bin/login";

        const string COOKIE_KEY = "key";

        /// <summary>
        /// Stays 0 unless login fails, when it is set to 1 just before Close, so it can be read
        /// after the form has closed.
        /// </summary>
        public int m_next2setting = 0;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button uBn1;
        private System.Windows.Forms.Label uTV;


        public UCalendar()
        {
            InitializeComponent();
            Init();
            Text = ThisAddIn.g_rm.GetString("FORM_TEXT_CALENDAR");
            Icon = Properties.Resources.icon_setting;

        }

        private void UWV2LoadCont()
        {
            string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ThisAddIn.g_log.Printf(g_bDebugMode, "Ver:" + ver);

            var url = "*";

            string host=null;

            string name=null;
            string pwd = null;

            Boolean ssl = false;

            var acct = Storage.GetAccountInfo(); //<今の設定

            host = acct.GetHost();
            name = Crypt.Decrypt(acct.GetName());
            pwd = Crypt.Decrypt(acct.GetData());
            var lang = ThisAddIn.GetLangString(acct.GetLangIndex());
            ssl = acct.GetSSL();

            url = (ssl ? HTTPS : HTTP) + host + "/cgi-bin/cal/cal_main";
            g_log.Printf(g_bDebugMode, ("UWebBase_Navigate:" + url));


            // Updated only after the Printf calls above, so those calls use the previous global
            // debug setting.
            g_bDebugMode = acct.GetDebugMode();

            string _key = XLib.M2KV7.sLogin(host, ssl, name, pwd);
            if (_key == null)
            {
                g_log.Printf(true, "Fail:Lib.M2KV7.sLogin()");

                // Invoke runs the message box and Close on the form's UI thread. The return after
                // it skips the cookie and the navigation.
                this.Invoke((MethodInvoker)delegate ()
                {
                    System.Windows.Forms.MessageBox.Show("連線失敗(->設定)");
                    m_next2setting = 1;
                    Close();
                });
                return;
            }

            // The cookie is scoped to the host and path "/", and it is added before Source is set
            // so that the request to cal_main carries it.
            var cookie = uWV2.CoreWebView2.CookieManager.CreateCookie(COOKIE_KEY, _key, host, "/");

            uWV2.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
            uWV2.Source = new System.Uri(url);
        }

        /// <summary>
        /// Hides the base Init, runs it, then hooks Load.
        /// </summary>
        public new void Init()
        { 
            base.Init();
            Load += UCalendar_Load;
        }

        private async void UCalendar_Load(object sender, EventArgs e)
        { 
            // The await must finish before UWV2LoadCont, which uses
            // uWV2.CoreWebView2.CookieManager.
            ScriptManagerWV2_Base ms = new ScriptManagerWV2_Setting(this, uWV2);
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
            this.uWV2.Size = new System.Drawing.Size(1280, 768);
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
            // UCalendar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1280, 768);
            this.Controls.Add(this.uWV2);
            this.Name = "USetting";
            this.Text = "USetting";
            ((System.ComponentModel.ISupportInitialize)(this.uWV2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
