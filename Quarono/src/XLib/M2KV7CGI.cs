// M2KV7 的j=cgi_api cgi类型接口
using System;
using Newtonsoft.Json;
using Quarono.Lib;

namespace Quarono.XLib
{
	public partial class M2KV7
	{
		const int TIMEOUT = 30000;

		/// <summary>
		/// Posts the session and address book id to a CSV export path under vSite; vAbType 2 picks
		/// CGIPATH_ADBEXPORT2 and any other value picks CGIPATH_ADBEXPORT. The r code is 1 for an
		/// empty reply, 20 for a reply starting with '*', 0 for one starting with a double quote
		/// (data is the raw reply), 21 for anything else, and -34 on an exception.
		/// </summary>
		public static JM2kRet1 sUserAddressBookExportCgi(string vSite, string vSess, string vAbId, int vAbType)
		{
			string wPost, wSite;

			if (vAbType == 2)
			{
				wSite = ConstantC.CGIPATH_ADBEXPORT2;
			}
			else
			{
				wSite = ConstantC.CGIPATH_ADBEXPORT;
			}
			// The step text is taken before vSite is prepended, so log lines and error data name
			// only the path, not the host.
			string wStep = "*CGI:" + wSite;
			wSite = vSite + wSite;
			JM2kRet1 wRt = new JM2kRet1();
			try
			{
				G.g_log.PrintD(wStep);
				wPost = String.Format(ConstantC.CGIPOST_ADBEXPORT, Uri.EscapeDataString(vSess), Uri.EscapeDataString(vAbId));

				string wSt = WGet.sUrlPost(wSite, wPost);
				// Must run before wSt[0], which would throw on an empty string.
				if (wSt.Length == 0)
				{
					wRt.r = 1;
					wRt.data = "";
					return wRt;
				}
				// A leading '*' is treated as a failure text from WGet.sUrlPost and is returned
				// with the step prefixed.
				if (wSt[0] == '*')
				{
					wRt.r = 20;
					wRt.data = wStep + "*" + wSt;
					return wRt;
				}
				if (wSt[0] == '"')
				{
					wRt.r = 0;
					wRt.data = wSt;
				}
				else
				{
					wRt.r = 21;
					wRt.data = wStep + "*" + wSt;
				}
			}
			catch (Exception e)
			{
				wStep = wStep + ":-34:" + e.ToString();
				wRt.r = -34;
				wRt.data = wStep;
			}

			return wRt;
		}
	}

	public partial class M2KV7
	{
		public static void sUrlAPI(out string oSite, out string oUrl, string vHost, bool vSSL)
		{
			string szUrl = vSSL ? Constants.HTTPS : Constants.HTTP;

			szUrl += vHost;

			oSite = szUrl;

			szUrl += Constants.CGIAPI_PATH;

			oUrl = szUrl;

		}

		/// <summary>
		/// Returns the reply's data only when status.code is 0. It returns null for a '*' reply, a
		/// non-zero code, or any exception, and an empty reply throws at str[0] and also ends as
		/// null.
		/// </summary>
		public static string sLogin(string vHost, bool vSSL, string vA, string vP)
		{
			string szUrl = vSSL ? Constants.HTTPS : Constants.HTTP;
			string wPost;
			// The step holds the unformatted template, so the logged text never carries the user
			// id or password values.
			string wStep = "*API_NAME=Core.Login&user_id={0}&password={1}";
			try
			{

				szUrl = szUrl + vHost + Constants.CGIAPI_PATH;
				wPost = String.Format(Constants.CGICMD_LOGIN, Uri.EscapeDataString(vA), Uri.EscapeDataString(vP));
				string str = WGet.sUrlPost(szUrl, wPost);
				if (str[0] != '*')
				{
					JM2kRet wReply = JsonConvert.DeserializeObject<JM2kRet>(str);
					wStep = wStep + ":" + wReply.status.code;
					G.g_log.PrintE(wReply.status.code != 0, wStep);
					if (wReply.status.code == 0) return wReply.data;
				}
				wStep = wStep + ":*" + str;
				G.g_log.Print(wStep);
				return null;
			}
			catch (Exception e)
			{
				wStep = wStep + ":-34:" + e.ToString();
				G.g_log.Print(wStep);
				return null;
			}
		}



		/// <summary>
		/// Unlike the host overload, this returns the whole deserialized reply with r set to 0 for
		/// status code 0 and 1 otherwise. A '*' reply gives r 20, non-JSON text gives r 21 with the
		/// raw reply, and any other exception, including an empty reply failing at lastStr[0],
		/// gives r -34.
		/// </summary>
		public static JM2kRet1 sLogin(string szUrl, string vA, string vP)
		{
			string wPost, wStep;
			string lastStr;

			wStep = "*API_NAME=Core.Login&user_id={0}&password={1}";
			lastStr = "";
			try
			{
				wPost = String.Format(Constants.CGICMD_LOGIN, Uri.EscapeDataString(vA), Uri.EscapeDataString(vP));
				lastStr = WGet.sUrlPost(szUrl, wPost);
				if (lastStr[0] == '*')
				{
					return new JM2kRet1 { r = 20, data = lastStr };
				}
				JM2kRet1 wReply = JsonConvert.DeserializeObject<JM2kRet1>(lastStr);
				wStep = wStep + ":" + wReply.status.code;
				G.g_log.PrintE(wReply.status.code != 0, wStep);
				if (wReply.status.code == 0) wReply.r = 0;
				else wReply.r = 1;
				return wReply;
			}
			catch (JsonReaderException)
			{
				wStep += ":21:NotJoson";
				return new JM2kRet1 { r = 21, data = lastStr };
			}
			catch (Exception e)
			{
				wStep = wStep + ":-34:" + e.ToString();
				return new JM2kRet1 { r = -34, data = wStep };
			}
		}


