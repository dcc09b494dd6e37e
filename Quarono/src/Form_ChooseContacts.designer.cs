namespace Quarono
{
    partial class Form_ChooseContacts
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_ChooseContacts));
            this.Button_Cancel = new System.Windows.Forms.Button();
            this.Button_Done = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.TableLayoutPanel_Main = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.Panel_Msg = new System.Windows.Forms.Panel();
            this.TableLayoutPanel_ListADBS = new System.Windows.Forms.TableLayoutPanel();
            this.Label_Msg = new System.Windows.Forms.Label();
            this.PictureBox_Error = new System.Windows.Forms.PictureBox();
            this.PictureBox_Wait = new System.Windows.Forms.PictureBox();
            this.TableLayoutPanel_Main.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.Panel_Msg.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox_Error)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox_Wait)).BeginInit();
            this.SuspendLayout();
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
            this.Button_Done.Name = "Button_Done";
            this.Button_Done.UseVisualStyleBackColor = true;
            this.Button_Done.Click += new System.EventHandler(this.Button_Done_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // TableLayoutPanel_Main
            // 
            resources.ApplyResources(this.TableLayoutPanel_Main, "TableLayoutPanel_Main");
            this.TableLayoutPanel_Main.Controls.Add(this.panel1, 1, 2);
            this.TableLayoutPanel_Main.Controls.Add(this.panel2, 1, 0);
            this.TableLayoutPanel_Main.Controls.Add(this.panel3, 1, 1);
            this.TableLayoutPanel_Main.Name = "TableLayoutPanel_Main";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.Button_Done);
            this.panel1.Controls.Add(this.Button_Cancel);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label1);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // panel3
            // 
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.Panel_Msg);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // Panel_Msg
            // 
            this.Panel_Msg.BackColor = System.Drawing.Color.White;
            this.Panel_Msg.Controls.Add(this.TableLayoutPanel_ListADBS);
            this.Panel_Msg.Controls.Add(this.Label_Msg);
            this.Panel_Msg.Controls.Add(this.PictureBox_Error);
            this.Panel_Msg.Controls.Add(this.PictureBox_Wait);
            resources.ApplyResources(this.Panel_Msg, "Panel_Msg");
            this.Panel_Msg.Name = "Panel_Msg";
            // 
            // TableLayoutPanel_ListADBS
            // 
            resources.ApplyResources(this.TableLayoutPanel_ListADBS, "TableLayoutPanel_ListADBS");
            this.TableLayoutPanel_ListADBS.BackColor = System.Drawing.Color.White;
            this.TableLayoutPanel_ListADBS.Name = "TableLayoutPanel_ListADBS";
            // 
            // Label_Msg
            // 
            resources.ApplyResources(this.Label_Msg, "Label_Msg");
            this.Label_Msg.Name = "Label_Msg";
            // 
            // PictureBox_Error
            // 
            resources.ApplyResources(this.PictureBox_Error, "PictureBox_Error");
            this.PictureBox_Error.Name = "PictureBox_Error";
            this.PictureBox_Error.TabStop = false;
            // 
            // PictureBox_Wait
            // 
            resources.ApplyResources(this.PictureBox_Wait, "PictureBox_Wait");
            this.PictureBox_Wait.Name = "PictureBox_Wait";
            this.PictureBox_Wait.TabStop = false;
            // 
            // Form_ChooseContacts
            // 
            this.AcceptButton = this.Button_Done;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(228)))), ((int)(((byte)(203)))));
            this.CancelButton = this.Button_Cancel;
            this.Controls.Add(this.TableLayoutPanel_Main);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_ChooseContacts";
            this.Load += new System.EventHandler(this.Form_ChooseContacts_Load);
            this.Shown += new System.EventHandler(this.Form_ChooseContacts_Shown);
            this.TableLayoutPanel_Main.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.Panel_Msg.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox_Error)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox_Wait)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button Button_Cancel;
        private System.Windows.Forms.Button Button_Done;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TableLayoutPanel TableLayoutPanel_Main;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel Panel_Msg;
        private System.Windows.Forms.PictureBox PictureBox_Error;
        private System.Windows.Forms.Label Label_Msg;
        private System.Windows.Forms.PictureBox PictureBox_Wait;
        private System.Windows.Forms.TableLayoutPanel TableLayoutPanel_ListADBS;
        private System.Windows.Forms.Panel panel3;
    }
}
