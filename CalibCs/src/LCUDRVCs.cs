/*
 * Wraps each LCUDRV call in a static method that passes the call's arguments through and returns
 * LCUDRV's status. Any exception is caught and its text is shown in a modal message box titled
 * "Info " plus the method name. The class also defines status codes, one-bit symbology flags,
 * length limits and mode bytes used with these calls. No state is kept between calls. The two
 * scanning-mode-table methods are the only ones that convert data: they turn an M_TBL into a byte
 * array for LCUDRV and then hand the array back to the table. After a caught exception, OBROpen,
 * OBRClose, OBRGets and those two table methods return -1 (OBR_NG), OBRGetc returns byte 0, and
 * every other method returns 0, the value of OBR_OK.
 */
using System;
using System.Windows.Forms;

namespace CalibCs {
	/// <summary>
	/// Several status values appear under more than one name. OBR_OK, _E_OK and OBR_NORMAL are 0.
	/// OBR_NG, _E_NG and OBR_ERROR are 0xFFFFFFFF, which is -1 after the int cast the wrappers use.
	/// OBR_PRM, _E_PRM and OBR_PARAMETER_ERROR are 0xFFFFFFFE (-2). OBR_WINERR and OBR_NOT_DEVICE
	/// both equal 0xffff0703. The symbology flags each use one bit from 0x01 to 0x800, so OBR_ALL
	/// (0xfff) is their OR. OBR_DWPC 12 is OBR_WPCA|OBR_WPC, OBR_DUPC 48 is OBR_UPCA|OBR_UPC,
	/// OBR_DCWU 60 is both of these, and OBR_IDTF 192 is OBR_IDF|OBR_ITF.
	/// </summary>
	public class LCUDRVCs {
		/// <summary>指定なしを表します。</summary>
		public const byte OBR_RESV = 255;
		/// <summary>読まないを表します。</summary>
		public const byte OBR_DNOT = 0;
		/// <summary>ＣＤ３９の最小コード数です。</summary>
		public const byte OBR_CD39MIN = 2;
		/// <summary>ＣＤ３９の最大コード数です。</summary>
		public const byte OBR_CD39MAX = 38;
		/// <summary>ＮＷ-７の最小コード数です。</summary>
		public const byte OBR_NW_7MIN = 2;
		/// <summary>ＮＷ-７の最大コード数です。</summary>
		public const byte OBR_NW_7MAX = 38;
		/// <summary>ＷＰＣ－Ａの最小コード数です。</summary>
		public const byte OBR_WPCAMIN = 10;
		/// <summary>ＷＰＣ－Ａの最大コード数です。</summary>
		public const byte OBR_WPCAMAX = 18;
		/// <summary>ＷＰＣの最小コード数です。</summary>
		public const byte OBR_WPC_MIN = 8;
		/// <summary>ＷＰＣの最大コード数です。</summary>
		public const byte OBR_WPC_MAX = 13;
		/// <summary>ＵＰＣ－Ａの最小コード数です。</summary>
		public const byte OBR_UPCAMIN = 9;
		/// <summary>ＵＰＣ－Ａの最大コード数です。</summary>
		public const byte OBR_UPCAMAX = 12;
		/// <summary>ＵＰＣの最小コード数です。</summary>
		public const byte OBR_UPC_MIN = 7;
		/// <summary>ＵＰＣの最大コード数です。</summary>
		public const byte OBR_UPC_MAX = 7;
		/// <summary>ＩＤＦ２ｏｆ５の最小コード数です。</summary>
		public const byte OBR_IDF_MIN = 2;
		/// <summary>ＩＤＦ２ｏｆ５の最大コード数です。</summary>
		public const byte OBR_IDF_MAX = 40;
		/// <summary>ＩＴＦ２ｏｆ５の最小コード数です。</summary>
		public const byte OBR_ITF_MIN = 4;
		/// <summary>ＩＴＦ２ｏｆ５の最大コード数です。</summary>
		public const byte OBR_ITF_MAX = 40;
		/// <summary>ＣＯＤＥ９３の最小コード数です。</summary>
		public const byte OBR_CD93MIN = 1;
		/// <summary>ＣＯＤＥ９３の最大コード数です。</summary>
		public const byte OBR_CD93MAX = 40;
		/// <summary>ＣＯＤＥ１２８の最小コード数です。</summary>
		public const byte OBR_C128MIN = 1;
		/// <summary>ＣＯＤＥ１２８の最大コード数です。</summary>
		public const byte OBR_C128MAX = 64;
		/// <summary>ＭＳＩの最小コード数です。</summary>
		public const byte OBR_MSI_MIN = 1;
		/// <summary>ＭＳＩの最大コード数です。</summary>
		public const byte OBR_MSI_MAX = 40;
		/// <summary>ＩＡＴＡの下限値１の最小コード数です。</summary>
		public const byte OBR_IATA_MIN0 = 1;
		/// <summary>ＩＡＴＡの下限値２の最小コード数です。</summary>
		public const byte OBR_IATA_MIN1 = 2;
		/// <summary>ＩＡＴＡの最大コード数です。</summary>
		public const byte OBR_IATA_MAX = 40;
		/// <summary>終了コードを表します。</summary>
		public const uint _E_OK = 0;
		/// <summary>異常コードを表します。</summary>
		public const uint _E_NG = unchecked((uint)-1);
		/// <summary>リーダ不在を表します。</summary>
		public const uint _E_OBR_PON = 0xffff0700;
		/// <summary>オプションボード不在を表します。</summary>
		public const uint _E_OBR_POF = 0xffff0701;
		/// <summary>パラメータ不正をを表します。</summary>
		public const uint _E_PRM = unchecked((uint)-2);
		/// <summary>指定ウィンドウ不在を表します。</summary>
		public const uint _E_OBR_WINERR = 0xffff0703;
		/// <summary>関数終了ステータスの正常値。</summary>
		public const uint OBR_OK = 0;
		/// <summary>関数終了ステータスのエラー値。</summary>
		public const uint OBR_NG = unchecked((uint)-1);
		/// <summary>ボード不在を表わす。</summary>
		public const uint OBR_PON = 0xffff0700;
		/// <summary>オープン実行を表わす。</summary>
		public const uint OBR_POF = 0xffff0701;
		/// <summary>パラメータ不正を表わす。</summary>
		public const uint OBR_PRM = unchecked((uint)-2);
		/// <summary>ウィンドウ不正を表わす。</summary>
		public const uint OBR_WINERR = 0xffff0703;
		/// <summary>デバイスドライバ不在を表わす。</summary>
		public const uint OBR_NOT_DEVICE = 0xffff0703;
		/// <summary>デバイスドライバ読取不正を表わす。</summary>
		public const uint OBR_NOT_DEVICE_DECODE = 0xffff0704;
		/// <summary>水晶キーエラーを表わす。</summary>
		public const uint OBR_ERROR_HOTKEY = 0xffff0705;

