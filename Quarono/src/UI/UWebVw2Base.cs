/*
 * Base form that hosts a WebView2 page and does the native work behind the script host object.
 * Init must run before InitializeCoreWebView2Async, since it sets the static log m_g that the
 * environment lock and all logging use. InitializeCoreWebView2Async then shares one WebView2
 * environment across forms and registers the host object as nM2K. The t-methods run on worker
 * threads, call the server and turn the reply into JSON. They then use Invoke to pass it to the
 * page's zRetNative on the UI thread, with the caller's o as first argument.
 */
using System;
using System.Drawing; using System.Data; using System.Text; using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.IO;
using Microsoft.Web.WebView2;
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Quarono.XLib;
using Quarono.Lib;
using Newtonsoft.Json;
using Exception = System.Exception;

namespace Quarono.UI
{
	public class UWebVw2Base : Form
	{  
		public static object gWeb = null;
		protected string m_WebBaseDir;
		protected string m_WebBaseDir2;
		protected Microsoft.Web.WebView2.WinForms.WebView2 uWV2;

		static int s_runid;
		public int m_runid;
		static Log m_g; //for jsFunc

		public M2KSession m_m2k_session;
		public Account m_Account = Storage.GetAccountInfo();

		
		public void Init()
		{
			try {
				// m_g is taken only on the first Init; every form gets its own m_runid, counting
				// from 0, to tag its log lines.
				if(s_runid==0){
					m_g = ThisAddIn.g_log;
				}
				Uri uriBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
				string dllPath = Path.GetDirectoryName(uriBase.LocalPath.ToString());
				
				m_WebBaseDir = Log.g_szCodeFolder+@"\WebUI\";
				m_WebBaseDir2 = Log.g_szCodeFolder+@"\WebUI2\";
				m_runid = s_runid++;

				m_g.Printf(true, "$"+m_runid.ToString()+":UBaseInit");
				FormClosing += new FormClosingEventHandler(UWebVw2Base_FormClosing);

			} catch (Exception x) {
				string ret = "*-34+\n" + x.ToString();
				m_g.Printf(true, ret);
				
			}
		}
		protected async Task InitializeCoreWebView2Async( ScriptManagerWV2_Base vSM)
		{
			string userDataFolder = Log.g_szLogFolder+"/Tmp";
			CoreWebView2Environment env = (CoreWebView2Environment) G.g_wv2_env;
			if( null == env )
			{
				env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
				// Two forms may both create an environment; the lock keeps whichever was stored
				// first and makes this form use that one, so all forms share one.
				lock(m_g)
				{
					if( null == G.g_wv2_env ){
						G.g_wv2_env = env;
					} else {
						//其他 thread 已 assign
						env = (CoreWebView2Environment)G.g_wv2_env;
					}
				}
			}
			await this.uWV2.EnsureCoreWebView2Async(env);

			// Script reaches the methods of vSM under the name nM2K.
			uWV2.CoreWebView2.AddHostObjectToScript("nM2K", vSM);
		}

		~UWebVw2Base()
		{
			m_g.Printf(ThisAddIn.g_bDebugMode, "$"+m_runid.ToString()+":Dtor");
		}
	

		public class JM2KRet_Err:JM2KRet
		{
			public int iErr {get;set;}
			public string Msg {get;set;}
		}

