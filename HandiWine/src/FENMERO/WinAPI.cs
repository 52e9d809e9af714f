/*
 * Declares Windows CE native functions from coredll, Commctrl and FENMEROUtil, together with the
 * constants and marshalled types that their arguments need. The constants cover GDI copying and
 * DIB creation, date-picker and month-calendar messages and styles, window styles, SetWindowPos
 * ordering and flags, GetWindow relations and file attributes. SystemTime and ProcessInfo are
 * sequential-layout classes, so the marshaller passes a pointer to their fields wherever one is
 * given as an argument. The class holds no state; callers combine the flags and call the imports
 * directly.
 */
using System;
using System.Runtime.InteropServices;

namespace FENMERO
{
	  /// <summary>
	/// Declares wrapper methods for C APIs.
	/// </summary>
	public class WinAPI
	{
        #region defines

		/// <summary>
		/// Passed as the dwROP argument of BitBlt.
		/// </summary>
		public const int SRCCOPY	                = 0x00CC0020;       /* dest = source                   */

		/// <summary>
		/// Passed as iUsage to CreateDIBSection.
		/// </summary>
		public const int DIB_RGB_COLORS             = 0;		/* color table in RGBs */

        /// <summary>
        /// Compression values written into the header inside the pbmi bytes of CreateDIBSection;
        /// BI_BITFIELDS expects color masks after the header.
        /// </summary>
        public const int BI_RGB                     = 0;
        public const int BI_BITFIELDS               = 3;

        /* common control styles */
        public const int ICC_DATE_CLASSES           = 256;     // month picker, date picker, time picker, updown

        /* months calendar colors */
        public const int MCSC_BACKGROUND            = 0; // the background color (between months)
        /// <summary>
        /// Each MCSC value indexes one calendar color and is passed as wParam to DTM_SETMCCOLOR,
        /// DTM_GETMCCOLOR, MCM_SETCOLOR or MCM_GETCOLOR.
        /// </summary>
        public const int MCSC_TEXT                  = 1; // the dates
        public const int MCSC_TITLEBK               = 2; // background of the title
        public const int MCSC_TITLETEXT             = 3;
        public const int MCSC_MONTHBK               = 4; // background within the month cal
        public const int MCSC_TRAILINGTEXT          = 5; // the text color of header & trailing days

        /* date & time picker (DTP) wStyle flags */
        public const int DTS_UPDOWN                 = 0x0001; // use UPDOWN instead of MONTHCAL
        /// <summary>
        /// DTS values are style bits OR-ed together for the picker window. DTS_SHORTDATEFORMAT is
        /// 0, so it applies when no other format bit is set; DTS_TIMEFORMAT also contains the
        /// DTS_UPDOWN bit.
        /// </summary>
        public const int DTS_SHOWNONE               = 0x0002; // allow a NONE selection
        public const int DTS_SHORTDATEFORMAT        = 0x0000; // use the short date format (app must forward WM_WININICHANGE messages)
        public const int DTS_LONGDATEFORMAT         = 0x0004; // use the long date format (app must forward WM_WININICHANGE messages)
        public const int DTS_TIMEFORMAT             = 0x0009; // use the time format (app must forward WM_WININICHANGE messages)
        public const int DTS_APPCANPARSE            = 0x0010; // allow user entered strings (app MUST respond to DTN_USERSTRING)
        public const int DTS_RIGHTALIGN             = 0x0020; // right-align popup instead of left-align it

        /// <summary>
        /// DTM and MCM messages share numbers from 0x1001 upward, so each one means something only
        /// when sent to its own kind of window.
        /// </summary>
        public const int DTM_GETSYSTEMTIME          = 0x00001001;
        public const int DTM_SETSYSTEMTIME          = 0x00001002;
        public const int DTM_GETRANGE               = 0x00001003;
        public const int DTM_SETRANGE               = 0x00001004;
        public const int DTM_SETFORMATA             = 0x00001005;
        /// <summary>
        /// SendMessageSTR marshals strings as UTF-16 (CharSet.Unicode), which fits this
        /// wide-character variant rather than DTM_SETFORMATA.
        /// </summary>
        public const int DTM_SETFORMATW             = 0x00001032;
        public const int DTM_SETMCCOLOR             = 0x00001006;
        public const int DTM_GETMCCOLOR             = 0x00001007;
        public const int DTM_GETMONTHCAL            = 0x00001008;
        public const int DTM_SETMCFONT              = 0x00001009;
        public const int DTM_GETMCFONT              = 0x0000100A;

