/*
 * Polls a barcode reader driver on a background thread and reports each read barcode through the
 * OnScan event. Open switches the driver buffer mode and opens the driver. Only on success does it
 * start ScannerProc. Close clears the shared continue flag, waits, then closes the driver. Errors
 * from Open and from BarcodeTypeName are kept in one string, read through LastError, which Open
 * and Close reset. OnScan handlers run on the polling thread, not on the thread that called Open.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using CalibCs;
using System.Threading;

namespace FENMERO
{
    public class BarcodeScanner
    {
        string m_sLastError = "";

        /// <summary>
        /// Shared between the caller's thread and the polling thread; ScannerProc loops while it is
        /// true and Close sets it false to end the loop.
        /// </summary>
        private bool bScannerThreadContinue;
        public delegate void ScannerEvent(Object sender, string sBarcode, uint uiBarcodeType);
        /// <summary>
        /// Handler list behind OnScan; ScannerProc checks it on each read and calls nothing when it
        /// is null.
        /// </summary>
        private ScannerEvent m_oOnScan;

        public BarcodeScanner()
        {
            bScannerThreadContinue = true;
        }

        /// <summary>
        /// Identify if the scanner is supported (OS version 4.10).
        /// </summary>
        /// <returns>true supported, false not supported</returns>
         public static bool IsAvailable
        {
            get
            {
                bool ret = false;
                // Only major 4 with minor 10 counts, so 4.20 or 5.0 both return false.
                if (System.Environment.OSVersion.Version.Major == 4 &&
                    System.Environment.OSVersion.Version.Minor == 10)
                {
                    ret = true;
                }
                return ret;
            }
        }


        /// <summary>
        /// Open Barcode Reader Driver
        /// </summary>
        /// <returns>true OK, false Error</returns>
        public bool Open()
        {
            uint rc;
            m_sLastError = "";
            // The buffer mode is chosen before the driver is opened.
            LCUDRVCs.OBRChangeBuffMode(LCUDRVCs.OBR_BUFOBR);
            // Reset here so a scanner that was closed earlier polls again after reopening.
            bScannerThreadContinue = true;
            rc = (uint)LCUDRVCs.OBROpen(new IntPtr(), 0);
            // A trigger key failure gets its own message and any other non-OK code gets the
            // generic one; no thread is started in either case.
            if (rc == LCUDRVCs.OBR_ERROR_HOTKEY)
            {
                m_sLastError = "Trigger key registration failure";
            }
            else if (rc != LCUDRVCs.OBR_OK)
            {
                m_sLastError = "OBR driver open failure";
            }
            else
            {
                // IF OK, Start Scanner thread
                Thread ScannerThread = new Thread(new ThreadStart(ScannerProc));
                ScannerThread.Priority = ThreadPriority.Normal;
                ScannerThread.Start();
            }
            // Success is judged only by whether an error message was set above.
            if (m_sLastError == "")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Close Barcode Reader Driver
        /// </summary>
        public void Close()
        {
            m_sLastError = "";
            // Stop Scanner thread first
            bScannerThreadContinue = false;
            // Gives the polling thread, which checks the flag once per 50 ms pass, time to leave
            // its loop before OBRClose runs.
            Thread.Sleep(200);

            LCUDRVCs.OBRClose();
        }

        /// <summary>
        /// Get last error testing to open the Baecode Scanner
        /// </summary>
        public string LastError
        {
            get { return m_sLastError;  }
        }


        /// <summary>
        /// Return barcode type description
        /// </summary>
        /// <param name="dwCodeType">Barcode type number</param>
        /// <returns>Description</returns>
        public string BarcodeTypeName(uint dwCodeType)
        {
            // Unknown codes return an empty string and set LastError, which stays set until the
            // next Open or Close.
            string sTypeName = "";
            switch (dwCodeType)
            {
                case LCUDRVCs.OBR_CD39: sTypeName = "CODE 39"; break;
                case LCUDRVCs.OBR_NW_7: sTypeName = "NW_7"; break;
                case LCUDRVCs.OBR_WPCA: sTypeName = "WPCA"; break;
                case LCUDRVCs.OBR_WPC: sTypeName = "WPC"; break;
                case LCUDRVCs.OBR_UPCA: sTypeName = "UPCA"; break;
                case LCUDRVCs.OBR_UPE: sTypeName = "UPE"; break;
                case LCUDRVCs.OBR_IDF: sTypeName = "IDF"; break;
                case LCUDRVCs.OBR_ITF: sTypeName = "ITF"; break;
                case LCUDRVCs.OBR_CD93: sTypeName = "CODE 93"; break;
                case LCUDRVCs.OBR_CD128: sTypeName = "CODE 128"; break;
                case LCUDRVCs.OBR_MSI: sTypeName = "MSI"; break;
                case LCUDRVCs.OBR_IATA: sTypeName = "IATA"; break;
                default: m_sLastError = "Unknown barcode type"; break;
            }
            return sTypeName;
        }

        public event ScannerEvent OnScan
        {
            // Add and remove each lock the instance while changing the handler list.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_oOnScan += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_oOnScan -= value; }
        }

        private void ScannerProc()
        {
            // Waits once after Open starts the thread, before the first poll.
            Thread.Sleep(500);
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            // One 1 KB buffer is reused for every read.
            byte[] szScanValue = new byte[1024];
            
            while(bScannerThreadContinue)
            {
                uint dwData = 0;
                Byte num = 0;
                // OBRGetStat fills num; a value above zero means data is waiting, and only then is
                // OBRGets called.
                int iret = LCUDRVCs.OBRGetStat(ref dwData, ref num);

			    if(iret == LCUDRVCs.OBR_OK)
                {
                    if(num > 0)
                    {
                        uint dwCodeType = 0;
                        dwData = 0;
                        iret = LCUDRVCs.OBRGets(szScanValue, ref dwCodeType, ref dwData);
                        // A read with no subscriber is still taken from the driver but then
                        // dropped.
                        if (iret == LCUDRVCs.OBR_OK && m_oOnScan != null)
                        {
                            string sBarcode;
                            // Decodes as ASCII the first dwData - 1 bytes, leaving out the last
                            // byte of the reported length; for example dwData 6 decodes 5 bytes.
                            sBarcode = enc.GetString(szScanValue, 0, (int)dwData - 1);

                            // Remove '*' fronm CODE39
                            if(dwCodeType == LCUDRVCs.OBR_CD39 &&
                               sBarcode[0] == '*')
                            {
                                // Example: "*ABC*" gives iEnd 4, then 3, and Substring(1, 3)
                                // yields "ABC"; "*ABC" also yields "ABC"; a lone "*" gives iEnd
                                // -1, clamped to 0, yielding an empty string.
                                int iEnd = sBarcode.Length -1;
                                if (sBarcode.EndsWith("*"))
                                    iEnd--;
                                if (iEnd < 0)
                                    iEnd = 0;
                                sBarcode = sBarcode.Substring(1, iEnd);
                            }
                            // The type code passed along can be turned into a name with
                            // BarcodeTypeName.
                            m_oOnScan(this, sBarcode, dwCodeType);
                        }
                    }
                }
                // Pause between polls, also taken after a read or a driver error.
                Thread.Sleep(50); 
            }
        }
    }
}
