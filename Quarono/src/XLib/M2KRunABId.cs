using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Quarono.XLib
{
	/// <summary>
	/// Loads one address book of a session: downloadAbId writes its cache files, loadAbId_S reads
	/// them. A pool entry is also a background run: mz_stat 1 while it runs, 9 when over with
	/// mz_result and mz_tOver. mz_rc counts the entry's holders; it leaves the pool when none is
	/// left and it is not running, so an ended run's result is taken once.
	/// </summary>
	public class M2KRunABId : RunT
	{
		/// <summary>
		/// Seconds the cache files count as fresh.
		/// </summary>
		const int TFRESH = 600;

		public int mz_rc, mz_stat, mz_result, tId;
		public DateTime mz_tOver;
		public string mSite, m_AbId, m_fnamepfx;
		public int m_AbType;
		public M2KSession m_session;
		M2KRunABId_Pool m_pool;

		public M2KRunABId() { }

		/// <summary>
		/// A pool entry, held by its creator.
		/// </summary>
		public M2KRunABId(string vAbId, M2KRunABId_Pool vPool)
		{
			m_AbId = vAbId;
			m_pool = vPool;
			mz_rc = 1;
			ctor();
		}

		public void ctor(DateTime vBeg, string vSite, string vAbId, int vAbType, M2KSession vSession)
		{
			tBeg = vBeg;
			mSite = vSite;
			m_AbId = vAbId;
			m_AbType = vAbType;
			m_session = vSession;
			m_fnamepfx = Regex.Replace(vSite + "_" + vSession.mU + "_" + vAbId, @"[^\w.@-]", "_");
		}

		public void ctorF(M2KRunABId vRun)
		{
			ctor(vRun.tBeg, vRun.mSite, vRun.m_AbId, vRun.m_AbType, vRun.m_session);
		}

		public void zRmRef()
		{
			lock (m_pool.HashRunAB)
			{
				if (--mz_rc <= 0 && mz_stat != 1) m_pool.HashRunAB.Remove(m_AbId);
			}
		}

		public void zRunStarted()
		{
			mz_stat = 1;
		}

		/// <summary>
		/// Ends the run and drops the run's own reference; the entry stays in the pool until the
		/// next release takes its result.
		/// </summary>
		public void zRunOver(int vResult)
		{
			lock (m_pool.HashRunAB)
			{
				mz_result = vResult;
				mz_tOver = DateTime.Now;
				mz_stat = 9;
				mz_rc--;
			}
		}

		/// <summary>
		/// Loads the book's cache files into the session, first taking the N. files a finished
		/// background run left: 0 fresh, 2 stale (a background refresh should follow), 101 none
		/// yet, -1 unreadable.
		/// </summary>
		public int loadAbId_S()
		{
			string wFN = m_session.mBaseDir + m_fnamepfx;
			string wNFN = m_session.mBaseDir + "N." + m_fnamepfx;
			try
			{
				if (File.Exists(wNFN + ".ulist"))
				{
					foreach (string wExt in new[] { ".dlist", ".ulist" })
					{
						File.Delete(wFN + wExt);
						File.Move(wNFN + wExt, wFN + wExt);
					}
					PrintD("LoadAB:N:" + wFN);
				}
				if (!File.Exists(wFN + ".ulist")) return 101;
				m_session.setAb(File.ReadAllLines(wFN + ".dlist"), File.ReadAllText(wFN + ".ulist"));
				return (DateTime.Now - File.GetLastWriteTime(wFN + ".ulist")).TotalSeconds < TFRESH ? 0 : 2;
			}
			catch (Exception e)
			{
				Print("LoadAB:ERR:" + wFN + ":" + e.Message);
				return -1;
			}
		}

		/// <summary>
		/// Fetches the book and writes &lt;mBaseDir&gt;&lt;vPfx&gt;&lt;m_fnamepfx&gt;.ulist and .dlist (every
		/// folder of a contact, with the folders above it): 0 done, 9 the reply is no book (such as
		/// a refused session), -1 failed.
		/// </summary>
		public int downloadAbId(string vPfx)
		{
			JM2kRet1 wRt = M2KV7.sUserAddressBookExportCgi(mSite, m_session.mLoginCookieD, m_AbId, m_AbType);
			if (wRt.r != 0)
			{
				Print("LoadAB:DD:" + wRt.r + ":" + wRt.data);
				return wRt.r == 1 || wRt.r == 21 ? 9 : -1;
			}
			try
			{
				// CSV_Parse reads one byte past nDataSize, where a zero ends the last field.
				byte[] wB = Encoding.UTF8.GetBytes(wRt.data + "\0");
				List<byte[][]> wItems;
				List<string[]> wRows;
				CSV.CSV_Parse(wB, wB.Length - 1, out wItems);
				if (!Charset.ListBytesArrayToListStrings(wItems, out wRows)) return -1;

				List<string> wProps = ContactItem.M2KContactProperties;
				int[] wIdx = M2KSession.ULIST_FIELDS.Select(f => wProps.IndexOf(f)).ToArray();
				var wDirA = new HashSet<string> { "/" };
				var wU = new StringBuilder();
				// The first row names the fields.
				foreach (string[] wRow in wRows.Skip(1))
				{
					wRow[0] = "/" + wRow[0].Trim('/');
					for (string p = wRow[0]; p.Length > 1; p = p.Substring(0, p.LastIndexOf('/'))) wDirA.Add(p);
					wU.Append('\t');
					foreach (int i in wIdx) wU.Append(Regex.Replace(wRow[i] ?? "", @"[\t\r\n]", " ")).Append('\t');
					wU.Append('\n');
				}
				string wFN = m_session.mBaseDir + vPfx + m_fnamepfx;
				File.WriteAllLines(wFN + ".dlist", wDirA.OrderBy(p => p.Replace('/', '\x01'), StringComparer.Ordinal));
				File.WriteAllText(wFN + ".ulist", wU.ToString());
				PrintD("LoadAB:DD:" + wFN + ":" + (wRows.Count - 1));
				return 0;
			}
			catch (Exception e)
			{
				Print("LoadAB:DD:ERR:" + e.Message);
				return -1;
			}
		}
	}
}
