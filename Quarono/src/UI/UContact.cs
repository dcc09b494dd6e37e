/*
 * Hosts the contacts pages in a WebView2 control that fills the window. The constructor builds the
 * controls, then Init hooks Load. On Load the base class starts CoreWebView2 with a
 * ScriptManagerWV2_Contact bound to this form and uWV2, and after that the folder m_WebBaseDir2 is
 * mapped to a virtual host and the home page is opened. goSetting closes the window with
 * m_next2setting raised to 1.
 */
using System;
using System.ComponentModel;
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


namespace Quarono.UI
{
    /// <summary>
    /// Contacts window showing bundled pages from m_WebBaseDir2 through a virtual host name.
    /// </summary>
    public class UContact : UWebVw2Base
    {


        /// <summary>
        /// 0 unless goSetting ran, in which case it is 1 by the time the window has closed.
        /// </summary>
        public int m_next2setting = 0;

        /// <summary>
        /// Becomes true only after CoreWebView2 is ready and the host is mapped.
        /// </summary>
        Boolean bWV2Init = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button uBn1;
        private System.Windows.Forms.Label uTV;

        public UContact()
        {
            // Must come first because it creates uWV2, which Init and the Load handler both use.
            InitializeComponent();
            Init();
            Icon = Properties.Resources.icon_contacts;
            Text = ThisAddIn.g_rm.GetString("FORM_TEXT_CONTACTS");
        }

        /// <summary>
        /// Polls every 100 ms until bWV2Init is set. Load sets the flag on the UI thread and the
        /// loop then calls Invoke, so this must run on another thread.
        /// </summary>
        private void tInitShow()
        {
            while (bWV2Init == false)
            {
                if (true)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(5000);
                this.Invoke((MethodInvoker)delegate ()
                {
                    uWV2.Source = new Uri("http://www.google.com/");
                });

            }
        }

        async void mShown(object sender, EventArgs e)
        {
            this.uWV2.Update();
            this.uWV2.Invalidate();
            this.uWV2.Update();
            this.uWV2.Invalidate();
        }
        /// <summary>
        /// Marks the close as a move to settings, the same flag UCalendar sets on a failed sign-in.
        /// </summary>
        public void goSetting()
        {
            // Set before Close so the value is already 1 while the closing events that Close
            // raises are handled.
            m_next2setting = 1;
            Close();
        }

        /// <summary>
        /// Hides rather than overrides the base Init. The constructor binds to this version, which
        /// runs base.Init and then hooks Load, while a call through a UWebVw2Base reference would
        /// skip the Load hook.
        /// </summary>
        public new void Init()
        {
            base.Init();
            Load += UContact_Load;
        }


        async void UContact_Load(object sender, EventArgs e)
        {
            ScriptManagerWV2_Base ms = new ScriptManagerWV2_Contact(this, uWV2);

            // Load returns to the message loop here, and the lines below resume on the UI thread
            // once initialization finishes.
            await InitializeCoreWebView2Async(ms);
            // Needs CoreWebView2, which exists only after the await. DenyCors serves the files to
            // pages but refuses cross-origin fetches.
            uWV2.CoreWebView2.SetVirtualHostNameToFolderMapping(
                "contacts.m2kplugin",
                m_WebBaseDir2,
                Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.DenyCors);

            bWV2Init = true;
            // Resolves to U/ContactDir/Home.htm under m_WebBaseDir2.
            uWV2.Source = new Uri("http://contacts.m2kplugin/U/ContactDir/Home.htm");
        }

        private void uBn1_Click(object sender, EventArgs e)
        {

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
        /// Only uWV2 is added to Controls, so it fills the 1280x768 client area.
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
            this.uWV2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.uWV2.MinimumSize = new System.Drawing.Size(22, 24);
            this.uWV2.Name = "uWV2";
            this.uWV2.Size = new System.Drawing.Size(1280, 768);
            this.uWV2.TabIndex = 0;
            this.uWV2.ZoomFactor = 1D;
            // 
            // uBn1
            // 
            this.uBn1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.uBn1.Location = new System.Drawing.Point(0, 512);
            this.uBn1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.uBn1.Name = "uBn1";
            this.uBn1.Size = new System.Drawing.Size(900, 28);
            this.uBn1.TabIndex = 1;
            this.uBn1.Text = "button1";
            this.uBn1.UseVisualStyleBackColor = true;
            this.uBn1.Click += new System.EventHandler(this.uBn1_Click);
            // 
            // uTV
            // 
            this.uTV.AutoSize = true;
            this.uTV.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.uTV.Location = new System.Drawing.Point(0, 494);
            this.uTV.Name = "uTV";
            this.uTV.Size = new System.Drawing.Size(50, 18);
            this.uTV.TabIndex = 2;
            this.uTV.Text = "label1";
            // 
            // UContact
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1280, 768);
            this.Controls.Add(this.uWV2);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "UContact";
            this.Text = "USetting";
            ((System.ComponentModel.ISupportInitialize)(this.uWV2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
