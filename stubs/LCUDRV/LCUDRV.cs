// Stand-in for LCUDRV, the handheld's barcode reader driver that CalibCs.LCUDRVCs wraps, with
// its scanning mode table M_TBL and the inCall table/array copy helpers.
// There is no reader on the desktop: each line appended to a text file counts as one scan.
// The file is $HANDIWINE_SCANS, or scans.txt in the temp folder (/tmp/scans.txt), so
//     echo 9300727001234 >> /tmp/scans.txt
// delivers the scan "9300727001234" (code type 4) while the program runs.
// Only OBROpen, OBRClose, OBRGetStat, OBRGets and OBRClearBuff do anything; every other call
// answers OBR_OK (0) and leaves its outputs as given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CalibCs
{
	/// <summary>
	/// The scanning mode table: its byte length and its bytes.
	/// </summary>
	public struct M_TBL
	{
		public int length;
		public byte[] table;
	}

	/// <summary>
	/// Copies between an M_TBL and the flat byte array the driver reads and writes.
	/// </summary>
	public class inCall
	{
		public static void mtblToArray(M_TBL oTable, byte[] abArray)
		{
			if (oTable.table != null && abArray != null)
			{
				int iCount = Math.Min(Math.Min(oTable.length, oTable.table.Length), abArray.Length);
				Array.Copy(oTable.table, abArray, Math.Max(iCount, 0));
			}
		}

		public static void arrayToMtbl(byte[] abArray, ref M_TBL oTable)
		{
			if (abArray != null)
			{
				// The table's own array is reused when it is big enough, so a copy of the struct
				// that shares it sees the new bytes too.
				if (oTable.table == null || oTable.table.Length < abArray.Length)
				{
					oTable.table = new byte[abArray.Length];
				}
				Array.Copy(abArray, oTable.table, abArray.Length);
				oTable.length = abArray.Length;
			}
		}
	}

	public class LCUDRV
	{
		private const int OBR_OK = 0;
		private const byte CR = 13;

		private static object s_oLock = new object();
		private static bool s_bOpen = false;
		private static string s_sPath = "";
		// Where the next unread line of the scan file starts.
		private static long s_lOffset = 0;
		private static Queue<string> s_oScans = new Queue<string>();

		#region the scan file

		/// <summary>
		/// HANDIWINE_SCANS if set, else scans.txt in the temp folder.
		/// </summary>
		private static string ScanFilePath()
		{
			string sPath = Environment.GetEnvironmentVariable("HANDIWINE_SCANS");
			if (sPath == null || sPath.Length == 0)
			{
				sPath = Path.Combine(Path.GetTempPath(), "scans.txt");
			}
			return sPath;
		}

		/// <summary>
		/// Queues the complete lines appended since the last read. A last line without its
		/// newline stays in the file until it is finished; blank lines are skipped.
		/// The caller holds s_oLock.
		/// </summary>
		private static void ReadNewLines()
		{
			if (!s_bOpen)
			{
				return;
			}
			try
			{
				using (FileStream oStream = new FileStream(s_sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					long lLength = oStream.Length;
					if (lLength < s_lOffset)
					{
						// The file was emptied or replaced: read it again from the start.
						s_lOffset = 0;
					}
					if (lLength == s_lOffset)
					{
						return;
					}
					byte[] abNew = new byte[lLength - s_lOffset];
					oStream.Seek(s_lOffset, SeekOrigin.Begin);
					int iRead = 0;
					int iGot = 1;
					while (iRead < abNew.Length && iGot > 0)
					{
						iGot = oStream.Read(abNew, iRead, abNew.Length - iRead);
						iRead += iGot;
					}
					int iEnd = (iRead > 0) ? Array.LastIndexOf(abNew, (byte)'\n', iRead - 1) : -1;
					if (iEnd < 0)
					{
						return;
					}
					s_lOffset += iEnd + 1;
					string sText = Encoding.UTF8.GetString(abNew, 0, iEnd);
					foreach (string sLine in sText.Split('\n'))
					{
						string sScan = sLine.Trim();
						if (sScan.Length > 0)
						{
							s_oScans.Enqueue(sScan);
						}
					}
				}
			}
			catch (IOException)
			{
				// No file yet, or it cannot be read just now: try again on the next poll.
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		/// <summary>
		/// The code type of a scan, numbered as BarcodeScanner.BarcodeTypeName numbers them.
		/// </summary>
		private static uint CodeType(string sScan)
		{
			if (sScan.Length >= 2 && sScan[0] == '*' && sScan[sScan.Length - 1] == '*')
			{
				return 1;		// CODE 39
			}
			bool bDigits = true;
			foreach (char c in sScan)
			{
				if (c < '0' || c > '9')
				{
					bDigits = false;
				}
			}
			if (bDigits && sScan.Length == 13)
			{
				return 4;		// WPCA (13 digits)
			}
			if (bDigits && sScan.Length == 12)
			{
				return 16;		// UPCA (12 digits)
			}
			if (bDigits && sScan.Length == 8)
			{
				return 8;		// WPC (8 digits)
			}
			return 512;			// CODE 128
		}

		#endregion

		#region open, close, status and data

		/// <summary>
		/// Opens the reader: only lines appended to the scan file from now on count.
		/// </summary>
		public static int OBROpen(IntPtr apHwnd, uint dwMode)
		{
			lock (s_oLock)
			{
				s_sPath = ScanFilePath();
				s_lOffset = 0;
				try
				{
					if (File.Exists(s_sPath))
					{
						s_lOffset = new FileInfo(s_sPath).Length;
					}
				}
				catch (Exception)
				{
				}
				s_oScans.Clear();
				s_bOpen = true;
			}
			return OBR_OK;
		}

		public static int OBRClose()
		{
			lock (s_oLock)
			{
				s_bOpen = false;
				s_oScans.Clear();
			}
			return OBR_OK;
		}

		/// <summary>
		/// lcnt gets the number of scans waiting; when there is one, dwLeng gets the length
		/// OBRGets will report for it (its bytes plus the trailing CR).
		/// </summary>
		public static int OBRGetStat(ref uint dwLeng, ref byte lcnt)
		{
			lock (s_oLock)
			{
				ReadNewLines();
				lcnt = (byte)Math.Min(s_oScans.Count, 255);
				if (s_oScans.Count > 0)
				{
					dwLeng = (uint)(Encoding.ASCII.GetByteCount(s_oScans.Peek()) + 1);
				}
			}
			return OBR_OK;
		}

		/// <summary>
		/// Hands over the next scan: its bytes and a CR into buff, its code type into dwRcd, and
		/// its byte count plus one (for the CR) into lengs. With no scan waiting lengs is 0.
		/// </summary>
		public static int OBRGets(byte[] buff, ref uint dwRcd, ref uint lengs)
		{
			lock (s_oLock)
			{
				ReadNewLines();
				if (s_oScans.Count == 0)
				{
					lengs = 0;
					return OBR_OK;
				}
				string sScan = s_oScans.Dequeue();
				byte[] abScan = Encoding.ASCII.GetBytes(sScan);
				int iCount = 0;
				if (buff != null)
				{
					iCount = Math.Min(abScan.Length, Math.Max(buff.Length - 1, 0));
					Array.Copy(abScan, buff, iCount);
					if (iCount < buff.Length)
					{
						buff[iCount] = CR;
					}
				}
				dwRcd = CodeType(sScan);
				lengs = (uint)(iCount + 1);
			}
			return OBR_OK;
		}

		/// <summary>
		/// Drops the scans already waiting, including complete lines not read yet.
		/// </summary>
		public static int OBRClearBuff()
		{
			lock (s_oLock)
			{
				ReadNewLines();
				s_oScans.Clear();
			}
			return OBR_OK;
		}

		public static byte OBRGetc(ref uint dwRcd)
		{
			return 0;
		}

		public static int OBRChangeBuffMode(byte buftyp)
		{
			return OBR_OK;
		}

		#endregion

		#region settings: answer OBR_OK and leave the outputs as given

		public static int OBRGetScanningMode(byte[] mod_buf)
		{
			return OBR_OK;
		}

		public static int OBRSetScanningMode(byte[] mod_buf)
		{
			return OBR_OK;
		}

		public static int OBRGetScanningCode(ref uint lpdwMode)
		{
			return OBR_OK;
		}

		public static int OBRSetScanningCode(uint dwMode)
		{
			return OBR_OK;
		}

		public static int OBRGetCode39Option(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetNW7Option(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetWPCAOption(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetWPCOption(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetUPCAOption(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetUPCOption(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetIDF2o5Option(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetITF2o5Option(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetCode93Option(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetCode128Option(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetMSIOption(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRGetIATAOption(ref bool pEnabled, ref byte lpbMinLength, ref byte lpbMaxLength, ref byte lpbOutFormat, ref byte lpbCheckDigit, ref byte lpbCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRSetCode39Option(byte bEnabled, byte bMinLength, byte bMaxLength, byte bOutFormat, byte bCheckDigit, byte bCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRSetNW7Option(byte bEnabled, byte bMinLength, byte bMaxLength, byte bOutFormat)
		{
			return OBR_OK;
		}

		public static int OBRSetWPCAOption(byte bEnabled, byte bCheckDigit)
		{
			return OBR_OK;
		}

		public static int OBRSetWPCOption(byte bEnabled, byte bCheckDigit)
		{
			return OBR_OK;
		}

		public static int OBRSetUPCAOption(byte bEnabled, byte bCheckDigit, byte bCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRSetUPCOption(byte bEnabled, byte bCheckDigit, byte bCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRSetIDF2o5Option(byte bEnabled, byte bMinLength, byte bMaxLength, byte bCheckDigit, byte bCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRSetITF2o5Option(byte bEnabled, byte bMinLength, byte bMaxLength, byte bCheckDigit, byte bCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRSetCode93Option(byte bEnabled, byte bMinLength, byte bMaxLength, byte bCheckDigit)
		{
			return OBR_OK;
		}

		public static int OBRSetCode128Option(byte bEnabled, byte bMinLength, byte bMaxLength, byte bOutFormat, byte bCheckDigit)
		{
			return OBR_OK;
		}

		public static int OBRSetMSIOption(byte bEnabled, byte bMinLength, byte bMaxLength, byte bCheckDigit, byte bCheckChar)
		{
			return OBR_OK;
		}

		public static int OBRSetIATAOption(byte bEnabled, byte bMinLength, byte bMaxLength, byte bCheckDigit)
		{
			return OBR_OK;
		}

		public static int OBRGetScanningType(ref byte lpbMode)
		{
			return OBR_OK;
		}

		public static int OBRSetScanningType(byte bType)
		{
			return OBR_OK;
		}

		public static int OBRGetBuzzer(ref byte lpbMode)
		{
			return OBR_OK;
		}

		public static int OBRSetBuzzer(byte bMode)
		{
			return OBR_OK;
		}

		public static int OBRGetLED(ref byte lpbMode)
		{
			return OBR_OK;
		}

		public static int OBRSetLED(byte bMode)
		{
			return OBR_OK;
		}

		public static int OBRGetBuffType(ref byte lpbMode)
		{
			return OBR_OK;
		}

		public static int OBRGetSuffixChar(ref byte lpbMode)
		{
			return OBR_OK;
		}

		public static int OBRSetSuffixChar(byte bEndchar)
		{
			return OBR_OK;
		}

		public static int OBRGetModeReadAction(ref byte lpbMode)
		{
			return OBR_OK;
		}

		public static int OBRSetModeReadAction(byte bType)
		{
			return OBR_OK;
		}

		public static int OBRGetCheckCounter(ref int lpiCounter)
		{
			return OBR_OK;
		}

		public static int OBRSetCheckCounter(int iCounter)
		{
			return OBR_OK;
		}

		public static int OBRGetScanningCounter(ref int lpiCounter)
		{
			return OBR_OK;
		}

		public static int OBRSetScanningCounter(int iCounter)
		{
			return OBR_OK;
		}

		public static int OBRGetScanningTimeout(ref int lpiTimer)
		{
			return OBR_OK;
		}

		public static int OBRSetScanningTimeout(int iTimer)
		{
			return OBR_OK;
		}

		public static int OBRSetDefaultSymbology()
		{
			return OBR_OK;
		}

		public static int OBRSetIniFileOption()
		{
			return OBR_OK;
		}

		public static int OBRUpDateIniFileOption()
		{
			return OBR_OK;
		}

		public static int OBRGetFilterFunction(ref uint lpdwFuncMode)
		{
			return OBR_OK;
		}

		public static int OBRSetFilterFunction(uint dwFuncMode)
		{
			return OBR_OK;
		}

		public static int OBRGetFilterOnTimer(ref int lpiTimer)
		{
			return OBR_OK;
		}

		public static int OBRSetFilterOnTimer(int iTimer)
		{
			return OBR_OK;
		}

		public static int OBRIntLogRequest()
		{
			return OBR_OK;
		}

		#endregion
	}
}
