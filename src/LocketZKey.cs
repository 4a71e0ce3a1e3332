/*
 * Wraps native calls that read and write an identifier and a private key on a hardware key, plus
 * COM initialization tied to the thread that creates the instance. Each read fills a fixed-size
 * buffer and trims it to the length the native side reports. The key counts as plugged in only
 * when a full-length identifier comes back, and the public private-key and write methods check
 * this first.
 */
using System.Runtime.InteropServices;
using System.Text;
using System;
using System.Threading;

namespace LOCKet
{
    public class LocketZKey
    {
        /// <summary>
        /// The native exports receive the first element of a managed byte array by reference, so
        /// they read or fill the array's storage as a buffer.
        /// </summary>
        [DllImport("LOCKetCore.dll", EntryPoint = "GetKeyID", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetKeyID(ref byte pID, ref int length);

        [DllImport("LOCKetCore.dll", EntryPoint = "WriteKeyID", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool WriteKeyID(ref byte pID, int length);

        [DllImport("LOCKetCore.dll", EntryPoint = "GetPriviteKey", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetPrivateKey(ref byte pPV, ref int length);

        [DllImport("LOCKetCore.dll", EntryPoint = "WritePriviteKey", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool WritePrivateKey(ref byte pPV, int length);

        // data section
        [DllImport("LOCKetCore.dll", EntryPoint = "GetZData", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetZData(int index, ref byte pData, ref int length);

        [DllImport("LOCKetCore.dll", EntryPoint = "WriteZData", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool WriteZData(int index, ref byte pData, int length);

        [DllImport("ole32.dll", EntryPoint = "CoInitialize")]
        private static extern int CoInitialize(IntPtr pvReserved);

        [DllImport("ole32.dll", EntryPoint = "CoUninitialize")]
        private static extern void CoUninitialize();

        // key info
        private string m_strKeyID;
        public string KeyID
        {
            get
            {
                return m_strKeyID;
            }
            set
            {
                m_strKeyID = value;
            }
        }

        /// <summary>
        /// Managed id of the thread that called CoInitialize, compared in the finalizer.
        /// </summary>
        private int m_comThreadId;

        public LocketZKey()
        {
            KeyID = null;
            CoInitialize(IntPtr.Zero);
            m_comThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        ~LocketZKey()
        {
            // COM is counted per thread: only the thread that initialized it may uninitialize it
            if (Thread.CurrentThread.ManagedThreadId == m_comThreadId) CoUninitialize();
        }

        public string GetKeyID()
        {
            // The native call reports how many bytes it wrote. With length 3, only the first three
            // decoded characters are kept, assuming single-byte characters; with length 0, the
            // result is empty.
            byte[] buffer = new byte[LocketConstant.LKT_ZKEY_ID_LENGTH];
            int length = 0;
            GetKeyID(ref buffer[0], ref length);
            KeyID = Encoding.UTF8.GetString(buffer);
            if (length < LocketConstant.LKT_ZKEY_ID_LENGTH) KeyID = KeyID.Remove(length);
            return KeyID;
        }

        public bool WriteKeyID(string id)
        {
            if (!IsKeyPluggedIn()) return false;
            // An empty id gives an empty array, so buffer[0] throws IndexOutOfRangeException.
            byte[] buffer = Encoding.UTF8.GetBytes(id);
            return WriteKeyID(ref buffer[0], buffer.Length);
        }

        public bool IsKeyPluggedIn()
        {
            bool pluggedIn = false;
            GetKeyID();
            // A shorter id means the native side returned fewer bytes than a full identifier,
            // which is treated as no key present.
            if (null != KeyID && LocketConstant.LKT_ZKEY_ID_LENGTH == KeyID.Length) pluggedIn = true;
            return pluggedIn;
        }

        public string GetPrivateKey()
        {
            // Returns an empty string rather than null when no key is present; otherwise the key
            // is trimmed to the reported length, as in GetKeyID.
            if (!IsKeyPluggedIn()) return string.Empty;
            byte[] buffer = new byte[LocketConstant.LKT_ZKEY_PV_LENGTH];
            int length = 0;
            GetPrivateKey(ref buffer[0], ref length);
            string pv = Encoding.UTF8.GetString(buffer);
            if (length < LocketConstant.LKT_ZKEY_PV_LENGTH) pv = pv.Remove(length);
            return pv;
        }

        public bool WritePrivateKey(string pv)
        {
            if (!IsKeyPluggedIn()) return false;
            // As in WriteKeyID, an empty key string makes buffer[0] throw.
            byte[] buffer = Encoding.UTF8.GetBytes(pv);
            return WritePrivateKey(ref buffer[0], buffer.Length);
        }
    }
}
