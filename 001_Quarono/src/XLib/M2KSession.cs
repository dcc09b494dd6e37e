using System;

namespace Quarono.XLib
{
	// Placeholder until issue "Contacts picker: address-book engine and page" writes the engine.
	public class M2KSession
	{
		public string mLoginCookieD;
		public string mA;
		public string mBaseDir;
		public M2KRunABId_Pool m_runab_pool = new M2KRunABId_Pool();
		public M2KSession(string vLogFolder) { throw new NotImplementedException("Contacts picker issue"); }
		public JM2kRet1 login26(string vSite, bool vSSL, string vA, string vP) { throw new NotImplementedException("Contacts picker issue"); }
		public string jOutAbDirA() { throw new NotImplementedException("Contacts picker issue"); }
		public string jOutDirContactsA(int iDir) { throw new NotImplementedException("Contacts picker issue"); }
		public int startSearchUsr(string vQuery) { throw new NotImplementedException("Contacts picker issue"); }
		public int j2OutSearchUsr(out string oJson, int n, RunT t) { throw new NotImplementedException("Contacts picker issue"); }
	}

	// Placeholder until issue "Contacts picker: address-book engine and page" writes the engine.
	public class M2KRunABId : RunT
	{
		public int mz_rc, mz_stat, mz_result, tId;
		public DateTime mz_tOver;
		public string m_AbId, m_fnamepfx;
		public M2KSession m_session;
		public M2KRunABId() { }
		public M2KRunABId(string vAbId, M2KRunABId_Pool vPool) { throw new NotImplementedException("Contacts picker issue"); }
		public void ctor(DateTime vBeg, string vA, string vAbId, int vAbType, M2KSession vSession) { throw new NotImplementedException("Contacts picker issue"); }
		public void ctorF(M2KRunABId vRun) { throw new NotImplementedException("Contacts picker issue"); }
		public void zRmRef() { throw new NotImplementedException("Contacts picker issue"); }
		public int loadAbId_S() { throw new NotImplementedException("Contacts picker issue"); }
		public int downloadAbId(string vPfx) { throw new NotImplementedException("Contacts picker issue"); }
		public void zRunStarted() { throw new NotImplementedException("Contacts picker issue"); }
		public void zRunOver(int vResult) { throw new NotImplementedException("Contacts picker issue"); }
	}
}
