using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Obrotro.LTSRAssistant.Crypto
{
    public static class CryptoUtils
    {
        /// <summary>
        /// Zeroes lengthInBytes bytes of the pinned object and frees the handle; does nothing for
        /// a handle that was never allocated.
        /// </summary>
        public static void FreeGCHandleAndZeroMemory(GCHandle handle, int lengthInBytes)
        {
            if (!handle.IsAllocated)
            {
                return;
            }
            Marshal.Copy(new byte[lengthInBytes], 0, handle.AddrOfPinnedObject(), lengthInBytes);
            handle.Free();
        }

        /// <summary>
        /// The plain text of the secure string; the unmanaged copy is zeroed before it is freed.
        /// </summary>
        public static void Unpack(this SecureString secureString, out string plainText)
        {
            IntPtr buffer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                plainText = Marshal.PtrToStringUni(buffer, secureString.Length);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(buffer);
            }
        }
    }
}
