#region Usings

using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.ComponentModel;

#endregion

namespace Quarono
{
    public partial class Form_GetM2kCookie
    {	
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private WebBrowser2 webBrowser;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_GetM2kCookie));
            this.webBrowser = new WebBrowser2();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            resources.ApplyResources(this.webBrowser, "webBrowser");
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.NavigateError += new WebBrowserNavigateErrorEventHandler(this.webBrowser_NavigateError);
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            // 
            // Form_GetM2kCookie
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser);
            this.Name = "Form_GetM2kCookie";
            this.Load += new System.EventHandler(this.Form_GetM2kCookie_Load);
            this.Shown += new System.EventHandler(this.Form_GetM2kCookie_Shown);
            this.ResumeLayout(false);
        }
    }
}
