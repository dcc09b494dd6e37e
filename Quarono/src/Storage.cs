/*
 * Round-trips one Account through an indented JSON file in the log folder. SetAccountInfo writes
 * each getter's value under a fixed key, and GetAccountInfo reads the same keys back into the
 * Account constructor in its parameter order.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quarono
{
	/// <summary>
	/// Keeps the account in a settings file in the settings folder. With none stored the account
	/// is empty.
	/// </summary>
	public static class Storage
	{
		/// <summary>
		/// The path is built from Log.g_szLogFolder each time it is read, so the account file sits
		/// next to the logs.
		/// </summary>
		public static string g_szAccountFName { get { return Log.g_szLogFolder + "Account.json"; } }

		public static Account GetAccountInfo()
		{
			// With no file, a default Account is returned and nothing is written.
			if (!File.Exists(g_szAccountFName)) return new Account();
			JObject A = JObject.Parse(File.ReadAllText(g_szAccountFName));
			// Every key must be present with a matching JSON type, or a cast or ToObject call
			// throws; nothing here catches it. Name and Data come back from the base64 strings
			// Json.NET wrote for the byte arrays.
			return new Account((string)A["LoginHost"], (string)A["UDBHost"], A["Name"].ToObject<byte[]>(), A["Data"].ToObject<byte[]>(),
				(bool)A["SSL"], (int)A["Lang"], (bool)A["DebugMode"], (int)A["OWSyncMode"], (string)A["ADBS"],
				(int)A["CalOn"], (string)A["TopLevelFolder"], (bool)A["FullADBName"], (int)A["DelayTime"],
				(string)A["M2kFSChkSum"], (string)A["M2kDirID"], (int)A["ImportFlag"]);
		}

		public static void SetAccountInfo(Account vA)
		{
			// Creating the folder first lets the first save succeed on a fresh install.
			Directory.CreateDirectory(Log.g_szLogFolder);
			// The property names are the keys GetAccountInfo reads, so renaming one breaks
			// loading.
			var A = new
			{
				LoginHost = vA.GetLoginHost(), UDBHost = vA.GetUDBHost(), Name = vA.GetName(), Data = vA.GetData(),
				SSL = vA.GetSSL(), Lang = vA.GetLangIndex(), DebugMode = vA.GetDebugMode(), OWSyncMode = vA.GetOWSyncMode(),
				ADBS = vA.GetADBS(), CalOn = vA.GetCalOn(), TopLevelFolder = vA.GetTopLevelFolder(), FullADBName = vA.GetFullADBName(),
				DelayTime = vA.GetDelayTime(), M2kFSChkSum = vA.GetM2kFSChkSum(), M2kDirID = vA.GetM2kDirID(), ImportFlag = vA.GetImportFlag()
			};
			File.WriteAllText(g_szAccountFName, JsonConvert.SerializeObject(A, Formatting.Indented));
		}
	}
}
