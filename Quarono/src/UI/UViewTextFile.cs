/*
 * Dialog that shows a text file in a multiline box, with the path in a status label and a button
 * that deletes the log. The file is read when the form loads, not in the constructor, so m_path,
 * which is set after Init, is in place by then.
 */
using System;
using System.Drawing; using System.Data; using System.Text; 
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

namespace Quarono.UI
{
	public class UViewTextFile : Form
	{
		string m_path;
		public UViewTextFile(string path)
		{
			InitializeComponent();
			Init();
			Text = ThisAddIn.g_rm.GetString("FORM_TEXT_LOGFILE");
			m_path = path;
			Icon = Quarono.Properties.Resources.icon_setting;
		}
		
		void LoadTextFile()
		{
			try {
				ThisAddIn.g_log.Printf(true, "mShown");
				string s;
				if( File.Exists( m_path ))
				{
					// FileShare.ReadWrite lets the file be read while another writer still holds
					// it open.
					var fs = new FileStream(m_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					StreamReader sr = new StreamReader(fs, Encoding.UTF8);
					try { s  = sr.ReadToEnd(); }
					finally { fs.Close(); }
				}
				else
				{
					s = "";
				}
				uSts.Text = m_path;
				// Text longer than 65500 characters is cut to its first 65500 plus ".....".
				if( s.Length > 65500 )
				{
					s = s.Substring(0, 65500) + ".....";
				}
				uTxtContent.Text = s;
			} catch (Exception x) {
				// The view says why the log can't be shown.
				uSts.Text = m_path + ": " + x.Message;
			}
		}

		public void Init()
		{
			this.Load += new EventHandler(mU_Load);
		}
		private void mU_Load(object sender, EventArgs e)
		{
			LoadTextFile();
		}
		private void uBn1_Click(object sender, EventArgs e)
		{
			// Log_Delete returns 0 on success; any other value is shown as the error code.
			int R = ThisAddIn.g_log.Log_Delete();
			if( R==0)
			{
				uTxtContent.Text = "";
				MessageBox.Show("已清除");
			}
			else{
				MessageBox.Show("Err="+R.ToString());
			}
		}

	#region Windows Form Designer generated code
	IContainer components;
	Label uSts;
	TableLayoutPanel tableLayoutPanel1;
	Button uBn1;
	TextBox uTxtContent;
	void InitializeComponent()
	{
		this.uBn1 =  new    Button();
		this.uSts =  new     Label();
		this.tableLayoutPanel1 = new TableLayoutPanel();
		this.uTxtContent=new TextBox();
		this.tableLayoutPanel1.SuspendLayout();
		this.SuspendLayout();

		// 
		// uBn1
		this.uBn1.AutoSize = true;
		this.uBn1.Dock = DockStyle.Right;
		this.uBn1.Font = new System.Drawing.Font("PMingLiU", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
		this.uBn1.Location = new System.Drawing.Point(810, 4);
		this.uBn1.Margin = new Padding(3, 4, 3, 4);
		this.uBn1.Name = "uBn1";
		this.uBn1.Size = new Size(87, 30);
		this.uBn1.TabIndex = 1;
		this.uBn1.Text = "清除";
		this.uBn1.UseVisualStyleBackColor = true;
		this.uBn1.Click += new System.EventHandler(this.uBn1_Click);
		// 
		// uSts
		this.uSts.Anchor = AnchorStyles.Left;
		this.uSts.AutoSize = true;
		this.uSts.Location = new System.Drawing.Point(3, 10);

		this.uSts.Name = "uSts";
		this.uSts.Size = new Size(50, 18);
		this.uSts.TabIndex = 2;
		this.uSts.Text = "label1";
		// 
		// tableLayoutPanel1
		// 
		this.tableLayoutPanel1.AutoSize = true;
		this.tableLayoutPanel1.ColumnCount = 2;
		this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
		this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanel1.Controls.Add(this.uBn1, 0, 0);
		this.tableLayoutPanel1.Controls.Add(this.uSts, 0, 0);
		this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 502);
		this.tableLayoutPanel1.Name = "tableLayoutPanel1";
		this.tableLayoutPanel1.RowCount = 1;
		this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
		this.tableLayoutPanel1.Size = new Size(900, 38);
		this.tableLayoutPanel1.TabIndex = 4;
		// 
		// uTxtContent
		// 
		this.uTxtContent.Dock = DockStyle.Fill;
		this.uTxtContent.Location = new System.Drawing.Point(0, 0);
		this.uTxtContent.Multiline = true;
		this.uTxtContent.Name = "uTxtContent";
		this.uTxtContent.ScrollBars = ScrollBars.Both;
		this.uTxtContent.Size = new Size(900, 502);
		this.uTxtContent.TabIndex = 5;
		// 
		// UViewTextFile
		this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(900, 540);
		this.Controls.Add(this.uTxtContent);
		this.Controls.Add(this.tableLayoutPanel1);
		this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
		this.Name = "UViewTextFile";
		this.Text = "UViewFile";
		this.tableLayoutPanel1.ResumeLayout(false);
		this.tableLayoutPanel1.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#endregion
	}
}
