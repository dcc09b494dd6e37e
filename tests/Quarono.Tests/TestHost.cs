using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using OutlookStandIn;

// The tests share the add-in's statics (its settings folder, log and ribbon), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Quarono.Tests
{
	/// <summary>
	/// The add-in loaded in the Outlook stand-in, with its settings folder and store in a fresh
	/// temporary folder.
	/// </summary>
	public class TestHost : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "quarono-test-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
		public OutlookHost Outlook;

		/// <summary>Starts the add-in; prepare runs first, with the log ready, to store an account.</summary>
		public TestHost(Action prepare = null)
		{
			Directory.CreateDirectory(Dir);
			Log.g_szLogFolder = Dir;
			Log.g_szLogFName = Dir + "Quarono.log";
			G.g_log = ThisAddIn.g_log = new Log(false);
			prepare?.Invoke();
			Outlook = new OutlookHost(Dir + "store.json");
			Outlook.LoadAddIn(typeof(ThisAddIn).Assembly.Location);
		}

		public static void SaveAccount(string server, string user, string password, int calOn = 0)
		{
			Storage.SetAccountInfo(new Account(server, "", Crypt.Encrypt(user), Crypt.Encrypt(password),
				false, 0, false, 0, "", calOn, "", false, 0, "", "", 0));
		}

		public RibbonButton Button(string name)
		{
			return Outlook.ComposeButtons().Single(b => b.Name == name);
		}

		/// <summary>
		/// Clicks a ribbon button that opens a modal form, and once a form of type T is shown hands
		/// it to inspect, which returns true when it is done; the form is then closed.
		/// </summary>
		public static T ClickModal<T>(RibbonButton button, Func<T, bool> inspect, int seconds = 60) where T : Form
		{
			T found = null;
			DateTime end = DateTime.Now.AddSeconds(seconds);
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				found = found ?? Application.OpenForms.OfType<T>().FirstOrDefault();
				if (found != null && found.Visible && inspect(found) || DateTime.Now > end)
				{
					timer.Stop();
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close();
				}
			};
			timer.Start();
			button.PerformClick();
			timer.Stop();
			return found;
		}

		public void Dispose()
		{
			Outlook.Stop();
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}

	/// <summary>The webmail server stand-in on a free port, over the data given as JSON.</summary>
	public class M2kServer : IDisposable
	{
		public readonly string Host;
		readonly string m_data = Path.GetTempFileName();
		readonly Process m_p;

		public M2kServer(string data)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs/m2kserver/m2kserver.py"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			File.WriteAllText(m_data, data);
			m_p = Process.Start(new ProcessStartInfo("python3", "stubs/m2kserver/m2kserver.py --port 0 --data " + m_data)
				{ WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
			Host = m_p.StandardOutput.ReadLine().Split(' ')[1];
		}

		public void Dispose()
		{
			m_p.Kill();
			m_p.WaitForExit();
			File.Delete(m_data);
		}
	}
}
