namespace Quarono.XLib
{
	/// <summary>
	/// A cgi_api reply: status, and data as text. The shape of Lib.JM2kRet_Login.
	/// </summary>
	public class JM2kRet : Lib.JM2kRet_Login
	{
	}

	/// <summary>
	/// A cgi_api reply whose data is not read (it may be a list), only its status.
	/// </summary>
	public class JM2kRet0
	{
		public Lib.JM2kRet_Login.mStatus status { get; set; }
	}

	/// <summary>
	/// A reply with the caller's outcome in r: 0 ok, 1 status not 0 (CSV export: empty reply),
	/// 20 transport error, 21 not JSON (CSV export: not CSV), -34 exception.
	/// </summary>
	public class JM2kRet1 : JM2kRet
	{
		public int r { get; set; }
	}
}
