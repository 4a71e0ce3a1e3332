/*
 * Declares the entry points of the native LOCKetCore.dll library. Every declaration uses the Cdecl
 * calling convention. Each one passes data as a ref to the first byte of a managed byte array plus
 * a separate length, so the native side gets a pointer and a count rather than a managed array.
 * Text comes back through StringBuilder parameters marshalled as ANSI (LPStr) strings, and the
 * caller must set their capacity before the call. Byte results come back through a buffer the
 * caller allocates plus a ref int that the native side fills in. LocketCryptor wraps several of
 * these: it encodes strings to UTF-8 bytes before each call and trims the result afterwards.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace LOCKet
{
    public class LocketCoreApi  
    {
        /// <summary>
        /// Passing ref to element [0] pins the array for the call and hands the native code its
        /// address. An empty array can't be passed this way, because indexing [0] throws before the
        /// call is made. Three builders receive an id, a key and a hash as text. proc is passed by
        /// reference, so values the native side writes into it are visible to the caller
        /// afterwards.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "EncodeFile", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern LKT_ERROR EncodeFile(ref byte urPkIteStart, int pkLength, 
                                                    ref byte lktFileIteStart, int lktLength,
                                                    ref byte plainIteStart, int plainLength,
                                                    ref byte thumbIteStart, int thumbLength,
                                                    [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder fileuuid, 
                                                    [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder filekey, 
                                                    [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder fileHash, ref ProgressInfo proc);

        /// <summary>
        /// Unlike EncodeFile, the file id and the file key are inputs here, each given as a byte
        /// buffer with its length, so only the hash comes back as text. The first buffer is named
        /// pv here, where EncodeFile names it pk.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "EncodeFileWithFileID", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern LKT_ERROR EncodeFileWithFileID(ref byte urPvIteStart, int pvLength, 
                                                    ref byte lktFileIteStart, int lktLength,
                                                    ref byte plainIteStart, int plainLength,
                                                    ref byte fileIdIte, int idLength,
                                                    ref byte filekeyIteStart, int filekeyLength,
                                                    ref byte thumbIteStart, int thumbLength,
                                                    [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder fileHash, ref ProgressInfo proc);

        /// <summary>
        /// Returns void, so no error code comes back. LocketCryptor.GetRSAKeyPair gives each output
        /// builder a capacity of 3000 characters before calling.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "GenerateRSAKeyPair", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GenerateRSAKeyPair(ref byte kkIteStart, int kkLength, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder publicKeyHex, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder privateKeyHex);

        /// <summary>
        /// The key buffer comes before the string buffer. EncryptUserPrivateKey passes kk first and
        /// the hex text second to match this order.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "EncryptStringWithKey", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EncryptStringWithKey(ref byte kkIteStart, int kkLength, ref byte strHexIteStart, int strLength,
                                                        [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder enStrHex);

        /// <summary>
        /// ivLength is passed separately from keyLength. The AES wrappers in LocketCryptor pass the
        /// iv's character count here, not its byte array length.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "AESEncryptString", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void AESEncryptString(ref byte strIteStart, int strLength, ref byte keyIteStart, int keyLength, 
                                                        ref byte ivIteStart, int ivLength, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder resultHex);

        /// <summary>
        /// Mirrors AESEncryptString but takes hex text as input. The caller sizes the result
        /// builder from the input length.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "AESDecryptString", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void AESDecryptString(ref byte strHexIteStart, int strHexLength, ref byte keyIteStart, int keyLength, 
                                                            ref byte ivIteStart, int ivLength, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder resultHex);


        /// <summary>
        /// DecodeFile and OpenLktFile have the same parameter list and both return LKT_ERROR. A
        /// caller switching between them needs no change to its buffers.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "DecodeFile", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern LKT_ERROR DecodeFile(ref byte urPvIteStart, int pvLength, 
                                                    ref byte lktFileIteStart, int lktLength,
                                                    ref byte plainIteStart, int plainLength, 
                                                    ref byte encryptKey, int encryptKeyLength,
                                                    ref ProgressInfo proc);
        [DllImport("LOCKetCore.dll", EntryPoint = "OpenLktFile", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern LKT_ERROR OpenLktFile(ref byte urPvIteStart, int pvLength,
                                                    ref byte lktFileIteStart, int lktLength,
                                                    ref byte plainIteStart, int plainLength,
                                                    ref byte encryptKey, int encryptKeyLength,
                                                    ref ProgressInfo proc);

        /// <summary>
        /// The sid, pk and pv buffers are passed with ref int lengths, and tempId and psdCount are
        /// also ref. Native code can therefore write values back into the caller's variables, and
        /// each buffer must be large enough for whatever is written into it.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "GetUserInfo", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetUserInfo(ref byte lktDbPathIte, int dbPathLength, 
                                                    ref byte userID, int idLength, ref byte sid, ref int sidLength,
                                                    ref byte pk, ref int pkLength, ref byte pv, ref int pvLength, 
                                                    ref int tempId, ref int psdCount);

        /// <summary>
        /// Takes only the path buffer and returns void, so nothing is reported back to managed code
        /// through this call.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "SearchUser", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SearchUser(ref byte lktDbPathIte, int dbPathLength);

        /// <summary>
        /// Counterpart of GetUserInfo, except that the lengths, tempId and psdCount are passed by
        /// value. Any native change to them is not seen by the caller.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "UpdateUserInfo", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpdateUserInfo(ref byte lktDbPathIte, int dbPathLength, 
                                                    ref byte userid, int idLength, ref byte pwd, int pwdLength,
                                                    ref byte pk, int pkLength, ref byte pv, int pvLength, int tempId, int psdCount);

        /// <summary>
        /// Takes only psdCount alongside the path and user id, without the key buffers that
        /// UpdateUserInfo requires.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "UpdatePsdCount", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpdatePsdCount(ref byte lktDbPathIte, int dbPathLength,
                                                    ref byte userid, int idLength, int psdCount);
        /// <summary>
        /// resultKeyLen is passed by ref. LocketCryptor sets it to 0, passes a 3000-byte resultKey
        /// buffer, and afterwards trims the decoded text to the length written back.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "EncryptFileKeyWithPk", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EncryptFileKeyWithPk(ref byte fileKeyHexIteStart, int fileKeyLen,
                                                        ref byte pkIteStart, int pkLen, ref byte resultKey, ref  int resultKeyLen);

        /// <summary>
        /// Follows the same result convention as EncryptFileKeyWithPk: a caller-allocated resultKey
        /// buffer plus a length that the native side writes back.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "DecryptFileKeyWithPv", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DecryptFileKeyWithPv(ref byte fileKeyHexIteStart, int fileKeyLen,
                                                        ref byte pvIteStart, int pvLen, ref byte resultKey, ref int resultKeyLen);

        /// <summary>
        /// GetCnfgInfo and UpdateCnfgInfo share one signature. In both, CnfgInfo is passed by ref,
        /// so the struct can carry values in either direction.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "GetCnfgInfo", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetCnfgInfo(ref byte lktDbPathIte, int dbPathLength, ref byte userID, int idLength,
                                                ref CnfgInfo cnfg);

        [DllImport("LOCKetCore.dll", EntryPoint = "UpdateCnfgInfo", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpdateCnfgInfo(ref byte lktDbPathIte, int dbPathLength, ref byte userID, int idLength,
                                                ref CnfgInfo cnfg);

        /// <summary>
        /// LocketCryptor calls this twice over. DecryptUserPrivateKey passes a derived kk, and
        /// DecryptString passes its key unchanged.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "DecryptPVKeyWithKK", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DecryptPVKeyWithKK(ref byte pvKeyHexIteStart, int pvKeyLen,
                                                        ref byte kkIteStart, int kkLen,
                                                        ref byte resultKey, ref int resultKeyLen);

        /// <summary>
        /// The path is passed as bytes with its count, and the header comes back as ANSI text. The
        /// caller must give the builder enough capacity.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "GetFileHeader", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetFileHeader(ref byte filePathIteStart, int filePathCount, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder fileHeader);


        /// <summary>
        /// Same shape as GetFileHeader. The file id is returned in the caller-sized builder.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "GetFileID", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetFileID(ref byte filePathIteStart, int filePathCount, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder fileID);
    }
}
