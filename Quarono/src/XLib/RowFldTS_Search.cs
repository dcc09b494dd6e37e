using System;
using System.Text.RegularExpressions;

namespace Quarono.XLib
{
	/// <summary>
	/// Searches one text block of tab-separated records. mPosA holds record start offsets, with a
	/// final end entry, so record k spans mPosA[k] to mPosA[k+1].
	/// </summary>
	public class RowFldTS_Search
	{
		int[] mPosA;
		string mCnt;
		Match mM = null;
		int wI, wB, wNxt;

		public void initData(string vCnt, int[] vPosA)
		{
			mPosA = vPosA;
			mCnt = vCnt;
		}

		public int runWdQuery(string wQ)
		{
			// 字符【可仿模糊、完整、左模、右模】和空格
			wQ = Regex.Escape(wQ);
			wQ = wQ.Replace(@"\*", "[^\t]*");
			wQ = wQ.Replace(@"\?", ".");
			// Every field is framed by tabs, and matches containing a tab are dropped in runResult,
			// so "*" stays in a field and the anchors look at the tabs without taking them: "^ab"
			// only matches at a field's start.
			wQ = wQ.Replace(@"\^", "(?<=\t)");
			wQ = wQ.Replace(@"\$", "(?=\t)");
			var regEx = new Regex(wQ, RegexOptions.IgnoreCase);

			wI = 0; wB = 0; wNxt = mPosA[1];
			mM = regEx.Match(mCnt);
			if (mM.Success) return 0;
			return 1;
		}

		public int runResult(int[] intA, int vL)
		{
			int i;
			int m = mPosA.Length - 1;
			int c = 0;
			while (mM.Success)
			{
				if (mM.Value.IndexOf('\t') >= 0)
				{
					mM = mM.NextMatch();
					continue;
				}
				i = mM.Index;
				if (i < wB)
				{
					mM = mM.NextMatch();
					continue;
				}

				// Stops once vL record indexes are stored. The match is kept, so the next call
				// resumes here.
				if (c == vL) return 0;

				// 引入记录匹配重复以及频繁遍历循环优化
				while (true)
				{
					// Walks forward to the record holding offset i. Setting wB to its end skips
					// later matches in the same record, so each record is reported once.
					if (i < wNxt)
					{
						intA[c++] = wI;
						wB = wNxt;
						wI++;
						if (wI == m) return c;
						wNxt = mPosA[wI + 1];
						break;
					}
					wI++;
					wNxt = mPosA[wI + 1];
				}

				mM = mM.NextMatch();
			}
			return c;
		}
	}
}