        /* month calendar messages */
        public const int MCM_GETCURSEL              = 0x00001001;
        public const int MCM_SETCURSEL              = 0x00001002;
        public const int MCM_GETMAXSELCOUNT         = 0x00001003;
        public const int MCM_SETMAXSELCOUNT         = 0x00001004;
        public const int MCM_GETSELRANGE            = 0x00001005;
        public const int MCM_SETSELRANGE            = 0x00001006;
        public const int MCM_GETMONTHRANGE          = 0x00001007;
        public const int MCM_SETDAYSTATE            = 0x00001008;
        public const int MCM_GETMINREQRECT          = 0x00001009;
        public const int MCM_SETCOLOR               = 0x0000100A; // the new colors are passed by using MCSC_*
        public const int MCM_GETCOLOR               = 0x0000100B; // the color to retrieve is passed by using MCSC_*
        public const int MCM_SETTODAY               = 0x0000100C;
        public const int MCM_GETTODAY               = 0x0000100D;     // returns BOOL if LPSYSTEMTIME is passed
        public const int MCM_HITTEST                = 0x0000100E;

        /// <summary>
        /// Declared as uint because WS_POPUP sets the top bit, which does not fit in a positive
        /// int; CreateWindowEx takes dwStyle as uint to match.
        /// </summary>
        public const uint WS_POPUP                  = 0x80000000;
        public const uint WS_BORDER                 = 0x00800000;
        public const uint WS_CHILD                  = 0x40000000;
        public const uint WS_VISIBLE                = 0x10000000;

        /// <summary>
        /// Passed as hWndInsertAfter to SetWindowPos. The negative values name special positions,
        /// not real window handles; the argument is ignored when SWP_NOZORDER is set.
        /// </summary>
        public const int HWND_TOP                   =  0;
        public const int HWND_TOPMOST               = -1;
        public const int HWND_NOTOPMOST             = -2;
        public const int HWND_BOTTOM                =  1;

        /// <summary>
        /// Single-bit flags that are OR-ed together into the wFlags argument of SetWindowPos.
        /// </summary>
        public const int SWP_NOSIZE                 = 0x0001;
        public const int SWP_NOMOVE                 = 0x0002;
        public const int SWP_NOZORDER               = 0x0004;
        public const int SWP_NOREDRAW               = 0x0008;
        public const int SWP_NOACTIVATE             = 0x0010;
        public const int SWP_FRAMECHANGED           = 0x0020;  /* The frame changed: send WM_NCCALCSIZE */
        public const int SWP_SHOWWINDOW             = 0x0040;
        public const int SWP_HIDEWINDOW             = 0x0080;
        public const int SWP_NOCOPYBITS             = 0x0100;
        public const int SWP_NOOWNERZORDER          = 0x0200;  /* Don't do owner Z ordering */

        /// <summary>
        /// Values for the wCmd argument of GetWindow, choosing which related window is returned.
        /// </summary>
        public const int GW_HWNDFIRST               = 0;
        public const int GW_HWNDLAST                = 1;
        public const int GW_HWNDNEXT                = 2;
        public const int GW_HWNDPREV                = 3;
        public const int GW_OWNER                   = 4;
        public const int GW_CHILD                   = 5;


        /// <summary>
        /// Powers of two, so GetFileAttributes returns them combined and each one is tested with a
        /// bitwise AND.
        /// </summary>
        public const int FILE_ATTRIBUTE_READONLY				=1;
        public const int FILE_ATTRIBUTE_HIDDEN				=2;
        public const int FILE_ATTRIBUTE_SYSTEM				=4;
        public const int FILE_ATTRIBUTE_DIRECTORY				=16;
        public const int FILE_ATTRIBUTE_ARCHIVE				=32;
        public const int FILE_ATTRIBUTE_INROM					=64;
        public const int FILE_ATTRIBUTE_NORMAL				=128;
        public const int FILE_ATTRIBUTE_TEMPORARY				=256;
        public const int FILE_ATTRIBUTE_SPARSE_FILE			=512;
        public const int FILE_ATTRIBUTE_REPARSE_POINT			=1024;
        public const int FILE_ATTRIBUTE_COMPRESSED				=2048;
        public const int FILE_ATTRIBUTE_OFFLINE				=4096;
        /// <summary>
        /// ROMSTATICREF shares its bit with OFFLINE, and ROMMODULE shares its bit with
        /// NOT_CONTENT_INDEXED, so testing the bit cannot tell the two names apart.
        /// </summary>
        public const int FILE_ATTRIBUTE_ROMSTATICREF			=FILE_ATTRIBUTE_OFFLINE;
        public const int FILE_ATTRIBUTE_NOT_CONTENT_INDEXED	        =8192;
        public const int FILE_ATTRIBUTE_ROMMODULE			=FILE_ATTRIBUTE_NOT_CONTENT_INDEXED;

