/*
 * Sends a string to a named Windows printer through the winspool API, as a single-page document
 * with data type RAW so the spooler passes the bytes on unchanged. It returns false instead of
 * throwing when the printer can't be opened, when the document or page can't start, or when not
 * every byte is written.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WpfApp3
{
    // sends text to a printer as one RAW print job (label printers take ZPL this way)
    public static class RAWPOSPrinter
    {
        /// <summary>
        /// Laid out as the level-1 document info that StartDocPrinter takes, made of three Unicode
        /// string pointers; pOutputFile stays null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO pDocInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        public static bool SendStringToPrinter(string printerName, string text)
        {
            IntPtr h;
            if (!OpenPrinter(printerName, out h, IntPtr.Zero))
            {
                return false;
            }
            DOCINFO di = new DOCINFO();
            di.pDocName = "ELRIVEL Label";
            di.pDataType = "RAW";
            bool ok = false;
            // StartDocPrinter returns a job id, or 0 on failure. Each End call runs only after its
            // matching Start succeeded, and ClosePrinter runs whenever OpenPrinter did.
            if (StartDocPrinter(h, 1, di) != 0)
            {
                if (StartPagePrinter(h))
                {
                    // ASCII encoding writes one byte per character and turns every character above
                    // 127 into '?'.
                    byte[] bytes = Encoding.ASCII.GetBytes(text);
                    int written;
                    ok = WritePrinter(h, bytes, bytes.Length, out written) && written == bytes.Length;
                    EndPagePrinter(h);
                }
                EndDocPrinter(h);
            }
            ClosePrinter(h);
            return ok;
        }
    }
}
