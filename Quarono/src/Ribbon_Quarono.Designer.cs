namespace Quarono
{
    partial class Ribbon_Quarono : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        internal Microsoft.Office.Tools.Ribbon.RibbonTab Quarono;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup Contacts;
        internal Microsoft.Office.Tools.Ribbon.RibbonBox box1;
        internal Microsoft.Office.Tools.Ribbon.RibbonSeparator separator1;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton Button_Contacts;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton Button_Calendar;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton Button_Setting;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton Button_About;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Ribbon_Quarono));
            this.Quarono = this.Factory.CreateRibbonTab();
            this.Contacts = this.Factory.CreateRibbonGroup();
            this.box1 = this.Factory.CreateRibbonBox();
            this.separator1 = this.Factory.CreateRibbonSeparator();
            this.Button_Contacts = this.Factory.CreateRibbonButton();
            this.Button_Calendar = this.Factory.CreateRibbonButton();
            this.Button_Setting = this.Factory.CreateRibbonButton();
            this.Button_About = this.Factory.CreateRibbonButton();
            this.Quarono.SuspendLayout();
            this.Contacts.SuspendLayout();
            this.box1.SuspendLayout();
            // 
            // Quarono
            // 
            this.Quarono.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.Quarono.Groups.Add(this.Contacts);
            resources.ApplyResources(this.Quarono, "Quarono");
            this.Quarono.Name = "Quarono";
            // 
            // Contacts
            // 
            this.Contacts.Items.Add(this.box1);
            this.Contacts.Items.Add(this.separator1);
            this.Contacts.Items.Add(this.Button_Setting);
            this.Contacts.Items.Add(this.Button_About);
            resources.ApplyResources(this.Contacts, "Contacts");
            this.Contacts.Name = "Contacts";
            // 
            // box1
            // 
            this.box1.Items.Add(this.Button_Contacts);
            this.box1.Items.Add(this.Button_Calendar);
            this.box1.Name = "box1";
            // 
            // separator1
            // 
            this.separator1.Name = "separator1";
            // 
            // Button_Contacts
            // 
            this.Button_Contacts.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            resources.ApplyResources(this.Button_Contacts, "Button_Contacts");
            this.Button_Contacts.Name = "Button_Contacts";
            this.Button_Contacts.ShowImage = true;
            this.Button_Contacts.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Button_Contacts_Click);
            // 
            // Button_Calendar
            // 
            this.Button_Calendar.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            resources.ApplyResources(this.Button_Calendar, "Button_Calendar");
            this.Button_Calendar.Name = "Button_Calendar";
            this.Button_Calendar.ShowImage = true;
            this.Button_Calendar.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Button_Calendar_Click);
            // 
            // Button_Setting
            // 
            resources.ApplyResources(this.Button_Setting, "Button_Setting");
            this.Button_Setting.Name = "Button_Setting";
            this.Button_Setting.ShowImage = true;
            this.Button_Setting.ShowLabel = false;
            this.Button_Setting.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Button_Setting_Click);
            // 
            // Button_About
            // 
            this.Button_About.Image = global::Quarono.Properties.Resources.favicon;
            resources.ApplyResources(this.Button_About, "Button_About");
            this.Button_About.Name = "Button_About";
            this.Button_About.ShowImage = true;
            this.Button_About.ShowLabel = false;
            this.Button_About.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.Button_About_Click);
            // 
            // Ribbon_Quarono
            // 
            this.Name = "Ribbon_Quarono";
            this.RibbonType = "Microsoft.Outlook.Mail.Compose";
            this.Tabs.Add(this.Quarono);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.Ribbon_Quarono_Load);
            this.Quarono.ResumeLayout(false);
            this.Quarono.PerformLayout();
            this.Contacts.ResumeLayout(false);
            this.Contacts.PerformLayout();
            this.box1.ResumeLayout(false);
            this.box1.PerformLayout();

        }

        #endregion
    }

    partial class ThisRibbonCollection
    {
        internal Ribbon_Quarono Ribbon_Quarono
        {
            get { return this.GetRibbon<Ribbon_Quarono>(); }
        }
    }
}
