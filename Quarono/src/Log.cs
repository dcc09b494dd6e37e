using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Quarono
{
	/// <summary>
	/// The add-in's log file, in the settings folder. Printf writes a line when its flag is set;
	/// PrintD writes only in debug mode (fDbg).
	/// </summary>
	public class Log
	{
		/// <summary>The settings folder (OutlookSync in the user's application data), ending with a separator.</summary>
		public static string g_szLogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OutlookSync") + Path.DirectorySeparatorChar;
		public static string g_szLogFName = g_szLogFolder + "Quarono.log";
		/// <summary>The add-in's own folder, where WebUI2 lies.</summary>
		public static string g_szCodeFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

		public bool fDbg;

		public Log(bool vDbg)
		{
			fDbg = vDbg;
			Directory.CreateDirectory(g_szLogFolder);
		}

		public void Printf(bool vOut, string vText)
		{
			if (!vOut) return;
			string s = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, vText, Environment.NewLine);
			lock (this)
			{
				try { File.AppendAllText(g_szLogFName, s); } catch (IOException) { }
			}
		}

		public void Print(string vText) { Printf(true, vText); }
		public void PrintD(string vText) { Printf(fDbg, vText); }
		public void PrintE(bool vErr, string vText) { Printf(vErr || fDbg, vText); }

		/// <summary>Empties the log; 0 on success, else -1.</summary>
		public int Log_Delete()
		{
			lock (this)
			{
				try { File.WriteAllText(g_szLogFName, ""); return 0; } catch (IOException) { return -1; }
			}
		}
	}

	/// <summary>Shared objects: the log and the one WebView2 environment of the add-in.</summary>
	public static class G
	{
		public static Log g_log;
		public static object g_wv2_env;
	}
}