        //OBRSetScanningCode OBRGetScanningCode 用定数定義        
		/// <summary>ＣＤ３９のコードを表します。</summary>
		public const uint OBR_CODE39_ON = 0x01;
		/// <summary>ＮＷ－７のコードを表します。</summary>
		public const uint OBR_NW7_ON = 0x02;
		/// <summary>ＷＰＣ－Ａのコードを表します。</summary>
		public const uint OBR_WPCA_ON = 0x04;
		/// <summary>ＷＰＣのコードを表します。</summary>
		public const uint OBR_WPC_ON = 0x08;
		/// <summary>ＵＰＣ－Ａのコードを表します。</summary>
		public const uint OBR_UPCA_ON = 0x10;
		/// <summary>ＵＰＣのコードを表します。</summary>
		public const uint OBR_UPC_ON = 0x20;
		/// <summary>ＩＤＦ２ｏｆ５のコードを表します。</summary>
		public const uint OBR_IDF_ON = 0x40;
		/// <summary>ＩＴＦ２ｏｆ５のコードを表します。</summary>
		public const uint OBR_ITF_ON = 0x80;
		/// <summary>ＣＯＤＥ９３のコードを表します。</summary>
		public const uint OBR_CODE93_ON = 0x100;
		/// <summary>ＣＯＤＥ１２８のコードを表します。</summary>
		public const uint OBR_CODE128_ON = 0x200;
		/// <summary>ＭＳＩのコードを表します。</summary>
		public const uint OBR_MSI_ON = 0x400;
		/// <summary>ＩＡＴＡのコードを表します。</summary>
		public const uint OBR_IATA_ON = 0x800;

        //OBRChangeBuffMode OBRGetMode 用定数定義
		/// <summary>バッファオープンモードがワード通信モードを表します。</summary>
		public const uint OBR_NORMAL = 0;
		/// <summary>関数終了ステータスのエラー値を表します。</summary>
		public const uint OBR_ERROR = unchecked((uint)-1);
		/// <summary>オプションボードの存在を表します。</summary>
		public const uint OBR_OPENEXEC = 0xffff0700;
		/// <summary>オプションボードの不在を表します。</summary>
		public const uint OBR_OPEN_NOEXEC = 0xffff0701;
		/// <summary>パラメータ不正を表します。</summary>
		public const uint OBR_PARAMETER_ERROR = unchecked((uint)-2);
		/// <summary>指定ウィンドウハンドル不在を表します。</summary>
		public const uint OBR_WINERROR = 0xffff0703;
		/// <summary>コードの未使用を表します。</summary>
		public const byte OBR_CODE_DISABLE = 0;
		/// <summary>コードの使用を表します。</summary>
		public const byte OBR_CODE_ENBLE = 1;
		/// <summary>コードを無視します。</summary>
		public const byte OBR_CODE_IGNORE = 2;
		/// <summary>ＣＤ３９のデフォルト長３８桁を表します。</summary>
		public const uint OBR_CD39SIN = 1;
		/// <summary>ＮＷ－７のデフォルト長３８桁を表します。</summary>
		public const uint OBR_NW_7SIN = 1;
		/// <summary>ＩＴＦ２ｏｆ５のデフォルト長４０桁を表します。</summary>
		public const uint OBR_ITF_SIN = 2;
		/// <summary>ＣＯＤＥ９３のデフォルト長４０桁を表します。</summary>
		public const uint OBR_CD93DEF = 3;
		/// <summary>ＣＯＤＥ１２８のデフォルト長６４桁を表します。</summary>
		public const uint OBR_C128DEF = 2;