		/// <summary>
		/// The reply is read as JM2kRet0 and only its status is copied into the returned object, so
		/// r and status come back but data from the reply does not. The error codes match the URL
		/// overload of sLogin.
		/// </summary>
		public static JM2kRet1 sContactAddressBookListGet(string szUrl, string vSess)
		{
			string wPost, wStep;
			string lastStr;

			wStep = "*API:API_NAME=Contact.AddressBookListGet&API_SESSION={0}";
			lastStr = "";
			JM2kRet1 wTRt = new JM2kRet1();
			try
			{
				wPost = String.Format(Constants.CGICMD_ContactAddressBookListGet, Uri.EscapeDataString(vSess));
				lastStr = WGet.sUrlPost(szUrl, wPost);
				if (lastStr[0] == '*')
				{
					wTRt.r = 20;
					wTRt.data = lastStr;
					return wTRt;
				}
				JM2kRet0 wReply = JsonConvert.DeserializeObject<JM2kRet0>(lastStr);
				wTRt.status = wReply.status;
				if (wTRt.status.code == 0) wTRt.r = 0;
				else wTRt.r = 1;
				return wTRt;
			}
			catch (JsonReaderException)
			{
				wStep += ":21:NotJoson";
				wTRt = new JM2kRet1();
				wTRt.r = 21;
				wTRt.data = lastStr;
				return wTRt;
			}
			catch (Exception e)
			{
				wStep = wStep + ":-34:" + e.ToString();
				wTRt = new JM2kRet1();
				wTRt.r = -34;
				wTRt.data = wStep;
				return wTRt;
			}
		}

		/// <summary>
		/// Same flow as the URL overload of sLogin, without logging the status code.
		/// </summary>
		public static JM2kRet1 sCoreSessionCheck(string szUrl, string vSess)
		{
			string wPost, wStep;
			string lastStr;

			wStep = "*API:API_NAME=Core.SessionCheck&api_session={0}";
			lastStr = "";
			JM2kRet1 wTRt = new JM2kRet1();
			try
			{
				wPost = String.Format(Constants.CGICMD_CoreSessionCheck, Uri.EscapeDataString(vSess));
				lastStr = WGet.sUrlPost(szUrl, wPost);
				if (lastStr[0] == '*')
				{
					wTRt.r = 20;
					wTRt.data = lastStr;
					return wTRt;
				}
				JM2kRet1 wReply = JsonConvert.DeserializeObject<JM2kRet1>(lastStr);
				if (wReply.status.code == 0) wReply.r = 0;
				else wReply.r = 1;

				return wReply;
			}
			catch (JsonReaderException)
			{
				wStep += ":21:NotJoson";
				wTRt = new JM2kRet1();
				wTRt.r = 21;
				wTRt.data = lastStr;
				return wTRt;
			}
			catch (Exception e)
			{
				wStep = wStep + ":-34:" + e.ToString();
				wTRt = new JM2kRet1();
				wTRt.r = -34;
				wTRt.data = wStep;
				return wTRt;
			}
		}

		/// <summary>
		/// Goes through cgi_api and judges the reply by its JSON status code.
		/// sUserAddressBookExportCgi instead posts to an export path and checks only the reply's
		/// first character.
		/// </summary>
		public static JM2kRet1 sUserAddressBookExportAPI(string szUrl, string vSess, string vAbId)
		{
			string wPost, wStep;
			string lastStr;

			wStep = "*API:API_NAME=Contact.UserAddressBookExport&API_SESSION={0}&adb_id={1}";
			lastStr = "";
			JM2kRet1 wTRt = new JM2kRet1();
			try
			{
				wPost = String.Format(Constants.CGICMD_UserAddressBookExport, Uri.EscapeDataString(vSess), Uri.EscapeDataString(vAbId));
				lastStr = WGet.sUrlPost(szUrl, wPost);
				if (lastStr[0] == '*')
				{
					wTRt.r = 20;
					wTRt.data = lastStr;
					return wTRt;
				}
				JM2kRet1 wReply = JsonConvert.DeserializeObject<JM2kRet1>(lastStr);
				if (wReply.status.code == 0) wReply.r = 0;
				else wReply.r = 1;
				return wReply;

			}
			catch (JsonReaderException)
			{
				wStep += ":21:NotJoson";
				wTRt = new JM2kRet1();
				wTRt.r = 21;
				wTRt.data = lastStr;
				return wTRt;
			}
			catch (Exception e)
			{
				wStep = wStep + ":-34:" + e.ToString();
				wTRt = new JM2kRet1();
				wTRt.r = -34;
				wTRt.data = wStep;
				return wTRt;
			}
		}
	}
}
