/*
 * The About dialog is laid out in code by InitializeComponent. The constructor then sets the
 * caption from the resource key B_ABOUT_CAPT and the label from assembly metadata.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Quarono
{
    /// <summary>
    /// The About box: the product's name and version, and OK.
    /// </summary>
    public class Form_About : Form
    {
        private Label Label_Product;
        private Button Button_OK;

        public Form_About()
        {
            InitializeComponent();
            Text = ThisAddIn.g_rm.GetString("B_ABOUT_CAPT");
            Assembly asm = Assembly.GetExecutingAssembly();
            // The label reads the product name, a space, then the assembly's four-part version; a
            // missing AssemblyProductAttribute would make this line throw.
            Label_Product.Text = asm.GetCustomAttribute<AssemblyProductAttribute>().Product + " " + asm.GetName().Version;
        }

        private void InitializeComponent()
        {
            this.Label_Product = new Label();
            this.Button_OK = new Button();
            this.SuspendLayout();
            // 
            // Label_Product
            // 
            this.Label_Product.AutoSize = true;
            this.Label_Product.Location = new Point(24, 24);
            this.Label_Product.Name = "Label_Product";
            // 
            // Button_OK
            // 
            this.Button_OK.DialogResult = DialogResult.OK;
            this.Button_OK.Location = new Point(180, 70);
            this.Button_OK.Name = "Button_OK";
            this.Button_OK.Size = new Size(80, 26);
            this.Button_OK.Text = "OK";
            // 
            // Form_About
            // 
            this.AcceptButton = this.Button_OK;
            this.ClientSize = new Size(280, 110);
            this.Controls.Add(this.Label_Product);
            this.Controls.Add(this.Button_OK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_About";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