        //OBRSetScanningCode OBRGetScanningCode OBRGetScanningMode 用定数定義
		/// <summary>全部に使用および未使用です。</summary>
		public const uint OBR_DCAL = 0;
		/// <summary>ＮＷ－７（２）がオフを表します。【下位からの数値）</summary>
		public const uint OBR_DWPC = 12;
		/// <summary>ＵＰＣ－Ａ（０）がオフを表します。【下位からの数値）</summary>
		public const uint OBR_DUPC = 48;
		/// <summary>ＮＷ－７（２）/ＵＰＣ－Ａ（０）がオフを表します。【下位からの数値）</summary>
		public const uint OBR_DCWU = 60;
		/// <summary>ＩＴＦ２ｏｆ５（６）がオフを表します。【下位からの数値）</summary>
		public const uint OBR_IDTF = 192;
		///<summary>ＣＯＤＥ３９</summary>
		public const uint OBR_CD39 = 0x01;
		/// <summary>ＮＷ－７</summary>
		public const uint OBR_NW_7 = 0x02;
		/// <summary>ＷＰＣ－Ａ</summary>
		public const uint OBR_WPCA = 0x04;
		/// <summary>ＷＰＣ</summary>
		public const uint OBR_WPC = 0x08;
		/// <summary>ＵＰＥＡ</summary>
		public const uint OBR_UPEA = 0x10;
		/// <summary>ＵＰＥ</summary>
		public const uint OBR_UPE = 0x20;
		/// <summary>ＵＰＣ－Ａ</summary>
		public const uint OBR_UPCA = 0x10;
		/// <summary>ＵＰＣ</summary>
		public const uint OBR_UPC = 0x20;
		/// <summary>ＩＤＦ２ｏｆ５</summary>
		public const uint OBR_IDF = 0x40;
		/// <summary>ＩＴＦ２ｏｆ５</summary>
		public const uint OBR_ITF = 0x80;
		/// <summary>ＣＯＤＥ９３</summary>
		public const uint OBR_CD93 = 0x100;
		/// <summary>ＣＯＤＥ１２８</summary>
		public const uint OBR_CD128 = 0x200;
		/// <summary>ＭＳＩ</summary>
		public const uint OBR_MSI = 0x400;
		/// <summary>ＩＡＴＡ</summary>
		public const uint OBR_IATA = 0x800;
		/// <summary>全部に未使用です。</summary>
		public const uint OBR_NONDT = 0xffffffffU;
		/// <summary>全部に使用です。</summary>
		public const uint OBR_ALL = 0xfff;