		public void tUrlPost1(string o, string U, string P)
		{
			try {
				string retUrlPostResp = WGet.sUrlPost(U,P);
				// 檢查 resp format
				try {
					m_g.Printf(ThisAddIn.g_bDebugMode, "$"+m_runid.ToString()+":tUrlPost1:"+retUrlPostResp);
					// Parsing only checks that the reply is JSON; on success "jR":0 is put in
					// after the first brace, so {"a":1} becomes {"jR":0,"a":1}.
					JObject o1 = JObject.Parse(retUrlPostResp);
					int pos = retUrlPostResp.IndexOf("{");
					retUrlPostResp = "{\"jR\":0,"+retUrlPostResp.Substring(pos+1);
				} catch (Exception) {
					JM2KRet_Err R = new JM2KRet_Err();
					string[] arr = retUrlPostResp.Split('\n');
					int iErr;
					// A reply of the form "*5\nmsg" becomes jR 11 with iErr 5 and Msg "msg";
					// anything else becomes jR 12 with iErr -1 and is logged.
					if( retUrlPostResp.StartsWith("*") && arr.Length==2 && int.TryParse(arr[0].Substring(1), out iErr))
					{
						R.jR     = 11;
						R.Msg  = arr[1];
						R.iErr = iErr;
				
					} else {		// 未知錯誤
						string Msg = "UnknownRet. (ref log)";
						R.jR     = 12;
						R.iErr = -1;
						R.Msg  = Msg;
						m_g.Printf(true, "$"+m_runid.ToString()+":tUrlPost1-Failed:"+R.Msg+":"+  retUrlPostResp);
					}
					retUrlPostResp = Newtonsoft.Json.JsonConvert.SerializeObject(R);
				}
				
				string u = retUrlPostResp;
				// The control must be touched on the UI thread; a zRetNative result other than "0"
				// is logged.
				this.Invoke((MethodInvoker)async delegate {
					string js = "("+o+","+u+")";
					string ret2 = await uWV2.ExecuteScriptAsync("zRetNative"+js);
					if( ret2!="0"){
						m_g.Printf(true, "$"+m_runid.ToString()+":tUrlPost1-zRetNative:"+ret2);
					}
				});

			} catch (Exception x) {
				string ret = "*-34+\n" + x.ToString();
				m_g.Printf(true, ret);
			}

		}
		public void tInitSession(string o, string U, string P)
		{
			try {
				tInitSession0(o, U, P);
			} catch (Exception x) {
				string ret = "*-34+\n" + x.ToString();
				ThisAddIn.g_log.Printf(true, ret);
				// Sends the exception text to the page as a JSON string, so the page gets a reply
				// even when the login throws.
				this.Invoke((MethodInvoker)delegate {
					string js = "("+o+","+JsonConvert.SerializeObject(ret)+")";
					uWV2.ExecuteScriptAsync("zRetNative"+js);
				});
				
			}
			
		}
		public void tInitSession0(string o, string U, string P)
		{
			string jstr =  WGet.sUrlPost(U,P);
			// A reply starting with '*' is passed on as a JSON string rather than parsed.
			if( jstr[0] == '*' ){
				this.Invoke((MethodInvoker)delegate {
					string js = "("+o+","+JsonConvert.SerializeObject(jstr)+")";
					uWV2.ExecuteScriptAsync("zRetNative"+js);
				});
				return;
			}
			// 解析 JSON 到 JM2kRet 物件
			JM2kRet A = JsonConvert.DeserializeObject<JM2kRet>(jstr);
			
			JM2KRet_mSession R = new JM2KRet_mSession();
			
			if( A.status.code == 0 ){
				string site = m_Account.GetLoginHost();
				string name = Crypt.Decrypt(m_Account.GetName());
				R.aRet = 0;
				R.mSS  = A.data;
				R.optDbg = m_Account.GetDebugMode();
				// A name without @ after its first character gets the login host appended: "bob"
				// becomes "bob@host".
				if( name.IndexOf("@") <= 0)
				{
					name = name + "@"+ site;
				}
				R.user_id = name;
				R.mUrl = U;
				string retRet = Newtonsoft.Json.JsonConvert.SerializeObject(R);
				this.Invoke((MethodInvoker)delegate {
					string js = "("+o+","+retRet+")";
					uWV2.ExecuteScriptAsync("zRetNative"+js);
				});
				
			}else{
				if(!ThisAddIn.g_bDebugMode) {
					string strPostProc = "*";
						string resp = string.Format("UrlPost: Url='{0}*{1}', Resp=\n{2}\n", U, strPostProc, jstr);
					ThisAddIn.g_log.Printf(true, resp);
				}
				// Status code 65538 is reported with a fixed message as aRet 1; every other
				// nonzero code is aRet 2 with the server's message.
				if( A.status.code == 65538 )
				{
					R.aRet = 1;
					R.aMsg = "帳號或密碼錯誤";
				}else{
					R.aRet = 2;
					R.aMsg = A.status.message;
				}
				string ret = Newtonsoft.Json.JsonConvert.SerializeObject(R);
				
				this.Invoke((MethodInvoker)delegate {
					string js = "("+o+","+ret+")";
					uWV2.ExecuteScriptAsync("zRetNative"+js);
				});
			}
			
			
		}
	
		private void UWebVw2Base_FormClosing(object sender, FormClosingEventArgs e)
		{
			m_g.Printf(true, "Closing0");
			// Stops any navigation before disposing the control; CoreWebView2 is null if it was
			// never initialized.
			uWV2.CoreWebView2?.Stop();
			uWV2.Dispose();
		}
		public void tInitSession26(string o)
		{
			try {
				string site = m_Account.GetLoginHost();
				string name = Crypt.Decrypt(m_Account.GetName());
				string data = Crypt.Decrypt(m_Account.GetData());
				bool ssl = m_Account.GetSSL();
				string uForView;
				if( ssl ){
					uForView = "https://" + site + "/cgi-bin/cgi_api";
				}else{
					uForView = "http://" + site + "/cgi-bin/cgi_api";
				}
				
				m_m2k_session = new M2KSession(Log.g_szLogFolder);
				// login26 returns r as follows. 0 means success, sent with the login cookie as mSS
				// and ver 2. 1 means an API status, whose message is built the same way as in
				// tInitSession0. Any other value passes RR.data as the message. In every failure
				// case aRet is r.
				Quarono.XLib.JM2kRet1 RR = m_m2k_session.login26(site, ssl, name, data);
				int RRR = RR.r;
				JM2KRet_mSession26 R = new JM2KRet_mSession26();
				if( RRR == 0){
					R.aRet = 0;
					R.ver = 2;
					R.mSS = m_m2k_session.mLoginCookieD;
					R.optDbg = m_Account.GetDebugMode();
					if( name.IndexOf("@") <= 0)
					{
						name = name + "@"+ site;
					}
					R.user_id = name;
					R.mUrl = uForView;
				} else {

					if( RRR == 1){
						if( RR.status.code == 65538 ){
							R.aMsg = "帳號或密碼錯誤";
						} else {
							R.aMsg = "API:"+ RR.status.code.ToString()+":"+RR.status.message;
						}
					} else {
						R.aMsg = RR.data;
					}
					R.aRet = RRR;
				}
				string ret = Newtonsoft.Json.JsonConvert.SerializeObject(R);
				this.Invoke((MethodInvoker)delegate {
					string js = "("+o+","+ret+")";
					uWV2.ExecuteScriptAsync("zRetNative"+js);
				});
				
			} catch (Exception x) {
				{
					string ret = "*-34+\n" + x.ToString();
					ThisAddIn.g_log.Printf(true, ret);
					this.Invoke((MethodInvoker)delegate {
						string js = "("+o+","+JsonConvert.SerializeObject(ret)+")";
						uWV2.ExecuteScriptAsync("zRetNative"+js);
					});
				}
				
			}
			
		}
	}
	public class JIntS
	{
		public List<int> IntS {get;set;}
	}
	public class JM2KRet_Data:JM2KRet
	{
		public int aRet {get;set;}
		public string data {get;set;}
	}
	public class JM2KRet_mSession26:JM2KRet_mSession
	{
		public int ver {get;set;}
	}
}
