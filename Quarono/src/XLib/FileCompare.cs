using System.IO;
using System.Linq;

namespace Common.XLib
{
	public class FileCompare
	{
		/// <summary>
		/// Whether the two files hold the same bytes; false when either is missing.
		/// </summary>
		public static bool compare(string vFile1, string vFile2)
		{
			if (!File.Exists(vFile1) || !File.Exists(vFile2)) return false;
			return File.ReadAllBytes(vFile1).SequenceEqual(File.ReadAllBytes(vFile2));
		}
	}
}
