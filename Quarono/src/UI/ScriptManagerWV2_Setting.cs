/*
 * Extends the script host object with the settings page. ReadSetting hands the stored account to
 * the page as JSON, with the user name and password decrypted. SaveSetting takes the same JSON
 * shape back, encrypts the credentials, fills the remaining Account fields with fixed values and
 * stores the result. The JSON classes after it define the property names the page and the native
 * side exchange.
 */
using System;

using Newtonsoft.Json;
using System.Windows.Forms;

namespace Quarono.UI
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class ScriptManagerWV2_Setting: ScriptManagerWV2_Base
	{
		public ScriptManagerWV2_Setting(UWebVw2Base vForm, Microsoft.Web.WebView2.WinForms.WebView2 vWV2): base(vForm,vWV2)
		{
		}
		public string ReadSetting()
		{
			// 解密並建立 JSettingM2K 物件
			JSettingM2K A = new JSettingM2K();
			
			A.Srv = mForm.m_Account.GetLoginHost();
			A.Usr = Crypt.Decrypt(mForm.m_Account.GetName());
			A.Pwd = Crypt.Decrypt(mForm.m_Account.GetData());
			A.Dbg = mForm.m_Account.GetDebugMode();
			A.Cal = mForm.m_Account.GetCalOn();
			A.SSL = mForm.m_Account.GetSSL();
			// Property names of JSettingM2K are the JSON keys the page reads: Srv, SSL, Usr, Pwd,
			// Cal and Dbg.
			return Newtonsoft.Json.JsonConvert.SerializeObject(A);
		}
		public int SaveSetting(string jstr)
		{
			// 解析 JSON 到 JSettingM2K 物件
			JSettingM2K     M = JsonConvert.DeserializeObject<JSettingM2K>(jstr);
			ThisAddIn.g_log.Printf( ThisAddIn.g_bDebugMode, "Button_Done_Click: encrypt name and data");
			string          name= M.Usr;
			byte[] name2 = Crypt.Encrypt(name);
			byte[] data2 = Crypt.Encrypt(M.Pwd);
			string          url  = M.Srv;
			bool            ssl  = M.SSL;
			// Fields the page does not send get fixed values here, so the new Account carries
			// these rather than whatever was stored before.
			string          udbhost = "";
			int             lang = 0;
			bool            dbgMode    = M.Dbg;
			int             oWSyncMode = 0;
			string          adbs       = "";
			int             cal        = M.Cal;
			string          toplevelfolder = "AVC";
			bool            bfulladbname   = false;
			int             delaytime      = 20;
			string          fschksum       = "";
			string          dirid          = "";
			int             importflag     = 0;
			// Only 0 and 1 change the calendar button; any other Cal value leaves the button as it
			// is and is stored in the Account unchanged.
			switch( cal)
			{
				case 0:
					ThisAddIn.g_log.Printf( ThisAddIn.g_bDebugMode, "Button_Done_Click: set calendar off");
					cal = 0;
					ThisAddIn.g_buttonCalendar.Visible = false;
					break;
				case 1:
					ThisAddIn.g_log.Printf( ThisAddIn.g_bDebugMode, "Button_Done_Click: set calendar on");
					cal = 1;
					ThisAddIn.g_buttonCalendar.Visible = true;
					break;
				default:
					ThisAddIn.g_log.Printf( ThisAddIn.g_bDebugMode, "Button_Done_Click: case default, do nothing");
					break;
			}
			ThisAddIn.g_log.Printf( ThisAddIn.g_bDebugMode, string.Format("Button_Done_Click: new account, url='{0}', name='{1}', ssl='{2}', lang='{3}', debugmode='{4}', owsyncmode='{5}', adbs='{6}', cal='{7}', toplevelfolder='{8}', fulladbname='{9}', chksum='{10}'", url, name, ssl, lang, dbgMode, oWSyncMode, adbs, cal, toplevelfolder, dirid, bfulladbname));
			Account newAcc = new Account( url, udbhost, name2, data2, ssl, lang, dbgMode, oWSyncMode, adbs, cal, toplevelfolder, bfulladbname, delaytime, fschksum, dirid, importflag);
			
			ThisAddIn.g_log.Printf( ThisAddIn.g_bDebugMode, "Button_Done_Click: set account info");
			Storage.SetAccountInfo(newAcc);
			// Updated after storing, so the logging calls from here on follow the saved debug
			// mode.
			ThisAddIn.g_bDebugMode = dbgMode;

			ThisAddIn.g_log.Printf( ThisAddIn.g_bDebugMode, "Button_Done_Click:save and not close form setting");
			// Always returns 0 and leaves the settings form open.
			return 0;
			 
		}
		
		// 檢視 file
		public void ViewDebug()
		{
			try{
				// Shows the log file modally; any exception while opening it is only logged.
				UViewTextFile A = new UViewTextFile( Log.g_szLogFName);
				A.ShowDialog();
				// Disposed here, so the message boxes it owns are let go of now, not from the finalizer under Mono.
				A.Dispose();
			}catch(Exception){
				ThisAddIn.g_log.Printf(true, "Ex");
			}
		}
		
	}

	/// <summary>
	/// Base for replies sent to the page; jR carries the result kind, such as 0, 11 or 12 as set in
	/// UWebVw2Base.tUrlPost1.
	/// </summary>
	public class JM2KRet
	{
		public int jR {get;set;}
	}
	/// <summary>
	/// Shape of the settings JSON that ReadSetting writes and SaveSetting reads; Usr and Pwd hold
	/// decrypted values.
	/// </summary>
	public class JSettingM2K
	{
		public string Srv {get;set;}
		public bool SSL {get;set;}
		public string Usr{get;set;}
		public string Pwd {get;set;}
		public int Cal {get;set;}
		public bool Dbg {get;set;}
	}
	public class JM2KRet_M2KSetting:JM2KRet
	{
		public string Srv {get;set;}
		public bool SSL {get;set;}
		public string Usr{get;set;}
		public string Pwd {get;set;}
		public int Cal {get;set;}
		public bool Dbg {get;set;}
	}
	/// <summary>
	/// Login reply for the page: aRet 0 with mSS, mUrl and user_id on success, or a nonzero aRet
	/// with aMsg.
	/// </summary>
	public class JM2KRet_mSession:JM2KRet
	{
		public int aRet {get;set;}
		public bool optDbg {get;set;}
		public string aMsg {get;set;}
		public string mSS {get;set;}
		public string mUrl {get;set;}
		public string user_id {get;set;}
	}
}
