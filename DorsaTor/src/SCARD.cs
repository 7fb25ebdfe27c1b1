using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DorsaTor
{
    /// <summary>
    /// The machine's PC/SC service, through libpcsclite.
    /// </summary>
    public static class SCARD
    {
        // in pcsclite on 64-bit Linux, LONG, DWORD and SCARDCONTEXT are 64 bits wide
        private const nint SCARD_SCOPE_SYSTEM = 2;
        private const long SCARD_E_NO_READERS_AVAILABLE = 0x8010002E;

        [DllImport("libpcsclite.so.1")]
        private static extern nint SCardEstablishContext(nint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out nint phContext);

        [DllImport("libpcsclite.so.1")]
        private static extern nint SCardListReaders(nint hContext, string mszGroups, byte[] mszReaders, ref nint pcchReaders);

        [DllImport("libpcsclite.so.1")]
        private static extern nint SCardReleaseContext(nint hContext);

        /// <summary>
        /// The names of the PC/SC readers, or null when PC/SC cannot be asked (no service).
        /// </summary>
        public static string[] GetReaderList()
        {
            nint hContext;
            try
            {
                if (SCardEstablishContext(SCARD_SCOPE_SYSTEM, IntPtr.Zero, IntPtr.Zero, out hContext) != 0)
                    return null;
            }
            catch (DllNotFoundException)
            {
                return null;
            }

            try
            {
                nint length = 0;
                nint rc = SCardListReaders(hContext, null, null, ref length);
                if (rc == SCARD_E_NO_READERS_AVAILABLE)
                    return new string[0];
                if (rc != 0)
                    return null;

                // the names come as a multi-string: each ends with a zero, and the list with one more
                var mszReaders = new byte[length];
                if (SCardListReaders(hContext, null, mszReaders, ref length) != 0)
                    return null;
                return Encoding.UTF8.GetString(mszReaders, 0, (int)length).Split('\0', StringSplitOptions.RemoveEmptyEntries);
            }
            finally
            {
                SCardReleaseContext(hContext);
            }
        }
    }
}