        #endregion defines
    
        #region PPIs

        /// <summary>
        /// For imports marked SetLastError=true, the marshaller records the error code itself, and
        /// Marshal.GetLastWin32Error reads that recorded value.
        /// </summary>
        [DllImport("CoreDll.dll")] 
        public static extern int GetLastError();

        [DllImport("coredll.dll")]
        public static extern IntPtr GetCapture();

        /// <summary>
        /// Each DC from GetDC must be returned with ReleaseDC; DCs from CreateCompatibleDC are
        /// freed with DeleteDC instead.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("coredll.dll")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Returns the object that was selected before; it is normally selected back before the DC
        /// or the new object is deleted.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("coredll.dll")]
        public static extern bool BitBlt ( 
            IntPtr hdcDest,   // handle to destination device context 
            int nXDest,       // x-coordinate of destination rectangle's upper-left corner  
            int nYDest,       // y-coordinate of destination rectangle's upper-left corner 
            int nWidth,      // width of destination rectangle 
            int nHeight,      // height of destination rectangle 
            IntPtr hdcSrc,    // handle to source device context 
            int nXSrc,        // x-coordinate of source rectangle's upper-left corner
            int nYSrc,        // y-coordinate of source rectangle's upper-left corner
            uint dwROP       // raster operation code 
            ); 

        /// <summary>
        /// pbmi carries the raw BITMAPINFO bytes built by the caller: the header and, where needed,
        /// masks or a color table.
        /// </summary>
        [DllImport("coredll.dll", SetLastError=true)]
        public static extern IntPtr CreateDIBSection (
            IntPtr hdc,      // handle to DC 
            byte [] pbmi,     // bitmap data
            uint iUsage,     // color data type indicator: RGB values or palette indices 
            IntPtr ppvBits,   // bit values
            IntPtr hSection, // handle to file mapping object
            uint dwOffset    // offset to bitmap bit values
            );


        #region RAS functions

        /// <summary>
        /// On success pRasConn receives the connection handle that RasHangUp and
        /// RasGetConnectStatus take.
        /// </summary>
        [DllImport("CoreDll.DLL", SetLastError = true)]
        public static extern int RasDial(
            IntPtr dialExtensions, IntPtr szPhoneBookPath,
            IntPtr rasDialParam, int NotifierType, IntPtr notifier, ref IntPtr pRasConn
            );

        [DllImport("CoreDll.DLL", SetLastError = true)]
        public static extern int RasHangUp( IntPtr pRasConn );

        /// <summary>
        /// Every buffer and size is passed as a raw IntPtr, so the caller allocates and lays out
        /// the memory itself, for example with the Memory helpers.
        /// </summary>
        [DllImport("CoreDll.DLL", SetLastError = true)]
        public static extern int RasEnumEntries(
            IntPtr pReserved, IntPtr lpszPhoneBookPath, 
            IntPtr lpRasEntryNames, IntPtr lpBytes, IntPtr lpEntries
            );

        [DllImport("CoreDll.DLL", SetLastError = true)]
        public static extern int RasGetConnectStatus(
          IntPtr  pRasConn,
          IntPtr lpRasConnStatus
        );

        #endregion

        #region FENMERO functions

        /// <summary>
        /// Each of these three calls takes a socket number and returns an int from the native
        /// library.
        /// </summary>
        [DllImport("FENMEROUtil.DLL", SetLastError=true)]
        public static extern int FENMEROCardDetectDisable(int iSocket);

        [DllImport("FENMEROUtil.DLL", SetLastError=true)]
        public static extern int FENMEROCardDetectEnable(int iSocket);

        [DllImport("FENMEROUtil.DLL", SetLastError=true)]
        public static extern int FENMEROCardDetectGet(int iSocket) ;

        #endregion

        #region common controls for WindowsCE

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int DestroyWindow( IntPtr hWnd );

        /// <summary>
        /// cch is the buffer size in characters, which the native call writes into lpString.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int GetWindowText( IntPtr hWnd, string lpString, int cch );

        [DllImport("coredll.dll", SetLastError=true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, int wCmd);

        /// <summary>
        /// Either name may be null to match any class or any title.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet=CharSet.Unicode)]
        public static extern IntPtr FindWindow( string lpClassName, string lpWindowName );

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr GetDesktopWindow( );

        [DllImport("coredll.dll", SetLastError=true)]
        public static extern int SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int wFlags);

