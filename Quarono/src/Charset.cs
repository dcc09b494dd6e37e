/*
 * Turns records of zero-terminated byte fields into strings. Each record carries a charset code in
 * its field at index 3, read as UTF-8. GetEncoding maps that code to an Encoding, falling back to
 * ThisAddIn.g_szUserCharset, and every field of the record is then decoded with it. Fields in any
 * charset other than UTF-8 also go through DecodeUnicodeEntity, which turns numeric character
 * references such as &#65; into characters. BytesArrayToStrings handles one record and
 * ListBytesArrayToListStrings a list of them, each record with its own charset.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Quarono
{
    public class Charset
    {
        /// <summary>
        /// The codes are compared as strings, so they must match the text in field 3 exactly; "01"
        /// would not select UTF-8.
        /// </summary>
        const string MLG_CSET_NONE = "0"; // Unknown - means no conversion attempted
        const string MLG_CSET_UTF8 = "1"; // UTF-8 Unicode
        const string MLG_CSET_BIG5 = "2"; // Traditional Chinese , BIG Five
        const string MLG_CSET_GB2312 = "3"; // Simplified Chinese , GB2312
        const string MLG_CSET_I2022_JP = "4"; // ISO-2022-JP Japanese
        const string MLG_CSET_EUC_KR = "5"; // EUC-KR Korean
        const string MLG_CSET_I8859_1 = "6"; // ISO-8859-1 Western European
        const string MLG_CSET_I8859_2 = "7"; // ISO-8859-2 Eastern European
        const string MLG_CSET_I8859_3 = "8"; // ISO-8859-3 Southern European
        const string MLG_CSET_I8859_4 = "9"; // ISO-8859-4 Northern European
        const string MLG_CSET_EUC_JP = "10"; // EUC-JP Japanese
        const string MLG_CSET_UTF7 = "11"; // UTF-7 Unicode
        const string MLG_CSET_UNICODE = "12"; // UTF-16 Big Endian
        const string MLG_CSET_UTF16LE = "13"; // UTF-16 Little Endian
        const string MLG_CSET_GB18030 = "14"; // GB18030

        private static bool GetEncoding(string szCharset, out Encoding stEncode)
        {
            // The user charset is set first so that a null, NONE or unrecognised code keeps it;
            // every path returns true.
            stEncode = Encoding.GetEncoding(ThisAddIn.g_szUserCharset);
            if (szCharset == null) { ThisAddIn.g_log.Printf(true, "ByteArrayToString: null charset, use user charset."); return true; }
            switch (szCharset)
            {
                case MLG_CSET_NONE:
                    break;
                case MLG_CSET_UTF8:
                    stEncode = Encoding.GetEncoding("utf-8");
                    break;
                case MLG_CSET_BIG5:
                    stEncode = Encoding.GetEncoding("big5");
                    break;
                case MLG_CSET_GB2312:
                    stEncode = Encoding.GetEncoding("gb2312");
                    break;
                case MLG_CSET_I2022_JP:
                    stEncode = Encoding.GetEncoding("iso-2022-jp");
                    break;
                case MLG_CSET_EUC_KR:
                    stEncode = Encoding.GetEncoding("euc-kr");
                    break;
                case MLG_CSET_I8859_1:
                    stEncode = Encoding.GetEncoding("iso-8859-1");
                    break;
                case MLG_CSET_I8859_2:
                    stEncode = Encoding.GetEncoding("iso-8859-2");
                    break;
                case MLG_CSET_I8859_3:
                    stEncode = Encoding.GetEncoding("iso-8859-3");
                    break;
                case MLG_CSET_I8859_4:
                    stEncode = Encoding.GetEncoding("iso-8859-4");
                    break;
                case MLG_CSET_EUC_JP:
                    stEncode = Encoding.GetEncoding("euc-jp");
                    break;
                case MLG_CSET_UTF7:
                    stEncode = Encoding.GetEncoding("utf-7");
                    break;
                case MLG_CSET_UNICODE: // Big Endian
                    // Both UTF-16 choices yield UnicodeEncoding instances, so ByteArrayToString
                    // scans them two bytes at a time.
                    stEncode = Encoding.GetEncoding("utf-16BE");
                    break;
                case MLG_CSET_UTF16LE:
                    stEncode = Encoding.GetEncoding("utf-16");
                    break;
                case MLG_CSET_GB18030:
                    stEncode = Encoding.GetEncoding("gb18030");
                    break;
                default:
                    break;
            }
            return true;
        }

        private static bool ByteArrayToString(byte[] pbtData, Encoding stEncode, out string szData)
        {
            if (pbtData == null || stEncode == null) { szData = null; return false; }
            // Reads up to the first zero byte; UTF-16 up to the first zero character, or to the
            // field's last whole character. Outside UTF-16, a field with no zero byte makes IndexOf
            // return -1 and GetString throw ArgumentOutOfRangeException, so every field must be
            // zero-terminated.
            int nEnd = Array.IndexOf<byte>(pbtData, 0);
            // Example: the little-endian bytes 41 00 00 00 stop the scan at offset 2 and give "A",
            // where the first-zero-byte rule would have stopped at 1.
            if (stEncode is UnicodeEncoding)
            {
                for (nEnd = 0; nEnd + 1 < pbtData.Length && (pbtData[nEnd] != 0 || pbtData[nEnd + 1] != 0); nEnd += 2) { }
            }
            szData = stEncode.GetString(pbtData, 0, nEnd);
            return true;
        }

        public static bool BytesArrayToStrings(byte[][] btData, out string[] szData)
        {
            Encoding stEncode = null;
            szData = null;
            if (btData == null) { return false; }
            // btData needs at least four entries, and fewer throws IndexOutOfRangeException; a
            // null field 3 makes the call return false with szData null.
            if (!ByteArrayToString(btData[3],
                Encoding.UTF8, out string szCharset) ||
                !GetEncoding(szCharset, out stEncode)) { return false; }
            int nLen = btData.Length;
            szData = new string[nLen];

            for (int i = 0; i < nLen; i++)
            {
                // Null fields are skipped and stay null at the same index, so output positions
                // line up with the input.
                if (btData[i] != null)
                {
                    ByteArrayToString(btData[i], stEncode, out szData[i]);
                    if (szCharset.Equals(MLG_CSET_UTF8)) { szData[i] = szData[i]; }
                    else { szData[i] = DecodeUnicodeEntity(szData[i]); }
                }
            }
            return true;
        }

        public static bool ListBytesArrayToListStrings(List<byte[][]> listBtData, out List<string[]> listSzData)
        {
            Encoding stEncode = null;
            listSzData = new List<string[]>();
            if (listBtData == null) { return false; }
            foreach (byte[][] blData in listBtData)
            {
                // A record that fails this check ends the whole call with false; listSzData then
                // holds only the records converted before it.
                if (!ByteArrayToString(blData[3], Encoding.UTF8, out string szCharset) ||
                    !GetEncoding(szCharset, out stEncode)) { return false; }
                int nLen = blData.Length;
                string[] szData = new string[nLen];

                for (int i = 0; i < nLen; i++)
                {
                    if (blData[i] != null)
                    {
                        ByteArrayToString(blData[i], stEncode, out szData[i]);
                        if (szCharset.Equals(MLG_CSET_UTF8)) { szData[i] = szData[i]; }
                        else { szData[i] = DecodeUnicodeEntity(szData[i]); }
                    }
                }
                listSzData.Add(szData);
            }
            return true;
        }

        /// <summary>
        /// Worked example: for "A&amp;#x41;B" it copies "A" and finds the entity from offset 1 to
        /// the ';' at 6. It reads "x41" as base 16 to get 65, appends "A", then copies "B", giving
        /// "AAB". A "d" or "D" prefix is dropped and base 10 kept.
        /// </summary>
        private static string DecodeUnicodeEntity(string szSource)
        {
            string szRes = string.Empty;
            int idx1 = 0;
            int idx2 = 0;
            for (int i = 0; szSource.Length > i; ++i)
            {
                if (-1 == (idx1 = szSource.IndexOf("&#", i)))
                {
                    szRes += szSource.Substring(i);
                    break;
                }
                else { szRes += szSource.Substring(i, idx1 - i); }
                // An "&#" with no later ';' is kept literally with everything after it, and
                // scanning stops.
                if (-1 == (idx2 = szSource.IndexOf(";", idx1)))
                {
                    szRes += szSource.Substring(idx1);
                    break;
                }
                // Jumping to the ';' and letting ++i step past it resumes the scan just after the
                // entity.
                i = idx2;
                string szchr = szSource.Substring(idx1 + 2, idx2 - idx1 - 2);
                try
                {
                    int nBase = 10;
                    char c = szchr[0];
                    if ('x' == c || 'X' == c)
                    {
                        nBase = 16;
                        szchr = szchr.Substring(1);
                    }
                    if ('d' == c || 'D' == c) { szchr = szchr.Substring(1); }
                    int nCodePoint = Convert.ToInt32(szchr, nBase);
                    // Code points above 0xFFFF become a surrogate pair.
                    szRes += char.ConvertFromUtf32(nCodePoint);
                }
                catch (Exception e)
                {
                    // Malformed entities are kept as the raw text from "&#" to ';'. "&#;" fails on
                    // szchr[0] with IndexOutOfRangeException, "&#zz;" fails with FormatException,
                    // and "&#xD800;" fails in ConvertFromUtf32 with ArgumentOutOfRangeException.
                    // Types are matched exactly, so any other exception is only logged and that
                    // entity adds no text.
                    if (typeof(FormatException) == e.GetType() ||
                        typeof(ArgumentOutOfRangeException) == e.GetType() ||
                        typeof(IndexOutOfRangeException) == e.GetType() ||
                        typeof(OverflowException) == e.GetType())
                    {
                        szRes += szSource.Substring(idx1, (idx2 - idx1 + 1));
                    }
                    else { ThisAddIn.g_log.Printf(true, string.Format("DecodeUnicodeEntity: ERRMSG='{0}'", e.Message)); }
                }
            }
            return szRes;
        }
    }
}
