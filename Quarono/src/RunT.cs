using System;

namespace Quarono
{
	/// <summary>
	/// A run of work that logs with its start time: ctor() starts it, and each line carries the
	/// milliseconds since then.
	/// </summary>
	public class RunT
	{
		public DateTime tBeg;

		public void ctor()
		{
			tBeg = DateTime.Now;
		}

		string Pfx(string vText)
		{
			return "@" + (int)(DateTime.Now - tBeg).TotalMilliseconds + ":" + vText;
		}
		public void Print(string vText) { G.g_log.Print(Pfx(vText)); }
		public void PrintD(string vText) { G.g_log.PrintD(Pfx(vText)); }
		public void PrintE(bool vErr, string vText) { G.g_log.PrintE(vErr, Pfx(vText)); }
	}
}