        /// <summary>
        /// The three SendMessage declarations differ only in the type of lParam: a UTF-16 string,
        /// an int, or a SystemTime passed as a pointer to its fields.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet=CharSet.Unicode)]
        public static extern int SendMessageSTR( IntPtr hWnd, int wMsg, int wParam, string lParam );

        [DllImport("coredll.dll", SetLastError = true, CharSet=CharSet.Unicode)]
        public static extern int SendMessageLNG( IntPtr hWnd, int wMsg, int wParam, int lParam );

        [DllImport("coredll.dll", SetLastError = true, CharSet=CharSet.Unicode)]
        public static extern int SendMessageSystemTime( IntPtr hWnd, int wMsg, int wParam, SystemTime lParam );

        /// <summary>
        /// hWndParent and the WS_CHILD style place the new window inside a managed control's native
        /// window.
        /// </summary>
        [DllImport("coredll.dll", SetLastError=true, CharSet=CharSet.Unicode)]
        public static extern IntPtr CreateWindowEx(
            int dwExStyle, string lpClassName, string lpWindowName,
            uint dwStyle, int X, int Y, int nWidth, int nHeight,
            IntPtr hWndParent, int hMenu, int hInstance, string lpParam
            );

        /// <summary>
        /// dwSize has to be set to the struct's size (two ints, 8 bytes) and dwICC to flags such as
        /// ICC_DATE_CLASSES before the call.
        /// </summary>
        [DllImport("Commctrl.dll", SetLastError=true)]
        public static extern int InitCommonControlsEx(ref InitCommonControlsExType init);

        public struct InitCommonControlsExType 
	    {
			public int dwSize;
			public int dwICC;
		}

        [DllImport("coredll.dll", EntryPoint = "GetSystemTime", SetLastError = true)]
        public static extern int GetSystemTime( ref SystemTime lParam );

        /// <summary>
        /// SystemTime is passed without ref here as well, which hands over a pointer to its fields.
        /// </summary>
        [DllImport("coredll.dll", SetLastError=true)]
        public static extern int SetSystemTime( SystemTime lParam );

        /// <summary>
        /// SystemTime is a class, so it is passed without ref to hand over a pointer to its fields.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int GetLocalTime([Out] SystemTime lParam);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int SetLocalTime(SystemTime lParam);

        [DllImport("coredll.dll", SetLastError=true, CharSet=CharSet.Unicode)]
        public static extern int GetFileAttributes( string sFileName );

        [DllImport("coredll.dll", SetLastError = true, CharSet=CharSet.Unicode)]
        public static extern int SetFileAttributes( string sFileName, int dwAttributes );

        [DllImport("CoreDll.DLL", SetLastError=true, CharSet=CharSet.Unicode)]
        public static extern int CreateProcess(
            string imageName, string cmdLine, IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes, int boolInheritHandles,
            int dwCreationFlags, IntPtr lpEnvironment, IntPtr lpszCurrentDir, 
            byte [] si, ProcessInfo pi  );

        #endregion

        #endregion



        #region defined types

        /// <summary>
        /// The field order matches the native SYSTEMTIME layout, eight 16-bit fields in sequence,
        /// and must not be changed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SystemTime 
        {
            public short Year;
            public short Month;
            public short DayOfWeek;
            public short Day;
            public short Hour;
            public short Minute;
            public short Second;
            public short MilliSecond;

            /// <summary>
            /// Zero-pads each field: a four-digit year, two-digit month, day, hour, minute and
            /// second, and three-digit milliseconds; for example, Month 3 becomes "03".
            /// </summary>
            public string ToDBString()
            {
                return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}.{6:D3}", Year, Month, Day, Hour, Minute, Second, MilliSecond);
            }

            /// <summary>
            /// Writes month first, then day, then year, separated by slashes.
            /// </summary>
            public string ToDateString()
            {
                return string.Format("{0:D4}/{1:D2}/{2:D4}", Month.ToString(), Day.ToString(), Year.ToString());
            }
        }

        /// <summary>
        /// The four fields follow the native PROCESS_INFORMATION order and are filled in by
        /// CreateProcess.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ProcessInfo 
        {
			internal IntPtr hProcess;
			internal IntPtr hThread;
			internal int ProcessId;
			internal int ThreadId;

            /// <summary>
            /// The constructor is internal, so only this assembly can create a ProcessInfo to pass
            /// to CreateProcess.
            /// </summary>
            internal ProcessInfo() 
            {
                hProcess = IntPtr.Zero;
                hThread  = IntPtr.Zero;
                ProcessId = 0;
                ThreadId  = 0;
            }
        }

        #endregion
		
	}
}
