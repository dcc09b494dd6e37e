/*
 * Turns CSV text held as bytes into a list of records, each an array of byte-array fields, and
 * turns string records back into comma-joined CSV text. CSV_Parse builds an MPSR_CSVHandle over
 * the buffer and calls MPSR_CSVParse once per record; that call walks forward from a shared cursor
 * and appends each field through MPSR_CSVFieldPut into a growing field array. CSV_Parse copies
 * that array before the next parse call, because the next call frees it. CSV_Compose is
 * independent of the handle and can report progress to a BackgroundWorker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Quarono
{
    public class CSV
    {
        #region CSV Parse/Compose

        /// <summary>
        /// Only nDataSize bytes of szCSVData are treated as CSV data. Parsing stops at the first
        /// call that does not return 1; an empty record at the start of a call is one such case.
        /// Records with no fields are logged and skipped.
        /// </summary>
        public static void CSV_Parse(byte[] szCSVData, int nDataSize, out List<byte[][]> itemData)
        {
            int nLineNum = 0, nFieldNum = 0;
            // The handle starts with no field array and zero capacity, so the first
            // MPSR_CSVFieldPut grows it to the default size.
            var stCSV = new MPSR_CSVHandle(szCSVData, nDataSize, 0, null, 0, 0);

            itemData = new List<byte[][]>();

            while (stCSV.MPSR_CSVParse() == 1)
            {
                nFieldNum = stCSV.MPSR_CSVFieldNum();
                nLineNum++;

                if (nFieldNum < 1)
                {
                    ThisAddIn.g_log.Printf(true, $"CSV_Parse: format error in line {nLineNum}");
                    continue;
                }

                // The Clone is needed because the next MPSR_CSVParse runs s_FieldBufFree, which
                // nulls every slot of the shared array in place. The copy has the full capacity of
                // that array, at least 128 slots, so slots after the record's fields hold null;
                // use MPSR_CSVFieldNum for the real count.
                itemData.Add((byte[][])(stCSV.MPSR_CSVFieldsGet()).Clone());
            }

            stCSV.MPSR_CSVClose();
        }

        /// <summary>
        /// Each record becomes its items joined by commas plus a newline, with no quoting or
        /// escaping, so an item that contains a comma or newline changes the field layout. An empty
        /// list yields an empty string. If the worker is cancelled, szCSVData keeps only the
        /// records composed so far.
        /// </summary>
        public static void CSV_Compose(BackgroundWorker stBW, int[] pnProgress, List<string[]> itemData, out string szCSVData)
        {
            int nCnt = 0, nRecNo = 0;
            nCnt = itemData.Count;
            szCSVData = "";

            foreach (var item in itemData)
            {
                // compose szCSVData
                szCSVData += string.Join(",", item) + "\n";

                // update progress
                nRecNo++;
                // When a worker is given, pnProgress must hold at least two entries. The fraction
                // is records done over the total; for example, after the 2nd of 4 records it is
                // 0.5. The loop body runs only when the count is at least 1, so the division is
                // never by zero.
                if (stBW != null)
                {
                    stBW.ReportProgress((int)Constants.PROGRESS_MODE.SET_PROGRESS2, new List<object>()
                    {
                        pnProgress[0],
                        pnProgress[1],
                        ((float)nRecNo / nCnt)
                    });
                }

                // check cancel
                if (stBW != null && stBW.CancellationPending)
                {
                    return;
                }
            }
        }
        #endregion

        #region CSV Function

        /// <summary>
        /// The handle holds a cursor into one data buffer and the fields of the most recent record.
        /// Call MPSR_CSVParse repeatedly to read records in order, then MPSR_CSVClose.
        /// MPSR_CSVRewind resets the cursor so reading starts from the beginning again.
        /// </summary>
        public class MPSR_CSVHandle
        {
            const char MPSR_CSV_SEPERATOR = ',';

            /// <summary>
            /// This is the smallest capacity the field array takes when it first grows.
            /// </summary>
            const int MPSR_CSV_DEF_FIELDS = 128;

            /// <summary>
            /// This is the size of the per-field work buffer. One byte is always left for the
            /// terminating zero, so a field keeps at most 32766 bytes, and longer input is cut off.
            /// </summary>
            private const int MAX_CSV_FIELD_LEN = 32767;

            /* csv格式数据 */
            private byte[] g_pcData;

            /* csv数据长度 */
            private int g_nDataLen;

            /* csv数据处理当前访问游标 */
            private int g_nPos;

            /* 指向字段起始地址组成的指针列表 */
            private byte[][] g_ppcFields;

            /* 当前csv行记录字段数 */
            private int g_nFieldNum;

            /* 指向的字段个数 */
            private int g_nMaxFields;

            /// <summary>
            /// This is the zero byte written after each field's bytes in the work buffer.
            /// </summary>
            private byte B_END = Convert.ToByte('\0');

            public MPSR_CSVHandle(
                byte[] pcData, int nDataLen, int nPos,
                byte[][] ppcFields, int nFieldNum, int nMaxFields)
            {
                g_pcData = pcData;
                g_nDataLen = nDataLen;
                g_nPos = nPos;
                g_ppcFields = ppcFields;
                g_nFieldNum = nFieldNum;
                g_nMaxFields = nMaxFields;
            }

            public void MPSR_CSVRewind()
            {
                g_nPos = 0;
            }

            /// <summary>
            /// Returns 1 when a record was read, with its fields available until the next call.
            /// Returns -1 if the cursor is past the data, or if only line breaks remain, or if the
            /// record is empty. nTraces is 0 while skipping the spaces before a field and 1 inside
            /// a field. nQuoteBgn is 0 for an unquoted field, 1 inside quotes and 2 after the
            /// closing quote.
            /// </summary>
            public int MPSR_CSVParse()
            {
                byte[] szQuoteBuf = new byte[MAX_CSV_FIELD_LEN];
                byte[] szValidField = null;

                int nTraces = 0, nQuoteBgn = 0, nTrace = 0;

                if (g_nPos > g_nDataLen)
                {
                    return -1;
                }

                // Clears the previous record's fields before collecting new ones.
                s_FieldBufFree();

                int i_remind = g_nPos;
                int i_walk = g_nPos;

                for (; i_walk <= g_nDataLen; i_walk++)
                {
                    if (i_walk == i_remind)
                    {
                        // At the start of a record, CR and LF bytes are skipped. This consumes the
                        // LF of a CRLF left by the previous call, along with any blank lines.
                        if (13 == g_pcData[i_walk] || 10 == g_pcData[i_walk])
                        {
                            i_remind = i_walk + 1;
                            if (i_remind < g_nDataLen)
                            {
                                continue;
                            }
                            return -1;
                        }
                    }

                    if (nTraces == 0)
                    {
                        if (' ' == g_pcData[i_walk])
                        {
                            continue;
                        }
                        nTraces = 1;

                        // An opening quote is not stored. Inside quotes, commas and line breaks
                        // are kept as data, because the separator checks run only in the unquoted
                        // branch.
                        if ('\"' == g_pcData[i_walk])
                        {
                            nQuoteBgn = 1;
                            continue;
                        }

                        nQuoteBgn = 0;
                    }

                    if (nTraces == 1)
                    {
                        if (1 == nQuoteBgn)
                        {
                            if ('\"' == g_pcData[i_walk])
                            {
                                // A doubled quote inside a quoted field keeps one quote: the first
                                // is skipped here and the second is stored below. For example,
                                // "a""b" is stored as a"b" and then trimmed to a"b.
                                if ('\"' == g_pcData[i_walk + 1])
                                {
                                    i_walk++;
                                }
                                else
                                {
                                    // The closing quote is still stored in the buffer and removed
                                    // later by s_TailSpaceTrunc. From here on the field is read as
                                    // unquoted, so the next comma or line break ends it.
                                    nQuoteBgn = 2;
                                }
                            }
                        }
                        else
                        {
                            if (MPSR_CSV_SEPERATOR == g_pcData[i_walk])
                            {
                                nTraces = 0;

                                szQuoteBuf[nTrace] = B_END;

                                szValidField = s_TailSpaceTrunc(szQuoteBuf, nQuoteBgn);
                                MPSR_CSVFieldPut(szValidField);

                                Array.Clear(szQuoteBuf, 0, MAX_CSV_FIELD_LEN);

                                nTrace = 0; // 初始化下棒操作的标识
                                continue;
                            }
                            else if (13 == g_pcData[i_walk] || 10 == g_pcData[i_walk] || g_pcData[i_walk] == 0)
                            {
                                // A CR, LF or zero byte ends the record. If the line has no bytes
                                // and no fields yet, the cursor moves past it and -1 is returned.
                                nTraces = 0;
                                if (nTrace == 0 && g_nFieldNum == 0)
                                {
                                    g_nPos = i_walk + 1;
                                    return -1;
                                }

                                szQuoteBuf[nTrace] = B_END;

                                szValidField = s_TailSpaceTrunc(szQuoteBuf, nQuoteBgn);
                                MPSR_CSVFieldPut(szValidField);

                                break;
                            }
                        }

                        // Bytes past the buffer limit are dropped, but the scan continues so the
                        // separator or line end is still found.
                        if (nTrace < MAX_CSV_FIELD_LEN - 1)
                        {
                            szQuoteBuf[nTrace] = g_pcData[i_walk];
                            nTrace++;
                        }
                    }
                }

                // The cursor moves one past the byte that ended the record, so the next call
                // starts on the following line.
                g_nPos = i_walk + 1;

                return 1;
            }

            public byte[][] MPSR_CSVFieldsGet()
            {
                return g_ppcFields;
            }

            /// <summary>
            /// Indexes are checked against the current record's field count, not against the
            /// capacity, and a bad index gives null.
            /// </summary>
            public byte[] MPSR_CSVFieldGet(int nFieldIdx)
            {
                if (0 > nFieldIdx || nFieldIdx >= g_nFieldNum)
                {
                    return null;
                }

                return g_ppcFields[nFieldIdx];
            }

            public int MPSR_CSVFieldSet(int nFieldIdx, byte[] szFieldValue)
            {
                if (0 > nFieldIdx || nFieldIdx >= g_nFieldNum)
                {
                    return -1;
                }

                g_ppcFields[nFieldIdx] = szFieldValue;

                return 0;
            }

            /// <summary>
            /// A null value is rejected with -1. If the capacity check fails, the value is not
            /// stored, but the method still returns 0.
            /// </summary>
            public int MPSR_CSVFieldPut(byte[] szFieldValue)
            {
                if (szFieldValue == null)
                {
                    return -1;
                }
                if (0 == s_FieldBufCheck(g_nFieldNum + 1))
                {
                    g_ppcFields[g_nFieldNum] = szFieldValue;
                    g_nFieldNum++;
                }

                return 0;
            }

            public int MPSR_CSVFieldNum()
            {
                return g_nFieldNum;
            }

            public void MPSR_CSVClose()
            {
                s_FieldBufFree();
            }

            /// <summary>
            /// Nulls each used slot in place and then drops the array and resets both counts. Any
            /// outside reference to the array sees null slots, which is why CSV_Parse clones it.
            /// </summary>
            private void s_FieldBufFree()
            {
                for (int it = 0; it < g_nFieldNum; it++)
                {
                    g_ppcFields[it] = null;
                }
                g_ppcFields = null;
                g_nMaxFields = 0;
                g_nFieldNum = 0;
            }

            /// <summary>
            /// Finds the last nonzero byte before the buffer's final slot and copies up to it into
            /// an array one byte longer, so the result always ends with a zero. Spaces are not
            /// removed. For a quoted field whose last byte is a quote, that quote is left out; for
            /// a"b" (i = 3) the result is a"b followed by two zeros.
            /// </summary>
            private byte[] s_TailSpaceTrunc(byte[] szFieldBuf, int nQuoteBgn)
            {
                int nValidLen = 0;

                if (szFieldBuf == null)
                {
                    nValidLen = -1;
                }
                else
                {
                    nValidLen = szFieldBuf.Length - 1;
                }

                int i = nValidLen - 1;
                for (; i >= 0; i--)
                {
                    if (szFieldBuf[i] != 0)
                    {
                        break;
                    }
                }

                // Sized to the field, with the zero that ends it.
                byte[] szFieldBufTrunc = new byte[i + 2];
                if (0 <= i)
                {
                    if (nQuoteBgn > 0 && '\"' == szFieldBuf[i])
                    {
                        Array.Copy(szFieldBuf, szFieldBufTrunc, i);
                    }
                    else
                    {
                        Array.Copy(szFieldBuf, szFieldBufTrunc, i + 1);
                    }
                }

                return szFieldBufTrunc;
            }

            /// <summary>
            /// Returns 0 when at least nNeedFields slots exist, growing the array if needed, and
            /// returns -51 for a non-positive request. Array.Resize keeps the existing entries.
            /// </summary>
            private int s_FieldBufCheck(int nNeedFields)
            {
                int nNewFields;

                if (0 >= nNeedFields)
                {
                    return -51;
                }

                if (g_nMaxFields >= nNeedFields)
                {
                    return 0;
                }

                /* 扩大指针空间 */
                nNewFields = g_nMaxFields;
                if (MPSR_CSV_DEF_FIELDS > nNewFields)
                {
                    nNewFields = MPSR_CSV_DEF_FIELDS;
                }
                // Capacity starts at 128 and grows by half each time, for example 128, then 192,
                // then 288, until it is large enough.
                while (nNewFields < nNeedFields)
                {
                    nNewFields = (int)(nNewFields * 1.5);
                }

                Array.Resize(ref g_ppcFields, nNewFields);
                if (g_ppcFields == null)
                {
                    return -52;
                }
                g_nMaxFields = nNewFields;

                return 0;
            }
        }
        #endregion
    }
}
