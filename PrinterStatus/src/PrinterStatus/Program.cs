/*
 * Opens a handle to the named printer through the native iomem library, reads one raw status block
 * from it, decodes that block with QuanolinPrinterStatusHelper and prints the decoded flags or an
 * error message. The handle kept in _printerPtr is shared state: Main must open it before
 * ReadStatus runs, and ReadStatus returns null while it is zero. ReadStatus owns an unmanaged
 * buffer and frees it before it returns. Main closes the handle after the read, then waits for a
 * key.
 */
using System;
using System.Runtime.InteropServices;
using SupervisorLayer;

namespace PrinterStatus {
    class Program {
        private static IPrinterStatusHelper _statusHelper;
        private static byte[] _status;
        private static String _printername = "Quanolin Primacy";
        /// <summary>
        /// Size of the unmanaged status buffer, and also the answer size passed to ReadStatusEx, so
        /// the native read is bounded by the allocation.
        /// </summary>
        private const int BIGSTRSIZE = 4096;
        /// <summary>
        /// Handle from OpenPebble; Main and ReadStatus both treat zero as "not open".
        /// </summary>
        private static int _printerPtr;

        [DllImport("iomem.dll")]
        public static extern int OpenPebble
          ([In] string printerName);
        [DllImport("iomem.dll")]
        public static extern bool ClosePebble
          ([In] int printerHandle);
        [DllImport("iomem.dll")]
        public static extern bool ReadWithStatus
          ([In] int printerHandle, [In, Out] IntPtr resultcde, [In] int size, [In, Out] ref int nbytesread, [In, Out] IntPtr status, [In] int statusSize, [In, Out] ref int nbytesreadstatus, [In] int timeout, [In, Out] ref int handlearraystopevent, [In] int nbelements);
        [DllImport("iomem.dll", CharSet = CharSet.Ansi)]
        public static extern bool WritePebble
          ([In] int printerHandle, [In] byte[] cde, [In] int cdeSize);
        [DllImport("iomem.dll", EntryPoint = "GetIomemVersion")]
        public static extern bool GetVersion([Out] IntPtr version);
        [DllImport("iomem.dll")]
        public static extern bool ReadStatusEx
          ([In] int printerHandle, [In, Out] IntPtr status, [In] int answerSize, [In, Out] ref int dataSize, [In] int timeout);

        static void Main(string[] args) {
            _printerPtr = OpenPebble(_printername);
            if (_printerPtr == 0) {
                Console.WriteLine("Error: communication with printer broken");
                Console.WriteLine("Press a key to continue ...");
                Console.ReadKey();
                return;
            }
            // If the read or the copy fails, ReadStatus returns null and the else branch reports
            // it.
            _status = ReadStatus(30000);
            if (_status != null) {
                _statusHelper = new QuanolinPrinterStatusHelper();
                Console.WriteLine("Status of your printer: \n");
                // A status that cannot be decoded is reported as such, not as the helper's
                // earlier status bytes.
                IPrinterStatusHelperError error = _statusHelper.Update(_status);
                Console.WriteLine(error == IPrinterStatusHelperError.NoError ? _statusHelper.Info() : "Error decoding the status of your printer: " + error);
            }
            else {
                Console.WriteLine("Error ReadStatus of your printer: \n");
            }
            // The handle is closed whether or not a status was read.
            ClosePebble(_printerPtr);
            Console.WriteLine("Press a key to continue ...");
            Console.ReadKey();
        }

        public static byte[] ReadStatus(int timeout) {


            IntPtr status = IntPtr.Zero;
            int dataSize = 0;

            try {

                status = Marshal.AllocHGlobal(BIGSTRSIZE);

            }
            catch (Exception) {
                // A failed allocation is mapped to a null buffer so that the check below returns
                // null.
                status = IntPtr.Zero;
            }

            // The buffer is freed on this early exit because no finally block covers it yet.
            if (_printerPtr == 0 || status == IntPtr.Zero) {
                if (status != IntPtr.Zero) {
                    Marshal.FreeHGlobal(status);
                }
                return null;
            }
            // dataSize comes back from the native call and sets the length of the returned array.
            if (!ReadStatusEx(_printerPtr,
                             status,
                             BIGSTRSIZE,
                             ref dataSize,
                             timeout)) {
                Marshal.FreeHGlobal(status);
                return null;
            }

            byte[] ans = null;
            try {
                try {

                    // A negative dataSize makes this allocation throw, and the catch turns that
                    // into null; the finally still frees the buffer.
                    ans = new byte[dataSize];

                    Marshal.Copy(status, ans, 0, ans.Length);
                }
                catch (Exception) {
                    return null;
                }
            }
            finally {
                Marshal.FreeHGlobal(status);
            }
            return ans;
        }
    }
}
