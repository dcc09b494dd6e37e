namespace Quarono
{
    partial class Form_OWSync
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_OWSync));
            this.ToolTip_Hint = new System.Windows.Forms.ToolTip(this.components);
            this.Panel_Details = new System.Windows.Forms.Panel();
            this.WebBrowser_Details = new System.Windows.Forms.WebBrowser();
            this.TableLayoutPanel_DetailsM2O = new System.Windows.Forms.TableLayoutPanel();
            this.TableLayoutPanel_Main = new System.Windows.Forms.TableLayoutPanel();
            this.Panel_BottomText = new System.Windows.Forms.Panel();
            this.Label_BottonText = new System.Windows.Forms.Label();
            this.Panel_Res = new System.Windows.Forms.Panel();
            this.PictureBox_Res = new System.Windows.Forms.PictureBox();
            this.Panel_Line = new System.Windows.Forms.Panel();
            this.Panel_TopText = new System.Windows.Forms.Panel();
            this.Label_TopText = new System.Windows.Forms.Label();
            this.Panel_Progress = new System.Windows.Forms.Panel();
            this.ProgressBar_Progress = new System.Windows.Forms.ProgressBar();
            this.Panel_Bottom = new System.Windows.Forms.Panel();
            this.Button_Cancel = new System.Windows.Forms.Button();
            this.Button_Done = new System.Windows.Forms.Button();
            this.Panel_Info = new System.Windows.Forms.Panel();
            this.Label_Info = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.PictureBox_Info = new System.Windows.Forms.PictureBox();
            this.Panel_Details.SuspendLayout();
            this.TableLayoutPanel_Main.SuspendLayout();
            this.Panel_BottomText.SuspendLayout();
            this.Panel_Res.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox_Res)).BeginInit();
            this.Panel_TopText.SuspendLayout();
            this.Panel_Progress.SuspendLayout();
            this.Panel_Bottom.SuspendLayout();
            this.Panel_Info.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox_Info)).BeginInit();
            this.SuspendLayout();
            // 
            // Panel_Details
            // 
            resources.ApplyResources(this.Panel_Details, "Panel_Details");
            this.Panel_Details.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(228)))), ((int)(((byte)(203)))));
            this.Panel_Details.Controls.Add(this.WebBrowser_Details);
            this.Panel_Details.Controls.Add(this.TableLayoutPanel_DetailsM2O);
            this.Panel_Details.Name = "Panel_Details";
            // 
            // WebBrowser_Details
            // 
            this.WebBrowser_Details.AllowNavigation = false;
            this.WebBrowser_Details.AllowWebBrowserDrop = false;
            resources.ApplyResources(this.WebBrowser_Details, "WebBrowser_Details");
            this.WebBrowser_Details.IsWebBrowserContextMenuEnabled = false;
            this.WebBrowser_Details.Name = "WebBrowser_Details";
            this.WebBrowser_Details.WebBrowserShortcutsEnabled = false;
            // 
            // TableLayoutPanel_DetailsM2O
            // 
            resources.ApplyResources(this.TableLayoutPanel_DetailsM2O, "TableLayoutPanel_DetailsM2O");
            this.TableLayoutPanel_DetailsM2O.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(228)))), ((int)(((byte)(203)))));
            this.TableLayoutPanel_DetailsM2O.Name = "TableLayoutPanel_DetailsM2O";
            // 
            // TableLayoutPanel_Main
            // 
            resources.ApplyResources(this.TableLayoutPanel_Main, "TableLayoutPanel_Main");
            this.TableLayoutPanel_Main.Controls.Add(this.Panel_BottomText, 1, 2);
            this.TableLayoutPanel_Main.Controls.Add(this.Panel_TopText, 1, 0);
            this.TableLayoutPanel_Main.Controls.Add(this.Panel_Progress, 1, 1);
            this.TableLayoutPanel_Main.Controls.Add(this.Panel_Bottom, 1, 4);
            this.TableLayoutPanel_Main.Controls.Add(this.Panel_Details, 1, 3);
            this.TableLayoutPanel_Main.Name = "TableLayoutPanel_Main";
            // 
            // Panel_BottomText
            // 
            this.Panel_BottomText.Controls.Add(this.Label_BottonText);
            this.Panel_BottomText.Controls.Add(this.Panel_Res);
            this.Panel_BottomText.Controls.Add(this.Panel_Line);
            resources.ApplyResources(this.Panel_BottomText, "Panel_BottomText");
            this.Panel_BottomText.Name = "Panel_BottomText";
            // 
            // Label_BottonText
            // 
            this.Label_BottonText.AutoEllipsis = true;
            this.Label_BottonText.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(228)))), ((int)(((byte)(203)))));
            resources.ApplyResources(this.Label_BottonText, "Label_BottonText");
            this.Label_BottonText.Name = "Label_BottonText";
            // 
            // Panel_Res
            // 
            this.Panel_Res.Controls.Add(this.PictureBox_Res);
            resources.ApplyResources(this.Panel_Res, "Panel_Res");
            this.Panel_Res.Name = "Panel_Res";
            // 
            // PictureBox_Res
            // 
            resources.ApplyResources(this.PictureBox_Res, "PictureBox_Res");
            this.PictureBox_Res.Name = "PictureBox_Res";
            this.PictureBox_Res.TabStop = false;
            // 
            // Panel_Line
            // 
            this.Panel_Line.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(196)))), ((int)(((byte)(189)))), ((int)(((byte)(161)))));
            resources.ApplyResources(this.Panel_Line, "Panel_Line");
            this.Panel_Line.Name = "Panel_Line";
            // 
            // Panel_TopText
            // 
            resources.ApplyResources(this.Panel_TopText, "Panel_TopText");
            this.Panel_TopText.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(228)))), ((int)(((byte)(203)))));
            this.Panel_TopText.Controls.Add(this.Label_TopText);
            this.Panel_TopText.Name = "Panel_TopText";
            // 
            // Label_TopText
            // 
            resources.ApplyResources(this.Label_TopText, "Label_TopText");
            this.Label_TopText.Name = "Label_TopText";
            // 
            // Panel_Progress
            // 
            resources.ApplyResources(this.Panel_Progress, "Panel_Progress");
            this.Panel_Progress.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(228)))), ((int)(((byte)(203)))));
            this.Panel_Progress.Controls.Add(this.ProgressBar_Progress);
            this.Panel_Progress.Name = "Panel_Progress";
            // 
            // ProgressBar_Progress
            // 
            resources.ApplyResources(this.ProgressBar_Progress, "ProgressBar_Progress");
            this.ProgressBar_Progress.ForeColor = System.Drawing.Color.Black;
            this.ProgressBar_Progress.Name = "ProgressBar_Progress";
            // 
            // Panel_Bottom
            // 
            this.Panel_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(228)))), ((int)(((byte)(203)))));
            this.Panel_Bottom.Controls.Add(this.Button_Cancel);
            this.Panel_Bottom.Controls.Add(this.Button_Done);
            this.Panel_Bottom.Controls.Add(this.Panel_Info);
            resources.ApplyResources(this.Panel_Bottom, "Panel_Bottom");
            this.Panel_Bottom.Name = "Panel_Bottom";
            // 
            // Button_Cancel
            // 
            resources.ApplyResources(this.Button_Cancel, "Button_Cancel");
            this.Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Button_Cancel.Name = "Button_Cancel";
            this.Button_Cancel.UseVisualStyleBackColor = true;
            this.Button_Cancel.Click += new System.EventHandler(this.Button_Cancel_Click);
            // 
            // Button_Done
            // 
            resources.ApplyResources(this.Button_Done, "Button_Done");
            this.Button_Done.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Button_Done.Name = "Button_Done";
            this.Button_Done.UseVisualStyleBackColor = true;
            this.Button_Done.Click += new System.EventHandler(this.Button_Done_Click);
            // 
            // Panel_Info
            // 
            resources.ApplyResources(this.Panel_Info, "Panel_Info");
            this.Panel_Info.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(228)))), ((int)(((byte)(203)))));
            this.Panel_Info.Controls.Add(this.Label_Info);
            this.Panel_Info.Controls.Add(this.panel1);
            this.Panel_Info.Cursor = System.Windows.Forms.Cursors.Default;
            this.Panel_Info.Name = "Panel_Info";
            this.Panel_Info.Tag = "more";
            // 
            // Label_Info
            // 
            this.Label_Info.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.Label_Info, "Label_Info");
            this.Label_Info.Name = "Label_Info";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.PictureBox_Info);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // PictureBox_Info
            // 
            this.PictureBox_Info.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.PictureBox_Info, "PictureBox_Info");
            this.PictureBox_Info.Image = global::Quarono.Properties.Resources.icon10;
            this.PictureBox_Info.InitialImage = global::Quarono.Properties.Resources.icon10;
            this.PictureBox_Info.Name = "PictureBox_Info";
            this.PictureBox_Info.TabStop = false;
            // 
            // Form_OWSync
            // 
            this.AcceptButton = this.Button_Done;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(228)))), ((int)(((byte)(203)))));
            this.CancelButton = this.Button_Cancel;
            this.Controls.Add(this.TableLayoutPanel_Main);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_OWSync";
            this.Load += new System.EventHandler(this.Form_OWSync_Load);
            this.Shown += new System.EventHandler(this.Form_OWSync_Shown);
            this.Panel_Details.ResumeLayout(false);
            this.Panel_Details.PerformLayout();
            this.TableLayoutPanel_Main.ResumeLayout(false);
            this.TableLayoutPanel_Main.PerformLayout();
            this.Panel_BottomText.ResumeLayout(false);
            this.Panel_Res.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox_Res)).EndInit();
            this.Panel_TopText.ResumeLayout(false);
            this.Panel_TopText.PerformLayout();
            this.Panel_Progress.ResumeLayout(false);
            this.Panel_Bottom.ResumeLayout(false);
            this.Panel_Info.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox_Info)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolTip ToolTip_Hint;
        private System.Windows.Forms.Panel Panel_Details;
        private System.Windows.Forms.TableLayoutPanel TableLayoutPanel_DetailsM2O;
        private System.Windows.Forms.WebBrowser WebBrowser_Details;
        private System.Windows.Forms.TableLayoutPanel TableLayoutPanel_Main;
        private System.Windows.Forms.Panel Panel_Progress;
        private System.Windows.Forms.Panel Panel_TopText;
        private System.Windows.Forms.ProgressBar ProgressBar_Progress;
        private System.Windows.Forms.Panel Panel_Line;
        private System.Windows.Forms.Panel Panel_BottomText;
        private System.Windows.Forms.Label Label_TopText;
        private System.Windows.Forms.Panel Panel_Bottom;
        private System.Windows.Forms.Button Button_Cancel;
        private System.Windows.Forms.Button Button_Done;
        private System.Windows.Forms.Panel Panel_Info;
        private System.Windows.Forms.Label Label_Info;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox PictureBox_Info;
        private System.Windows.Forms.Panel Panel_Res;
        private System.Windows.Forms.PictureBox PictureBox_Res;
        private System.Windows.Forms.Label Label_BottonText;
    }
}
