using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Quarono.XLib
{
	/// <summary>
	/// A signed-in webmail session with the address book loaded from its cache files: the folders
	/// (.dlist, one path a line) and the contacts (.ulist, one record a line, each field framed by
	/// tabs, as RowFldTS_Search reads them).
	/// </summary>
	public class M2KSession
	{
		/// <summary>
		/// The fields of a .ulist record, named as in ContactItem.M2KContactProperties.
		/// </summary>
		public static readonly string[] ULIST_FIELDS = { "path", "NickName", "FirstName", "LastName", "Email1Address", "Email2Address", "Email3Address", "CompanyName", "Department" };

		public string mLoginCookieD;
		public string mSite;
		public string mU;
		public string mBaseDir;
		public M2KRunABId_Pool m_runab_pool = new M2KRunABId_Pool();

		List<string> mDirA = new List<string>();
		string mCnt = "";
		int[] mPosA = { 0 };
		RowFldTS_Search mSearch = new RowFldTS_Search();

		public M2KSession(string vLogFolder)
		{
			mBaseDir = vLogFolder + "cache/";
			Directory.CreateDirectory(mBaseDir);
		}

		/// <summary>
		/// Signs in; on r 0 the session is kept as mLoginCookieD. mSite is the site the book exports
		/// are fetched from.
		/// </summary>
		public JM2kRet1 login26(string vSite, bool vSSL, string vA, string vP)
		{
			string wUrl;
			M2KV7.sUrlAPI(out mSite, out wUrl, vSite, vSSL);
			mU = vA;
			JM2kRet1 wRt = M2KV7.sLogin(wUrl, vA, vP);
			if (wRt.r == 0) mLoginCookieD = wRt.data;
			return wRt;
		}

		/// <summary>
		/// Takes a book's folders and .ulist text as the loaded book.
		/// </summary>
		public void setAb(string[] vDirA, string vCnt)
		{
			var wPosA = new List<int> { 0 };
			for (int i = vCnt.IndexOf('\n'); i >= 0; i = vCnt.IndexOf('\n', i + 1)) wPosA.Add(i + 1);
			mDirA = vDirA.ToList();
			mCnt = vCnt;
			mPosA = wPosA.ToArray();
			mSearch.initData(mCnt, mPosA);
		}

		Dictionary<string, string> zRec(int k)
		{
			string[] wF = mCnt.Substring(mPosA[k], mPosA[k + 1] - mPosA[k]).Split('\t');
			var wRt = new Dictionary<string, string>();
			for (int i = 0; i < ULIST_FIELDS.Length; i++) wRt[ULIST_FIELDS[i]] = wF[i + 1];
			return wRt;
		}

		/// <summary>
		/// The loaded book's folder paths as a JSON array; a folder's index there is its iDir.
		/// </summary>
		public string jOutAbDirA()
		{
			return JsonConvert.SerializeObject(mDirA);
		}

		/// <summary>
		/// The contacts right in folder iDir, as a JSON array of objects keyed by ULIST_FIELDS.
		/// </summary>
		public string jOutDirContactsA(int iDir)
		{
			return JsonConvert.SerializeObject(Enumerable.Range(0, mPosA.Length - 1).Select(zRec).Where(c => c["path"] == mDirA[iDir]));
		}

		/// <summary>
		/// Starts a search of the loaded contacts: 0 something matched, 1 nothing, 101 no contacts.
		/// </summary>
		public int startSearchUsr(string vQuery)
		{
			if (mPosA.Length < 2) return 101;
			return mSearch.runWdQuery(vQuery);
		}

		/// <summary>
		/// The contacts the search found, at most n, as jOutDirContactsA gives them: 0 all of them,
		/// 1 only the first n.
		/// </summary>
		public int j2OutSearchUsr(out string oJson, int n, RunT t)
		{
			int[] wA = Enumerable.Repeat(-1, n).ToArray();
			int wR = mSearch.runResult(wA, n);
			var wL = wA.Where(k => k >= 0).Select(zRec).ToList();
			t.PrintD("Search:" + wL.Count);
			oJson = JsonConvert.SerializeObject(wL);
			return wR == 0 && wL.Count == n ? 1 : 0;
		}
	}
}
