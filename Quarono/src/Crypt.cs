/*
 * Turns strings into bytes and back, mainly with AES. The key and IV are rebuilt from two fixed
 * ASCII strings on every call: they pass through AES_KeyGenerate and are then hashed with MD5, or
 * with SHA256 and SHA1 if MD5 fails. The results go into two static fields that AES_Encrypt and
 * AES_Decrypt read right after. If the AES path returns null, Encrypt and Decrypt fall back to
 * Base64 over Encoding.Default bytes, so Decrypt can read output from either path of Encrypt.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Quarono
{
    public class Crypt
    {
        /// <summary>
        /// keys and vectors for AES
        /// generating with MD5 or SHA checksum
        /// </summary>
        private static byte[] sg_btKeyData;
        private static byte[] sg_btIVData;

        /// <summary>
        /// set keys, initialization vector for AES
        /// keys and vectors come from MD5 or SHA checksum
        /// </summary>
        /// <returns>true - success, false - fail</returns>
        private static bool AES_SetKeys()
        {
            byte[] btKeyData = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER");
            byte[] btIVData = Encoding.ASCII.GetBytes("AES_IV_PLACEHOLDER");
            byte[] btIVData2 = new byte[16];

            // KeyData, IVData set with MD5
            try
            {
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_SetKeys: init stMD5");
                // MD5 gives 16-byte hashes, so this path uses a 16-byte key, which means AES-128,
                // with a 16-byte IV.
                MD5CryptoServiceProvider stMD5 = new MD5CryptoServiceProvider();

                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_SetKeys: init Key and IV with MD5");
                sg_btKeyData = stMD5.ComputeHash(AES_KeyGenerate(btKeyData));
                sg_btIVData = stMD5.ComputeHash(AES_KeyGenerate(btIVData));

                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_SetKeys: init Key and IV with MD5 success");
                return true;
            }
            catch (Exception ex)
            {
                ThisAddIn.g_log.Printf(true, $"AES_SetKeys: init Key and IV with MD5 failed, ERRMSG='{ex.Message}'");
            }

            // KeyData, IVData set with SHA1
            try
            {
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_SetKeys: init stSHA1");
                SHA1CryptoServiceProvider stSHA1 = new SHA1CryptoServiceProvider();

                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_SetKeys: init stSHA256");
                SHA256CryptoServiceProvider stSHA256 = new SHA256CryptoServiceProvider();

                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_SetKeys: init Key and IV with SHA256 and SHA1");
                // This fallback uses a 32-byte SHA256 key, which means AES-256, and the first 16
                // of SHA1's 20 bytes as the IV. Data written with one key path cannot be read back
                // with keys from the other path.
                sg_btKeyData = stSHA256.ComputeHash(AES_KeyGenerate(btKeyData));
                Buffer.BlockCopy(stSHA1.ComputeHash(AES_KeyGenerate(btIVData)), 0, btIVData2, 0, 16);
                sg_btIVData = btIVData2;

                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_SetKeys: init Key and IV with SHA256 and SHA1 success");
                return true;
            }
            catch (Exception ex)
            {
                ThisAddIn.g_log.Printf(true, $"AES_SetKeys: init Key and IV with SHA256 and SHA1 failed ERRMSG='{ex.Message}'");
            }

            // False makes both AES methods return null, which sends their callers to the Base64
            // path.
            return false;
        }

        /// <summary>
        /// encrypt str, returns cipher-text as a sequence of bytes data
        /// </summary>
        public static byte[] Encrypt(string szPlainText)
        {
            byte[] btOutput = null;

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Encrypt: start encrypt");
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Encrypt: try advanced encrypt");
            btOutput = AES_Encrypt(szPlainText);
            // Null means the AES path failed. An empty plaintext is not a failure here, because
            // AES_Encrypt returns an empty array for it.
            if (btOutput == null)
            {
                try
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Encrypt: try normal encrypt");
                    string szEnPlain = Convert.ToBase64String(Encoding.Default.GetBytes(szPlainText));
                    btOutput = Encoding.Default.GetBytes(szEnPlain);
                }
                catch (Exception ex)
                {
                    ThisAddIn.g_log.Printf(true, $"Encrypt: encrypt failed, ERRMSG='{ex.Message}'");
                    // An empty array signals that both paths failed.
                    btOutput = new byte[0];
                }
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Encrypt: end encrypt");
            return btOutput;
        }

        /// <summary>
        /// decrypt cipher-text as a sequence of bytes data, returns str
        /// </summary>
        public static string Decrypt(byte[] btCipherText)
        {
            string szDePlain = null;

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Decrypt: start decrypt");
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Decrypt: try advanced decrypt");
            szDePlain = AES_Decrypt(btCipherText);
            if (szDePlain == null)
            {
                try
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Decrypt: try normal decrypt");
                    // Input that is not AES output usually fails the AES step, and its padding
                    // error returns null, so it reaches this Base64 path.
                    byte[] btEnPlain = Convert.FromBase64String(Encoding.Default.GetString(btCipherText));
                    szDePlain = Encoding.Default.GetString(btEnPlain);
                }
                catch (Exception ex)
                {
                    ThisAddIn.g_log.Printf(true, $"Decrypt: decrypt failed, ERRMSG='{ex.Message}'");
                    // An empty string is returned when both paths fail.
                    szDePlain = "";
                }
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "Decrypt: end decrypt");
            return szDePlain;
        }

        /// <summary>
        /// encrypt an str, returns cipher-text as a sequence of bytes data
        /// </summary>
        private static byte[] AES_Encrypt(string szPlainText)
        {
            byte[] btOutput = null;

            // set Key, IV
            if (!AES_SetKeys())
            {
                return null;
            }

            // check arguments
            try
            {
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Encrypt: check arguments");
                // szPlainText check
                if (szPlainText == null || szPlainText.Length <= 0)
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Encrypt: szPlainText is null or its length <= 0");
                    // Returns an empty array rather than null, so Encrypt does not fall back to
                    // Base64 for empty input.
                    return new byte[0];
                }
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Encrypt: complete check szPlainText");

                // KeyData check
                if (sg_btKeyData == null || sg_btKeyData.Length == 0)
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Encrypt: sg_btKey is null or its length <= 0");
                    return null;
                }
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Encrypt: complete check sg_btKey");

                // IVData check
                if (sg_btIVData == null || sg_btIVData.Length == 0)
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Encrypt: sg_btIV is null or its length <= 0");
                    return null;
                }
            }
            catch (Exception ex)
            {
                ThisAddIn.g_log.Printf(true, $"AES_Encrypt: check arguments failed ERRMSG='{ex.Message}'");
                return null;
            }

            // do encrypt
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Encrypt: do encrypt");
            try
            {
                // create algorithm and encryptor with Key and IV
                using (Aes stAES = Aes.Create())
                {
                    stAES.Key = sg_btKeyData;
                    stAES.IV = sg_btIVData;
                    // Aes.Create uses CBC mode with PKCS7 padding unless told otherwise, so the
                    // output length is the UTF-8 text length rounded up to the next multiple of
                    // 16. For example, 5 bytes become 16 and 16 bytes become 32.
                    ICryptoTransform stEncryptor = stAES.CreateEncryptor(stAES.Key, stAES.IV);

                    // create Stream with memory between algorithm and stEncryptor
                    using (MemoryStream stMS = new MemoryStream())
                    {
                        // create Stream between stEncryptor and szPlainText
                        using (CryptoStream stCS = new CryptoStream(stMS, stEncryptor, CryptoStreamMode.Write))
                        {
                            // write szPlainText to stCS stream, and convert it to btCiphertext(btOutput)
                            using (StreamWriter stSW = new StreamWriter(stCS))
                            {
                                // StreamWriter writes UTF-8 without a byte order mark. Closing the
                                // writer here also closes the CryptoStream, which writes the final
                                // padded block.
                                stSW.Write(szPlainText);
                            }

                            // This must come after the writer's using block, or the last block
                            // would be missing. ToArray still works on a closed MemoryStream.
                            btOutput = stMS.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThisAddIn.g_log.Printf(true, $"AES_Encrypt: ERRMSG='{ex.Message}'");
                return null;
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Encrypt: complete encrypt");
            return btOutput;
        }

        /// <summary>
        /// decrypt cipher-text as a sequence of bytes, returns str
        /// </summary>
        private static string AES_Decrypt(byte[] btCipherText)
        {
            string szOutput = null;

            // set Key, IV
            if (!AES_SetKeys())
            {
                return null;
            }

            // check arguments
            try
            {
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Decrypt: check arguments");
                // btCipherText check
                if (btCipherText == null || btCipherText.Length == 0)
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Decrypt: btCipherText is null or its length <= 0");
                    // Empty input decrypts to an empty string, matching the empty array Encrypt
                    // returns for empty text.
                    return "";
                }
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Decrypt: complete check btCipherText");

                // KeyData check
                if (sg_btKeyData == null || sg_btKeyData.Length == 0)
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Decrypt: sg_btKey is null or its length <= 0");
                    return null;
                }
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Decrypt: complete check sg_btKey");

                // IVData check
                if (sg_btIVData == null || sg_btIVData.Length == 0)
                {
                    ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Decrypt: sg_btIV is null or its length <= 0");
                    return null;
                }
            }
            catch (Exception ex)
            {
                ThisAddIn.g_log.Printf(true, $"AES_Decrypt: check arguments failed ERRMSG='{ex.Message}'");
                return null;
            }

            // do decrypt
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Decrypt: do decrypt");
            try
            {
                // create algorithm and decryptor with Key and IV
                using (Aes stAES = Aes.Create())
                {
                    stAES.Key = sg_btKeyData;
                    stAES.IV = sg_btIVData;
                    ICryptoTransform stDecryptor = stAES.CreateDecryptor(stAES.Key, stAES.IV);

                    // create Stream with content of btCipherText
                    using (MemoryStream stMS = new MemoryStream(btCipherText))
                    {
                        // create Stream between stDecryptor and content of MemoryStream
                        using (CryptoStream stCS = new CryptoStream(stMS, stDecryptor, CryptoStreamMode.Read))
                        {
                            // read decrypted text from stCS stream into szOutput
                            using (StreamReader stSR = new StreamReader(stCS))
                            {
                                // Reads as UTF-8, matching the encoding used by the writer in
                                // AES_Encrypt. A wrong key or non-AES input usually throws here or
                                // on the final block, and the catch below turns that into null.
                                szOutput = stSR.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ThisAddIn.g_log.Printf(true, $"AES_Decrypt: ERRMSG='{ex.Message}'");
                return null;
            }

            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, "AES_Decrypt: complete decrypt");
            return szOutput;
        }

        /// <summary>
        ///  key data generating
        /// </summary>
        private static byte[] AES_KeyGenerate(byte[] btKey)
        {
            int nKeyLen = 0;
            byte[] btKeyData = null;

            // check argument
            if (btKey == null || btKey.Length == 0)
            {
                // An empty result still hashes normally, so AES_SetKeys does not fail for empty
                // input.
                return new byte[0];
            }

            // key generate
            nKeyLen = btKey.Length / 2;
            // The result is half the input length, rounded down; for example, a 10-byte input
            // gives 5 bytes.
            btKeyData = new byte[nKeyLen];

            // Only even positions are filled, each from the same position of the input, so with 5
            // bytes, positions 0, 2 and 4 are copied and positions 1 and 3 stay zero.
            for (int i = 0; i < nKeyLen; i += 2)
            {
                btKeyData[i] = btKey[i];
            }

            return btKeyData;
        }
    }
}