        //OBRSetScanningMode OBRGetScanningMode 用定数定義
		/// <summary>ＣＯＤＥ３９予備データ値のオン値を表わします。</summary>
		public const byte OBR_39SON = 0;
		/// <summary>ＣＯＤＥ３９予備データ値のオフ値を表わします。</summary>
		public const byte OBR_39SOFF = 1;
		/// <summary>ＣＯＤＥーＦＵＬＬ　ＡＳＣＩＩ予備データ値のオン値を表わします。</summary>
		public const byte OBR_39ASON = 2;
		/// <summary>ＣＯＤＥーＦＵＬＬ　ＡＳＣＩＩ予備データ値のオフ値を表わします。</summary>
		public const byte OBR_39ASOFF = 3;
		/// <summary>ＮＷ－７予備データ値のオン値を表わします。</summary>
		public const byte OBR_NWSON = 0;
		/// <summary>ＮＷ－７予備データ値のオフ値を表わします。</summary>
		public const byte OBR_NWSOFF = 1;
		/// <summary>ＵＰＣ－Ａ予備データ値のオン値を表わします。</summary>
		public const byte OBR_UPAON = 0;
		/// <summary>ＵＰＣ－Ａ予備データ値のオフ値を表わします。</summary>
		public const byte OBR_UPAOFF = 1;
		/// <summary>ＣＯＤＥ１２８エンコード値のオン値を表わします。</summary>
		public const byte OBR_128AON = 0;
		/// <summary>ＣＯＤＥ１２８エンコード値のオフ値を表わします。</summary>
		public const byte OBR_128AOFF = 1;
		/// <summary>ＲＳ－２３２Ｃ出力のデフォルト値を表わします。</summary>
		public const byte OBR_OUTOFF = 0;
		/// <summary>リモートゲイン端子がＬレベルを表わします。</summary>
		public const byte OBR_GAINL = 0;
		/// <summary>リモートゲイン端子がＳレベルを表わします。</summary>
		public const byte OBR_GAINS = 1;
		/// <summary>リモートゲイン端子のＡＮＤ値を表わします。</summary>
		public const byte OBR_GAINAND = 2;
		/// <summary>リモートゲイン端子のＯＲ値を表わします。</summary>
		public const byte OBR_GAINOR = 3;
		/// <summary>ブザー鳴動オフを表します。</summary>
		public const byte OBR_BUZOFF = 0;
		/// <summary>ブザー鳴動オンを表します。</summary>
		public const byte OBR_BUZON = 1;
		/// <summary>ＬＥＤ点灯オフを表します。</summary>
		public const byte OBR_LEDOFF = 0;
		/// <summary>ＬＥＤ点灯オンを表します。</summary>
		public const byte OBR_LEDON = 1;
		/// <summary>ＬＥＤエラー点灯オンを表します。</summary>
		public const byte OBR_LEDEROF = 2;
		/// <summary>バッファオープンモードが、ワード通信モードのデフォルト値を表します。</summary>
		public const byte OBR_BUFOBR = 0;
		/// <summary>バッファオープンモードがＳＴＸなしを表します。</summary>
		public const byte OBR_STOFF = 2;
		/// <summary>バッファオープンモードが非同期オフを表します。</summary>
		public const byte OBR_ASTOFF = 3;
		/// <summary>読取ＥＮＤを[ＣＲ]を表します。</summary>
		public const byte OBR_ENDCR = 0;
		/// <summary>読取ＥＮＤを[ＬＦ]を表します。</summary>
		public const byte OBR_ENDLF = 1;
		/// <summary>読取ＥＮＤを[ＣＲ][ＬＦ]を表します。</summary>
		public const byte OBR_ENDCL = 2;
		/// <summary>パスワード比較値が通常を表します。</summary>
		public const byte OBR_NORM = 0;
		/// <summary>パスワード比較値が反転を表します。</summary>
		public const byte OBR_DANN = 1;
		/// <summary>ファンクションキーが待機モードを表します。</summary>
		public const uint OBR_TRIG0 = 0;
		/// <summary>ファンクションキーが連続モードを表します。</summary>
		public const uint OBR_TRIG1 = 1;
		/// <summary>ファンクションキーが一時停止モードを表します。</summary>
		public const uint OBR_TRIG2 = 2;
		/// <summary>密度チェック関数用オープンモードを表します。</summary>
		public const uint OBR_CHK_ON = 0x80000000;
		/// <summary>待機出力関数用オープンモードを表します。</summary>
		public const uint OBR_OUT_ON = 0x40000000;
		/// <summary>密度チェックオン定義を表します。</summary>
		public const uint OBR_CHKDON = 0x01;
		/// <summary>密度チェックオフ定義を表します。</summary>
		public const uint OBR_CHKDOFF = 0;
		/// <summary>密度チェック中央基準を表します。</summary>
		public const uint OBR_CDMSEV = 2;
		/// <summary>密度チェック規定濃度を表します。</summary>
		public const uint OBR_CDMSTN = 3;
		/// <summary>濃度チェックオン定義を表します。</summary>
		public const uint OBR_CHKKON = 0x01;
		/// <summary>濃度チェックオフ定義を表します。</summary>
		public const uint OBR_CHKKOFF = 0;
		/// <summary>型番０を表します。</summary>
		public const byte OBR_TYPE0 = 0;
		/// <summary>型番１を表します。</summary>
		public const byte OBR_TYPE1 = 1;
		/// <summary>型番２を表します。</summary>
		public const byte OBR_TYPE2 = 2;
		/// <summary>型番３を表します。</summary>
		public const byte OBR_TYPE3 = 3;
		/// <summary>型番４を表します。</summary>
		public const byte OBR_TYPE4 = 4;
		/// <summary>型番５を表します。</summary>
		public const byte OBR_TYPE5 = 5;
		/// <summary>オートチェックレベルのカウンタを表します。</summary>
		public const uint OBR_CHKCNT = 0x1;
		/// <summary>正常読取データカウンタを表します。</summary>
		public const uint OBR_READCNT = 0x3;
		/// <summary>積算レーザ放射時間を表します。</summary>
		public const uint OBR_TOTALTIMER = 0x5;
		/// <summary>積算レーザ放射時間を表します。</summary>
		public const uint OBR_LASERDOWNTIMER = 0x5;
		/// <summary>積算ミラー駆動時間タイマ値を表します。</summary>
		public const uint OBR_MIRRTIMER = 0x6;
		/// <summary>レーザＯＦＦ遅延時間タイマを表します。</summary>
		public const uint OBR_OFFTIMER = 0x7;
		/// <summary>受信無しの結果を表します。</summary>
		public const uint OBR_NULLDATA = 0;
		/// <summary>フィルタせずを表します。</summary>
		public const uint OBR_NOFILTER = 0;
		/// <summary>ソフトウェアフィルタを表します。</summary>
		public const uint OBR_SOFTFILTER = 1;
		/// <summary>ハードウェアフィルタを表します。</summary>
		public const uint OBR_HARDFILTER = 2;
		/// <summary>ソフトウェアーハードフィルタを表します。</summary>
		public const uint OBR_SOFTHARDFILTER = 3;
		/// <summary>フィルタタイマのデフォルト値（３秒）を表します。</summary>
		public const uint OBR_DEFFILTERTIM = 3;

