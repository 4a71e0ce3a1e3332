/*
 * Wraps the native LOCKetCore calls and the .NET hashing and random APIs behind helpers that take
 * and return strings. Each native wrapper encodes its inputs as UTF-8 byte arrays and passes a ref
 * to the first byte with the length. It then reads the result from a StringBuilder, or from a
 * 3000-byte buffer cut down to the length the native side reports. GetRSAKeyPair,
 * EncryptUserPrivateKey and DecryptUserPrivateKey all run the passcode through GetPBKDF2Str first,
 * so all three apply the same derivation to it. The other helpers convert between text, bytes and
 * hex, and produce SHA1 digests and random hex strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LOCKet
{
    public class LocketCryptor
    {
        public static String GetPBKDF2Str(String str)
        {
            // Hashes the input to 40 lowercase hex characters first. The last argument to
            // CreateHash is the SHA1 of that hash, so it is derived from the input and nothing
            // random is supplied from here.
            String strSha1 = GetStrSHA1(str);
            return PasswordHash.CreateHash(strSha1, 32, 5000, GetStrSHA1(strSha1));
        }

        public static String ConvertStr2Hex(String str)
        {
            // Example: "Ab" gives bytes 0x41 0x62, which BitConverter renders as "41-62". Removing
            // the dashes gives "4162", in uppercase. ConvertHex2String reverses this.
            byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(str);
            String hexStr = BitConverter.ToString(utf8Bytes);
            hexStr = hexStr.Replace("-", "");
            return hexStr;
        }

        public static void GetRSAKeyPair(String kk, out String pk, out String pv)
        {
            pk = pv = String.Empty;
            // kk goes through the same derivation that EncryptUserPrivateKey and
            // DecryptUserPrivateKey apply. A passcode used here therefore matches the passcode
            // later given to those methods.
            String strTemp = GetPBKDF2Str(kk);
            byte[] bytKK = System.Text.Encoding.UTF8.GetBytes(strTemp);

            StringBuilder hexPk = new StringBuilder(3000);
            StringBuilder hexPv = new StringBuilder(3000);

            LocketCoreApi.GenerateRSAKeyPair(ref bytKK[0], bytKK.Length, hexPk, hexPv);

            pk = hexPk.ToString();
            pv = hexPv.ToString();
        }

        public static String DecryptUserPrivateKey(String pvHex, String rawKk)
        {
            rawKk = GetPBKDF2Str(rawKk);
            byte[] By_pvHex = System.Text.Encoding.UTF8.GetBytes(pvHex);
            byte[] By_kk = System.Text.Encoding.UTF8.GetBytes(rawKk);


            // resultLen starts at 0 and the native call sets it. The whole 3000-byte buffer is
            // decoded, then Remove keeps the first resultLen characters. That trim assumes
            // single-byte output such as hex, since resultLen counts bytes but Remove counts
            // characters.
            byte[] result = new byte[3000];
            int resultLen = 0;
            LocketCoreApi.DecryptPVKeyWithKK(ref By_pvHex[0], By_pvHex.Length, ref By_kk[0], By_kk.Length, ref result[0], ref resultLen);

            String ret = System.Text.Encoding.UTF8.GetString(result);
            ret = ret.Remove(resultLen);
            return ret;
        }

        public static String EncryptUserPrivateKey(String pvHex, String kk)
        {
            // Uses the same kk derivation as DecryptUserPrivateKey, so text encrypted here can be
            // decrypted there with the same passcode.
            kk = GetPBKDF2Str(kk);

            byte[] By_pvHex = System.Text.Encoding.UTF8.GetBytes(pvHex);
            byte[] By_kk = System.Text.Encoding.UTF8.GetBytes(kk);

            StringBuilder enResult = new StringBuilder(3000);
            LocketCoreApi.EncryptStringWithKey(ref By_kk[0], By_kk.Length, ref By_pvHex[0], By_pvHex.Length, enResult);
            return enResult.ToString();
        }

        public static String AESEncrypt(String source, String key, String iv)
        {
            // Returning early on null or empty also avoids indexing [0] of an empty byte array for
            // the native call.
            if (String.IsNullOrEmpty(source))
            {
                return String.Empty;
            }

            byte[] By_Source = System.Text.Encoding.UTF8.GetBytes(source);
            byte[] By_Key = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] By_Iv = System.Text.Encoding.UTF8.GetBytes(iv);

            // The builder's capacity grows with the source length, so longer text gets a larger
            // buffer for the hex result.
            StringBuilder enResult = new StringBuilder(39 * source.Length);
            // iv.Length is the character count, which equals the UTF-8 byte count only when iv is
            // ASCII.
            LocketCoreApi.AESEncryptString(ref By_Source[0], By_Source.Length, ref By_Key[0], By_Key.Length, ref By_Iv[0], iv.Length, enResult);
            return enResult.ToString();
        }

        public static String AESDecrypt(String sourceHex, String rawKey, String iv)
        {
            // Empty input returns an empty string, which keeps the [0] index below valid.
            if (String.IsNullOrEmpty(sourceHex))
            {
                return String.Empty;
            }

            byte[] By_SourceHex = System.Text.Encoding.UTF8.GetBytes(sourceHex);
            byte[] By_Key = System.Text.Encoding.UTF8.GetBytes(rawKey);
            byte[] By_iv = System.Text.Encoding.UTF8.GetBytes(iv);


            // Capacity is three characters per input hex character, giving room for the decrypted
            // text.
            StringBuilder deResult = new StringBuilder(3 * sourceHex.Length);

            LocketCoreApi.AESDecryptString(ref By_SourceHex[0], By_SourceHex.Length, ref By_Key[0], By_Key.Length, ref By_iv[0], iv.Length, deResult);

            return deResult.ToString();
        }

        public static String AESDecryptWithKeyHex(String sourceHex, String keyhex, String iv)
        {
            if (String.IsNullOrEmpty(sourceHex))
            {
                return String.Empty;
            }

            byte[] By_SourceHex = System.Text.Encoding.UTF8.GetBytes(sourceHex);
            // Unlike AESDecrypt, the key is turned from hex into raw bytes, not UTF-8 text. A
            // 64-character key becomes 32 bytes, and an odd trailing character is dropped.
            byte[] By_Key = ConvertHex2Byte(keyhex);
            byte[] By_iv = System.Text.Encoding.UTF8.GetBytes(iv);


            StringBuilder deResult = new StringBuilder(3 * sourceHex.Length);

            LocketCoreApi.AESDecryptString(ref By_SourceHex[0], By_SourceHex.Length, ref By_Key[0], By_Key.Length, ref By_iv[0], iv.Length, deResult);

            return deResult.ToString();
        }

        public static String AESDecryptVDiskToken(String en_token)
        {
            if (String.IsNullOrEmpty(en_token)) return String.Empty;

            // The last 64 hex characters hold the key and everything before them is ciphertext. A
            // 128-character token splits into 64 characters of ciphertext and 64 of key. Tokens
            // shorter than 64 characters make Substring throw ArgumentOutOfRangeException.
            String hexKey = en_token.Substring(en_token.Length - 64);
            String hexEnToken = en_token.Substring(0, en_token.Length - 64);

            // The decryption yields hex, which is converted to UTF-8 text and parsed into a
            // dictionary before the access-token field is read.
            String deStr = ConvertHex2String(AESDecryptWithKeyHex(hexEnToken, hexKey, LocketConstant.LKT_SHARE_CONNECTIONS_IV));

            Dictionary<String, Object> tokenDic = LocketString.Convert2Dictionary(deStr);

            return LocketDictionary.GetStringValue(tokenDic, LocketConstant.VDISK_FIELD_ACCESSTOKEN);
        }

        public static String AESDecryptVDiskRefToken(String en_token)
        {
            if (String.IsNullOrEmpty(en_token)) return String.Empty;

            // Same layout and steps as AESDecryptVDiskToken; only the dictionary field read at the
            // end differs.
            String hexKey = en_token.Substring(en_token.Length - 64);
            String hexEnToken = en_token.Substring(0, en_token.Length - 64);

            String deStr = ConvertHex2String(AESDecryptWithKeyHex(hexEnToken, hexKey, LocketConstant.LKT_SHARE_CONNECTIONS_IV));

            Dictionary<String, Object> tokenDic = LocketString.Convert2Dictionary(deStr);

            return LocketDictionary.GetStringValue(tokenDic, LocketConstant.VDISK_FIELD_REFACCTOKEN);
        }

        public static String GetCompletePv(String passcode)
        {
            // The stored private key is read from the LocketDataCenter singleton's account info
            // and decrypted with the passcode, so that account info must be loaded first.
            if (String.IsNullOrEmpty(passcode)) throw new Exception("Need Passcode to decrypt private key");
            //解密用户的私钥
            return LocketCryptor.DecryptUserPrivateKey(LocketDataCenter.Instance.AccountInfo.UserPrivateKey, passcode);
        }

        #region SHA1加密
        /// <summary>
        /// 计算字符串的sha1
        /// </summary>
        /// <param name="str">输入字符串</param>
        /// <returns>字符串的sha1</returns>
        public static String GetStrSHA1(String str)
        {
            // ASCIIEncoding turns every non-ASCII character into '?', so strings that differ only
            // in such characters hash the same. The result is 40 lowercase hex characters.
            SHA1CryptoServiceProvider SHA1CSP = new SHA1CryptoServiceProvider();
            ASCIIEncoding enc = new ASCIIEncoding();
            String SHA1Str = BitConverter.ToString(SHA1CSP.ComputeHash(enc.GetBytes(str)));
            SHA1CSP.Clear();
            SHA1Str = SHA1Str.Replace("-", "");
            return SHA1Str.ToLower();
        }

        /// <summary>
        /// 计算文件的sha1
        /// </summary>
        /// <param name="filePath">文件完整路径</param>
        /// <returns>文件的sha1</returns>
        public static String GetFileSHA1(String filePath)
        {
            // Returns an empty string when the file doesn't exist or any exception occurs while
            // reading, so callers must treat "" as no hash. Unlike GetStrSHA1, the hex here is
            // uppercase.
            String strSHA1 = String.Empty;
            if (File.Exists(filePath))
            {
                try
                {
                    //创建文件流
                    using (FileStream fs = File.OpenRead(filePath))
                    {
                        //创建SHA1加密对象
                        SHA1Managed s1 = new SHA1Managed();
                        //进行加密计算Hash值
                        byte[] hashBytes = s1.ComputeHash(fs);
                        //转换成字符串
                        strSHA1 = BitConverter.ToString(hashBytes).Replace("-", string.Empty);
                        //释放资源
                        fs.Close();
                    }
                }
                catch { }
            }
            return strSHA1;
        }
        #endregion

        #region 字符与Byte之间的转换
        /// <summary>
        /// 解密hex生成的字符串
        /// </summary>
        /// <param name="hex">字符串的16进制格式</param>
        /// <returns>字符串</returns>
        public static String ConvertHex2String(String hex)
        {
            // Two hex characters make one byte, so an odd-length input ignores its last character.
            // Example: "4162" gives 0x41 0x62, which decodes to "Ab". A non-hex pair throws
            // FormatException.
            byte[] By_utf8 = new byte[hex.Length / 2];

            for (int i = 0; i < By_utf8.Length; i++)
            {
                By_utf8[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return Encoding.UTF8.GetString(By_utf8);
        }

        public static Byte[] ConvertHex2Byte(String hex)
        {
            // Same pairing as ConvertHex2String, but the raw bytes are returned without UTF-8
            // decoding.
            byte[] By_utf8 = new byte[hex.Length / 2];

            for (int i = 0; i < By_utf8.Length; i++)
            {
                By_utf8[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return By_utf8;
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="strHex">16进制表示字符串</param>
        /// <param name="Key">对称密钥</param>
        /// <returns>解密的字符串</returns>
        public static String DecryptString(String strHex, String Key)
        {
            // Calls the same native function as DecryptUserPrivateKey, but uses Key as given,
            // without GetPBKDF2Str. It keeps the same 3000-byte buffer and length trim.
            byte[] By_rawStr = System.Text.Encoding.UTF8.GetBytes(strHex);
            byte[] By_Key = System.Text.Encoding.UTF8.GetBytes(Key);

            byte[] deResult = new byte[3000];
            int deResultLen = 0;
            LocketCoreApi.DecryptPVKeyWithKK(ref By_rawStr[0], By_rawStr.Length, ref By_Key[0], By_Key.Length, ref deResult[0], ref deResultLen);

            String ret = Encoding.UTF8.GetString(deResult);
            ret = ret.Remove(deResultLen);
            return ret;
        }

        // 字节数组转16进制字符串 
        public static String ByteToString(byte[] buff)

        {

            String str = "";

            // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF" and an
            // empty array gives "".
            for (int i = 0; i < buff.Length; i++)
            {

                str += buff[i].ToString("X2");

            }

            return str;

        }
        #endregion

        #region 其他
        public static String RSADecryptFileKeyWithPrivateKey(String fileEnkey, String usrPv)
        {
            byte[] By_rawStr = System.Text.Encoding.UTF8.GetBytes(fileEnkey);
            byte[] By_Key = System.Text.Encoding.UTF8.GetBytes(usrPv);

            // The native call writes the decrypted key into this buffer and sets deResultLen. The
            // decoded text is cut to that many characters.
            byte[] deResult = new byte[3000];
            int deResultLen = 0;
            LocketCoreApi.DecryptFileKeyWithPv(ref By_rawStr[0], By_rawStr.Length, ref By_Key[0],
                By_Key.Length, ref deResult[0], ref deResultLen);

            String ret = Encoding.UTF8.GetString(deResult);
            ret = ret.Remove(deResultLen);
            return ret;
        }

        public static String RSAEncryptFilekeyWithPublicKey(String rawFileKey, String usrPk)
        {
            byte[] By_rawFileKey = System.Text.Encoding.UTF8.GetBytes(rawFileKey);
            byte[] By_usrPk = System.Text.Encoding.UTF8.GetBytes(usrPk);

            // Same buffer-and-length convention as RSADecryptFileKeyWithPrivateKey, here carrying
            // the encrypted key back.
            byte[] deResult = new byte[3000];
            int deResultLen = 0;
            LocketCoreApi.EncryptFileKeyWithPk(ref By_rawFileKey[0], By_rawFileKey.Length, ref By_usrPk[0],
                By_usrPk.Length, ref deResult[0], ref deResultLen);

            String ret = Encoding.UTF8.GetString(deResult);
            ret = ret.Remove(deResultLen);
            return ret;
        }

        public static String GetRandom32Hex()
        {
            // 16 random bytes become 32 lowercase hex characters once the dashes are removed.
            byte[] randomBytes = new byte[16];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
            }
            return BitConverter.ToString(randomBytes).Replace("-", "").ToLower();
        }

        public static String GetRandom64Hex()
        {
            // Two independent 32-character draws are concatenated into 64 hex characters, that is
            // 32 random bytes.
            return GetRandom32Hex() + GetRandom32Hex();
        }
        #endregion
    }
}
