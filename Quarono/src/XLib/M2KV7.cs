/*
 * Holds the fixed strings the M2KV7 calls build requests from: the URL scheme prefixes, the
 * cgi_api path, String.Format templates for form-encoded POST bodies, and the CSV export paths
 * with their own body template.
 */
using Newtonsoft.Json;

namespace Quarono.XLib
{
	public partial class M2KV7
	{
		/// <summary>
		/// Name of the password field in the login form (see CGICMD_LOGIN), not a password value.
		/// </summary>
		public static string PASSWD = "password";

		internal static class Constants
		{
			public const string HTTP = "http://";
			public const string HTTPS = "https://";
			public const string CGIAPI_PATH = "/cgi-bin/cgi_api";
			public const string CGICMD_LOGIN = "API_NAME=Core.Login&user_id={0}&password={1}";
			public const string CGICMD_UserAddressBookExport = @"API_NAME=Contact.UserAddressBookExport&API_SESSION={0}&adb_id={1}";
			public const string CGICMD_ContactAddressBookListGet = @"API_NAME=Contact.AddressBookListGet&API_SESSION={0}";
			public const string CGICMD_CoreSessionCheck = @"API_NAME=Core.SessionCheck&api_session={0}";
		}

		internal static class ConstantC
		{
			public const string CGIPATH_ADBEXPORT = "/cgi-bin/adb2export/M2KV40/quarono.csv";
			public const string CGIPATH_ADBEXPORT2 = "/cgi-bin/adb2export_mds/M2KV40/quarono.csv";
			/// <summary>
			/// Slot 0 takes the escaped session and slot 1 the escaped address book id, as
			/// sUserAddressBookExportCgi fills them.
			/// </summary>
			public const string CGIPOST_ADBEXPORT = @"HTTP_COOKIE=key={0}&workingabid={1}";
		}
	}
}
