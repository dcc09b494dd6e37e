namespace Quarono
{
    partial class Form_Question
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Question));
            this.Button_No = new System.Windows.Forms.Button();
            this.Button_Yes = new System.Windows.Forms.Button();
            this.Label_Question = new System.Windows.Forms.Label();
            this.Button_Done = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Button_No
            // 
            resources.ApplyResources(this.Button_No, "Button_No");
            this.Button_No.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Button_No.Name = "Button_No";
            this.Button_No.UseVisualStyleBackColor = true;
            this.Button_No.Click += new System.EventHandler(this.Button_No_Click);
            // 
            // Button_Yes
            // 
            resources.ApplyResources(this.Button_Yes, "Button_Yes");
            this.Button_Yes.Name = "Button_Yes";
            this.Button_Yes.UseVisualStyleBackColor = true;
            this.Button_Yes.Click += new System.EventHandler(this.Button_Yes_Click);
            // 
            // Label_Question
            // 
            resources.ApplyResources(this.Label_Question, "Label_Question");
            this.Label_Question.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.Label_Question.Name = "Label_Question";
            // 
            // Button_Done
            // 
            resources.ApplyResources(this.Button_Done, "Button_Done");
            this.Button_Done.Name = "Button_Done";
            this.Button_Done.UseVisualStyleBackColor = true;
            this.Button_Done.Click += new System.EventHandler(this.Button_Done_Click);
            // 
            // Form_Question
            // 
            this.AcceptButton = this.Button_Yes;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(233, 228, 203);
            this.CancelButton = this.Button_No;
            this.Controls.Add(this.Button_Done);
            this.Controls.Add(this.Label_Question);
            this.Controls.Add(this.Button_No);
            this.Controls.Add(this.Button_Yes);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_Question";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button Button_No;
        private System.Windows.Forms.Button Button_Yes;
        private System.Windows.Forms.Label Label_Question;
        private System.Windows.Forms.Button Button_Done;
    }
}
