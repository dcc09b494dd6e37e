using System.Collections;
using Newtonsoft.Json;


namespace Quarono.XLib
{
	public class M2KRunABId_Pool
	{
		public Hashtable HashRunAB = new Hashtable();

		/// <summary>
		/// Gets the entry for vAbId, creating it if missing. Each existing hit raises its count
		/// mz_rc, so a lookup counts as a reference.
		/// </summary>
		public M2KRunABId zNF(string vAbId)
		{
			lock (HashRunAB)
			{
				M2KRunABId wRt = (M2KRunABId)HashRunAB[vAbId];
				if (wRt == null)
				{
					wRt = new M2KRunABId(vAbId, this);
					HashRunAB.Add(vAbId, wRt);
				}
				else
				{
					wRt.mz_rc++;
				}
				return wRt;
			}
		}

		/// <summary>
		/// Unlike zNF, never creates an entry. It returns null when the pool holds no entry for
		/// the id: no run going and no ended run whose result is still to be taken.
		/// </summary>
		public M2KRunABId zF(string vAbId)
		{
			lock (HashRunAB)
			{
				M2KRunABId wRt = (M2KRunABId)HashRunAB[vAbId];
				if (wRt == null)
				{
					return null;
				}
				wRt.mz_rc++;
				return wRt;
			}
		}

	}
}
