/*
 * Exposes methods to the page inside a WebView2 control as a COM-visible host object, so script
 * can resize the hosting form, start a login or a URL post, close the form and write to the log.
 * Network calls are handed to the owning UWebVw2Base form on new threads. That form sends each
 * result back to the page by calling zRetNative, with the caller's first argument passed through.
 * The form and control are fixed in the constructor and used by every method.
 */
using System;
using System.Drawing; 
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace Quarono.UI
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class ScriptManagerWV2_Base : RunT
	{
		static object g; 
		public int X {get;set;} = -1;		// 預設值

		protected Microsoft.Web.WebView2.WinForms.WebView2 mWV2;
		protected UWebVw2Base mForm;
		public ScriptManagerWV2_Base(UWebVw2Base vForm, Microsoft.Web.WebView2.WinForms.WebView2 vWV2)
		{
			mForm = vForm;
			mWV2 = vWV2;
		}
		public int nTest()
		{
			ThisAddIn.g_log.Printf(true, "//260330");
			return 0;
		}
		public async void  nTest2()
		{
			ThisAddIn.g_log.Printf(true, "//260330");
			// The text eInit returns is already JSON, so it is spliced unchanged into the eInit2
			// call.
			string I = await mWV2.ExecuteScriptAsync("eInit()");
			await mWV2.ExecuteScriptAsync("eInit2("+I+")");
			Console.WriteLine(I);
		}
		public async void naTest3(string vI)
		{
			ThisAddIn.g_log.Printf(true, "//260330");
			
			// For vI = 7 the script becomes zRetNative(7,"{\"r\":0}"), so the second argument
			// reaches the page as a JSON string, not an object.
			string aa = "("+vI+",\"{\\\"r\\\":0}\")";
			await mWV2.ExecuteScriptAsync("zRetNative"+aa);
			Console.WriteLine(vI);
		}
		public void Init(string jstr)
		{
			// 解析 JSON 到 JIntS 物件
			JIntS J = JsonConvert.DeserializeObject<JIntS>(jstr);
			// Adds 24 to each of the first two numbers: {"IntS":[800,600]} gives a client area of
			// 824 by 624.
			int w = J.IntS[0] + 24;
			int h = J.IntS[1] + 24;
			Size S = new Size(w, h);
			mForm.ClientSize = S;
		}

		public virtual void aOpenSession(string aR)
		{
			string urlApi;
			 JSettingM2K A = new JSettingM2K();
			string site = mForm.m_Account.GetLoginHost();
			string name = Crypt.Decrypt(mForm.m_Account.GetName());
			string data = Crypt.Decrypt(mForm.m_Account.GetData());
			A.SSL = mForm.m_Account.GetSSL();
			if (A.SSL)
			{
				urlApi = "https://" + site + "/cgi-bin/cgi_api";
			}
			else
			{
				urlApi = "http://" + site + "/cgi-bin/cgi_api";
			}
			string post = "API_NAME=Core.Login&user_id=" + Uri.EscapeDataString(name) + "&password=" + Uri.EscapeDataString(data);
			// Runs the blocking login request off the UI thread; tInitSession marshals its reply
			// back with Invoke.
			Thread t1 = new Thread(new ThreadStart(delegate { mForm.tInitSession( aR, urlApi, post); }));
			t1.Start();
		}

		public void aUrlPost(string o, string u, string p)
		{
			Thread thd = new Thread(new ThreadStart(delegate {
				mForm.tUrlPost1(o,  u, p);
			}));
			thd.Start();
		}

		public int Close()
		{
			mForm.Close();
			return 0;
		}

		public void PrintLog(string u)
		{
			ThisAddIn.g_log.Printf(true,  u );
		}
	}

}