		/// <summary>
		/// Every other member is static or constant, so an instance holds nothing; the public
		/// constructor only lets one be created.
		/// </summary>
		public LCUDRVCs() {
		}
		/// <summary>
		/// リーダをオープンします。
		/// </summary>
		/// <param name="apHwnd">パソコンからのメッセージを受取るウィンドーハンドル</param>
		/// <param name="dwMode">関数に対するモードにより、以下のようにマップ配列をセットします。</param>
		public static int OBROpen(IntPtr apHwnd, uint dwMode) {
			// The result starts at 0, which is also OBR_OK. If the call throws, the caller gets
			// OBR_NG back once the message box is dismissed.
			int iRet = 0;
			try {
				// apHwnd and dwMode reach LCUDRV.OBROpen unchanged; this wrapper does not check
				// the handle or the mode bits.
				iRet = LCUDRV.OBROpen(apHwnd, dwMode);
			} catch (Exception exobj) {
				// MessageBox.Show is modal, so the calling thread stops here until the box is
				// closed; ToString puts the exception type, message and stack trace into the text.
				MessageBox.Show(exobj.ToString(), "Info OBROpen()");
				// The unchecked cast is required because OBR_NG is the uint 0xFFFFFFFF, which is
				// outside the int range; the bits are kept and the int value is -1.
				iRet = unchecked((int)OBR_NG);
			}
			return iRet;
		}
		/// <summary>
		/// ﾘｰﾀﾞをクローズします。
		/// </summary>
		public static int OBRClose() {
			// The driver's status is returned as is, and OBR_NG after a caught exception.
			int iRet = 0;
			try {
				// Whatever status LCUDRV.OBRClose returns is passed back; this wrapper does not
				// compare it with OBR_OK or any other code.
				iRet = LCUDRV.OBRClose();
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRClose()");
				// Mapped to -1 in the same way as in OBROpen, so open and close failures give the
				// same value.
				iRet = unchecked((int)OBR_NG);
			}
			return iRet;
		}
		/// <summary>
		/// 読み取ったデータを１文字毎読み込みます．
		/// </summary>
		public static byte OBRGetc(ref UInt32 dwRcd) {
			// The result is a byte, not a status int. It starts at 0 and the catch block leaves it
			// there, so a caught exception yields 0 rather than OBR_NG. dwRcd is passed by ref, so
			// a value LCUDRV.OBRGetc stores in it reaches the caller.
			byte bRet = 0;
			try {
				bRet = LCUDRV.OBRGetc(ref  dwRcd);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetc()");
			}
			return bRet;
		}
		/// <summary>
		/// The caller supplies buff; it is neither allocated nor size-checked here. dwRcd and lengs
		/// are passed by ref, so values LCUDRV.OBRGets assigns to them reach the caller. A caught
		/// exception returns -1, as in OBROpen.
		/// </summary>
		public static int OBRGets(Byte[] buff, ref UInt32 dwRcd, ref UInt32 lengs) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGets(buff, ref  dwRcd, ref  lengs);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGets()");
				iRet = unchecked((int)OBR_NG);
			}
			return iRet;
		}
		/// <summary>
		/// バッファ状態を返します。
		/// </summary>
		public static int OBRGetStat(ref UInt32 dwLeng, ref Byte lcnt) {
			// Both outputs come back through ref. If LCUDRV.OBRGetStat throws, the method returns
			// 0 and dwLeng and lcnt keep whatever values they hold at that moment.
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetStat(ref  dwLeng, ref  lcnt);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetStat()");
			}
			return iRet;
		}
		/// <summary>
		/// No arguments are involved; the status of LCUDRV.OBRClearBuff is returned, or 0 after a
		/// caught exception.
		/// </summary>
		public static int OBRClearBuff() {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRClearBuff();
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRClearBuff()");
			}
			return iRet;
		}
		/// <summary>
		/// スキャニングモード設定テーブルを読み込みます。
		/// </summary>
		public static int OBRGetScanningMode(ref M_TBL modtbl) {
			int iRet = 0;
			// mod_buf is sized from modtbl.length and allocated before the try, so an exception
			// raised on this line is not caught by this method and reaches the caller. A length of
			// 0 gives an empty array.
			Byte[] mod_buf = new Byte[modtbl.length];
			try {
				// These three steps must stay in this order. mtblToArray gets the table and the
				// buffer first. LCUDRV.OBRGetScanningMode then sees only the buffer. arrayToMtbl
				// gets the buffer last, with modtbl by ref, so what it writes reaches the caller's
				// table.
				inCall.mtblToArray(modtbl, mod_buf);
				iRet = LCUDRV.OBRGetScanningMode(mod_buf);
				// Skipped if either earlier step throws, in which case modtbl is not rewritten
				// from mod_buf.
				inCall.arrayToMtbl(mod_buf, ref modtbl);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetScanningMode()");
				// Unlike most wrappers in this class, this one reports a caught exception as -1.
				iRet = unchecked((int)OBR_NG);
			}
			return iRet;
		}
		/// <summary>
		/// スキャニングモード状態をセットします。
		/// </summary>
		public static int OBRSetScanningMode(M_TBL modtbl) {
			int iRet = 0;
			// The buffer is sized the same way as in OBRGetScanningMode and is again allocated
			// outside the try.
			Byte[] mod_buf = new Byte[modtbl.length];
			try {
				inCall.mtblToArray(modtbl, mod_buf);
				// LCUDRV.OBRSetScanningMode receives only the byte array, so mtblToArray has to
				// run before it.
				iRet = LCUDRV.OBRSetScanningMode(mod_buf);
				// modtbl is a value parameter in this method, so the ref refers to this method's
				// own copy. If M_TBL is a struct, the caller never sees what arrayToMtbl writes.
				// If M_TBL is a class, the caller's object is changed.
				inCall.arrayToMtbl(mod_buf, ref modtbl);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetScanningMode()");
				iRet = unchecked((int)OBR_NG);
			}
			return iRet;
		}
		/// <summary>
		/// buftyp is not range-checked here. The buffer-mode constants OBR_BUFOBR (0), OBR_STOFF
		/// (2) and OBR_ASTOFF (3) are bytes of the same type.
		/// </summary>
		public static int OBRChangeBuffMode(Byte buftyp) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRChangeBuffMode(buftyp);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRChangeBuffMode()");
			}
			return iRet;
		}
		/// <summary>
		/// 現在のスキャニングモードを読込みます。
		/// </summary>
		public static int OBRGetScanningCode(ref UInt32 lpdwMode) {
			// lpdwMode comes back by ref and can be tested against the one-bit code flags. For
			// example, 0x203 contains OBR_CD128 (0x200), OBR_NW_7 (0x02) and OBR_CD39 (0x01). A
			// caught exception returns 0.
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetScanningCode(ref  lpdwMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetScanningCode()");
			}
			return iRet;
		}
		/// <summary>
		/// Six values come back by ref. pEnabled is a Boolean here, while the setters take the
		/// enabled state as a byte. OBR_CD39MIN and OBR_CD39MAX set the code counts for CODE39 at 2
		/// to 38.
		/// </summary>
		public static int OBRGetCode39Option(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetCode39Option(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetCode39Option()");
			}
			return iRet;
		}
		/// <summary>
		/// Has the same six outputs as the CODE39 getter, even though OBRSetNW7Option takes only
		/// four values. OBR_NW_7MIN and OBR_NW_7MAX give 2 to 38.
		/// </summary>
		public static int OBRGetNW7Option(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetNW7Option(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetNW7Option()");
			}
			return iRet;
		}
		/// <summary>
		/// All six outputs are requested, although OBRSetWPCAOption takes only the enabled state
		/// and a check-digit byte. The WPC-A count constants run from 10 to 18.
		/// </summary>
		public static int OBRGetWPCAOption(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetWPCAOption(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetWPCAOption()");
			}
			return iRet;
		}
		/// <summary>
		/// OBR_WPC_MIN and OBR_WPC_MAX give 8 to 13 for this code.
		/// </summary>
		public static int OBRGetWPCOption(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetWPCOption(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetWPCOption()");
			}
			return iRet;
		}
		/// <summary>
		/// The UPC-A count constants give 9 to 12. The matching setter takes the enabled state,
		/// check digit and check character, but no lengths.
		/// </summary>
		public static int OBRGetUPCAOption(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetUPCAOption(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetUPCAOption()");
			}
			return iRet;
		}
		/// <summary>
		/// OBR_UPC_MIN and OBR_UPC_MAX are both 7, so the length range for this code has a single
		/// value.
		/// </summary>
		public static int OBRGetUPCOption(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetUPCOption(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetUPCOption()");
			}
			return iRet;
		}
		/// <summary>
		/// The IDF 2of5 count constants allow 2 to 40.
		/// </summary>
		public static int OBRGetIDF2o5Option(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetIDF2o5Option(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetIDF2o5Option()");
			}
			return iRet;
		}
		/// <summary>
		/// The ITF 2of5 count constants start higher, at 4, and end at 40.
		/// </summary>
		public static int OBRGetITF2o5Option(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetITF2o5Option(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetITF2o5Option()");
			}
			return iRet;
		}
		/// <summary>
		/// CODE93 counts run from 1 to 40, set by OBR_CD93MIN and OBR_CD93MAX.
		/// </summary>
		public static int OBRGetCode93Option(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetCode93Option(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetCode93Option()");
			}
			return iRet;
		}
		/// <summary>
		/// CODE128 has the widest count range in this class, 1 to 64. As in the other getters, a
		/// caught exception leaves the return value at 0.
		/// </summary>
		public static int OBRGetCode128Option(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetCode128Option(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetCode128Option()");
			}
			return iRet;
		}
		/// <summary>
		/// MSI counts run from 1 to 40.
		/// </summary>
		public static int OBRGetMSIOption(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetMSIOption(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetMSIOption()");
			}
			return iRet;
		}
		/// <summary>
		/// IATA has two minimum constants, OBR_IATA_MIN0 (1) and OBR_IATA_MIN1 (2), with
		/// OBR_IATA_MAX (40) as the upper count.
		/// </summary>
		public static int OBRGetIATAOption(ref Boolean pEnabled, ref Byte lpbMinLength, ref Byte lpbMaxLength, ref Byte lpbOutFormat, ref Byte lpbCheckDigit, ref Byte lpbCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetIATAOption(ref pEnabled, ref lpbMinLength, ref lpbMaxLength, ref lpbOutFormat, ref lpbCheckDigit, ref lpbCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetIATAOption()");
			}
			return iRet;
		}
		/// <summary>
		/// One byte comes back by ref. The return is 0 both when LCUDRV.OBRGetScanningType returns
		/// 0 and after a caught exception.
		/// </summary>
		public static int OBRGetScanningType(ref Byte lpbMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetScanningType(ref lpbMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetScanningType()");
			}
			return iRet;
		}
		/// <summary>
		/// The byte can be compared with OBR_BUZOFF (0) and OBR_BUZON (1).
		/// </summary>
		public static int OBRGetBuzzer(ref Byte lpbMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetBuzzer(ref lpbMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetBuzzer()");
			}
			return iRet;
		}
		/// <summary>
		/// The LED values defined in this class are OBR_LEDOFF 0, OBR_LEDON 1 and OBR_LEDEROF 2.
		/// </summary>
		public static int OBRGetLED(ref Byte lpbMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetLED(ref lpbMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetLED()");
			}
			return iRet;
		}
		/// <summary>
		/// The buffer-mode bytes defined in this class are 0, 2 and 3; no constant uses 1.
		/// </summary>
		public static int OBRGetBuffType(ref Byte lpbMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetBuffType(ref lpbMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetBuffType()");
			}
			return iRet;
		}
		/// <summary>
		/// OBR_ENDCR 0, OBR_ENDLF 1 and OBR_ENDCL 2 are the end-character values this class defines
		/// for this byte.
		/// </summary>
		public static int OBRGetSuffixChar(ref Byte lpbMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetSuffixChar(ref lpbMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetSuffixChar()");
			}
			return iRet;
		}
		/// <summary>
		/// lpbMode is passed by ref without being read or checked here.
		/// </summary>
		public static int OBRGetModeReadAction(ref Byte lpbMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetModeReadAction(ref lpbMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetModeReadAction()");
			}
			return iRet;
		}
		/// <summary>
		/// The counter is a signed Int32 passed by ref, and OBRSetCheckCounter sends one back as
		/// Int32 too, so a count above Int32.MaxValue cannot pass through either wrapper.
		/// </summary>
		public static int OBRGetCheckCounter(ref Int32 lpiCounter) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetCheckCounter(ref  lpiCounter);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetCheckCounter()");
			}
			return iRet;
		}
		/// <summary>
		/// Uses the same Int32 by-ref pattern as OBRGetCheckCounter.
		/// </summary>
		public static int OBRGetScanningCounter(ref Int32 lpiCounter) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetScanningCounter(ref  lpiCounter);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetScanningCounter()");
			}
			return iRet;
		}
		/// <summary>
		/// The timer value is an Int32; this wrapper does no unit conversion.
		/// </summary>
		public static int OBRGetScanningTimeout(ref Int32 lpiTimer) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetScanningTimeout(ref  lpiTimer);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetScanningTimeout()");
			}
			return iRet;
		}
		/// <summary>
		/// dwMode is a set of the code flags combined with |. For example, OBR_CD39 | OBR_CD128
		/// gives 0x201, and OBR_ALL (0xfff) sets all twelve flags. The value is sent as given, so
		/// bits above 0x800, such as those in OBR_NONDT, are not masked off here.
		/// </summary>
		public static int OBRSetScanningCode(UInt32 dwMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetScanningCode(dwMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetScanningCode()");
			}
			return iRet;
		}
		/// <summary>
		/// Every argument is a byte. OBR_CODE_DISABLE 0, OBR_CODE_ENBLE 1 and OBR_CODE_IGNORE 2 are
		/// the byte values this class defines for bEnabled. The lengths are not compared with
		/// OBR_CD39MIN or OBR_CD39MAX before the call.
		/// </summary>
		public static int OBRSetCode39Option(Byte bEnabled, Byte bMinLength, Byte bMaxLength, Byte bOutFormat, Byte bCheckDigit, Byte bCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetCode39Option(bEnabled, bMinLength, bMaxLength, bOutFormat, bCheckDigit, bCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetCode39Option()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes four values; no check digit or check character is passed for NW-7.
		/// </summary>
		public static int OBRSetNW7Option(Byte bEnabled, Byte bMinLength, Byte bMaxLength, Byte bOutFormat) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetNW7Option(bEnabled, bMinLength, bMaxLength, bOutFormat);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetNW7Option()");
			}
			return iRet;
		}
		/// <summary>
		/// Only the enabled state and check digit are sent; the WPC-A lengths are not set through
		/// this method.
		/// </summary>
		public static int OBRSetWPCAOption(Byte bEnabled, Byte bCheckDigit) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetWPCAOption(bEnabled, bCheckDigit);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetWPCAOption()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes the same two values as OBRSetWPCAOption.
		/// </summary>
		public static int OBRSetWPCOption(Byte bEnabled, Byte bCheckDigit) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetWPCOption(bEnabled, bCheckDigit);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetWPCOption()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes three values: enabled state, check digit and check character, with no lengths.
		/// </summary>
		public static int OBRSetUPCAOption(Byte bEnabled, Byte bCheckDigit, Byte bCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetUPCAOption(bEnabled, bCheckDigit, bCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetUPCAOption()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes the same three values as OBRSetUPCAOption.
		/// </summary>
		public static int OBRSetUPCOption(Byte bEnabled, Byte bCheckDigit, Byte bCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetUPCOption(bEnabled, bCheckDigit, bCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetUPCOption()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes five values: the enabled state, both lengths and both check settings, but no
		/// output format.
		/// </summary>
		public static int OBRSetIDF2o5Option(Byte bEnabled, Byte bMinLength, Byte bMaxLength, Byte bCheckDigit, Byte bCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetIDF2o5Option(bEnabled, bMinLength, bMaxLength, bCheckDigit, bCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetIDF2o5Option()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes the same five values as the IDF setter. bMinLength is passed on even if it is
		/// below OBR_ITF_MIN (4).
		/// </summary>
		public static int OBRSetITF2o5Option(Byte bEnabled, Byte bMinLength, Byte bMaxLength, Byte bCheckDigit, Byte bCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetITF2o5Option(bEnabled, bMinLength, bMaxLength, bCheckDigit, bCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetITF2o5Option()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes four values: the enabled state, two lengths and the check digit.
		/// </summary>
		public static int OBRSetCode93Option(Byte bEnabled, Byte bMinLength, Byte bMaxLength, Byte bCheckDigit) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetCode93Option(bEnabled, bMinLength, bMaxLength, bCheckDigit);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetCode93Option()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes five values, including the output format but no check character.
		/// </summary>
		public static int OBRSetCode128Option(Byte bEnabled, Byte bMinLength, Byte bMaxLength, Byte bOutFormat, Byte bCheckDigit) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetCode128Option(bEnabled, bMinLength, bMaxLength, bOutFormat, bCheckDigit);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetCode128Option()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes the same five values as the 2of5 setters.
		/// </summary>
		public static int OBRSetMSIOption(Byte bEnabled, Byte bMinLength, Byte bMaxLength, Byte bCheckDigit, Byte bCheckChar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetMSIOption(bEnabled, bMinLength, bMaxLength, bCheckDigit, bCheckChar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetMSIOption()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes the same four values as the CODE93 setter.
		/// </summary>
		public static int OBRSetIATAOption(Byte bEnabled, Byte bMinLength, Byte bMaxLength, Byte bCheckDigit) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetIATAOption(bEnabled, bMinLength, bMaxLength, bCheckDigit);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetIATAOption()");
			}
			return iRet;
		}
		/// <summary>
		/// bType is passed on without a range check; a caught exception returns 0.
		/// </summary>
		public static int OBRSetScanningType(Byte bType) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetScanningType(bType);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetScanningType()");
			}
			return iRet;
		}
		/// <summary>
		/// OBR_BUZOFF 0 and OBR_BUZON 1 are the buzzer values defined in this class; any other byte
		/// is still passed on.
		/// </summary>
		public static int OBRSetBuzzer(Byte bMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetBuzzer(bMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetBuzzer()");
			}
			return iRet;
		}
		/// <summary>
		/// Accepts any byte; 0, 1 and 2 are the LED values defined in this class.
		/// </summary>
		public static int OBRSetLED(Byte bMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetLED(bMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetLED()");
			}
			return iRet;
		}
		/// <summary>
		/// bEndchar is passed as is; the class defines 0 for CR, 1 for LF and 2 for CR followed by
		/// LF.
		/// </summary>
		public static int OBRSetSuffixChar(Byte bEndchar) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetSuffixChar(bEndchar);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetSuffixChar()");
			}
			return iRet;
		}
		/// <summary>
		/// bType is passed through unchanged, with no check against any constant.
		/// </summary>
		public static int OBRSetModeReadAction(Byte bType) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetModeReadAction(bType);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetModeReadAction()");
			}
			return iRet;
		}
		/// <summary>
		/// iCounter is an Int32, so a negative number is passed on unchanged.
		/// </summary>
		public static int OBRSetCheckCounter(Int32 iCounter) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetCheckCounter(iCounter);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetCheckCounter()");
			}
			return iRet;
		}
		/// <summary>
		/// Uses the same Int32 pass-through as OBRSetCheckCounter.
		/// </summary>
		public static int OBRSetScanningCounter(Int32 iCounter) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetScanningCounter(iCounter);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetScanningCounter()");
			}
			return iRet;
		}
		/// <summary>
		/// The timeout is passed on as given, with no unit conversion or bounds check.
		/// </summary>
		public static int OBRSetScanningTimeout(Int32 iTimer) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetScanningTimeout(iTimer);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetScanningTimeout()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes no arguments; this wrapper only relays the call and its status.
		/// </summary>
		public static int OBRSetDefaultSymbology() {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetDefaultSymbology();
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetDefaultSymbology()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes no file path or option values; the call and its status are only relayed.
		/// </summary>
		public static int OBRSetIniFileOption() {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetIniFileOption();
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetIniFileOption()");
			}
			return iRet;
		}
		/// <summary>
		/// Like OBRSetIniFileOption, it takes no arguments and returns 0 after a caught exception.
		/// </summary>
		public static int OBRUpDateIniFileOption() {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRUpDateIniFileOption();
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRUpDateIniFileOption()");
			}
			return iRet;
		}
		/// <summary>
		/// The mode can be compared with OBR_NOFILTER 0, OBR_SOFTFILTER 1, OBR_HARDFILTER 2 and
		/// OBR_SOFTHARDFILTER 3; 3 is the OR of 1 and 2.
		/// </summary>
		public static int OBRGetFilterFunction(ref UInt32 lpdwFuncMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetFilterFunction(ref  lpdwFuncMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetFilterFunction()");
			}
			return iRet;
		}
		/// <summary>
		/// dwFuncMode is sent as given. The value for both filters, 3, equals OBR_SOFTFILTER |
		/// OBR_HARDFILTER.
		/// </summary>
		public static int OBRSetFilterFunction(UInt32 dwFuncMode) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetFilterFunction(dwFuncMode);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetFilterFunction()");
			}
			return iRet;
		}
		/// <summary>
		/// The timer comes back as an Int32 by ref; the default timer constant OBR_DEFFILTERTIM is
		/// 3.
		/// </summary>
		public static int OBRGetFilterOnTimer(ref Int32 lpiTimer) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRGetFilterOnTimer(ref  lpiTimer);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRGetFilterOnTimer()");
			}
			return iRet;
		}
		/// <summary>
		/// iTimer is passed unchanged; it is not compared with OBR_DEFFILTERTIM.
		/// </summary>
		public static int OBRSetFilterOnTimer(Int32 iTimer) {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRSetFilterOnTimer(iTimer);
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRSetFilterOnTimer()");
			}
			return iRet;
		}
		/// <summary>
		/// Takes no arguments; like most wrappers in this class, it returns 0 when the call throws.
		/// </summary>
		public static int OBRIntLogRequest() {
			int iRet = 0;
			try {
				iRet = LCUDRV.OBRIntLogRequest();
			} catch (Exception exobj) {
				MessageBox.Show(exobj.ToString(), "Info OBRIntLogRequest()");
			}
			return iRet;
		}
	}
}
