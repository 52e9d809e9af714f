/*
 * Tests for the library pieces the program is built on: the masked and key-filtered text box and
 * its edit menu, the scrolling container, the ordered list that allows equal keys, the barcode
 * reader, the dial-up connection, the time structure and the scanning driver calls. Each test
 * builds its own objects, so no state carries from one test to the next. Controls that need focus
 * or a selection go on a form shown by Host. Typed keys go through KeyInput one character at a
 * time, so each assertion sees the text after the box's own key handling has run. Private members
 * are reached by reflection through the TestProgram helpers, so their names here must track the
 * library's.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CalibCs;
using FENMERO;
using Xunit;

namespace HandiWine.Tests
{
	public class LibraryTests
	{
		/// <summary>
		/// Shows the controls on a form of their own, as focus and selection need a live window.
		/// </summary>
		private static Form Host(params Control[] aoControls)
		{
			Form oForm = new Form();
			oForm.ClientSize = new Size(240, 268);
			// The controls are added before Show, so they are created along with the window.
			oForm.Controls.AddRange(aoControls);
			oForm.Show();
			// Pending window messages are handled before the test asks for focus or a selection.
			TestProgram.Pump();
			return oForm;
		}

		/// <summary>
		/// Each character goes through KeyInput rather than into Text, so the mask, the filters and
		/// the caret rules apply; "\b" sends a backspace.
		/// </summary>
		private static void Type(FENMEROTextBox oBox, string sKeys)
		{
			foreach (char c in sKeys)
			{
				oBox.KeyInput(c);
			}
		}

		[Fact]
		public void TextBox_Masks_FormatWhatIsTyped()
		{
			FENMEROTextBox txtPrice = new FENMEROTextBox();
			FENMEROTextBox txtCode = new FENMEROTextBox();
			txtCode.Top = 30;
			using (Form oForm = Host(txtPrice, txtCode))
			{
				// Digits shift in from the right; the mask caps the length at 6.
				txtPrice.FENMEROFormat = "000.00";
				// With nothing typed, the integer places are shown as a single nought.
				Assert.Equal("0.00", txtPrice.Text);
				txtPrice.Focus();
				Type(txtPrice, "123456");
				// Trace: the digits give 0.01, 0.12, 1.23, 12.34 and then 123.45, and the sixth
				// key finds the five digit places full.
				Assert.Equal("123.45", txtPrice.Text);
				Type(txtPrice, "\b");
				// The backspace drops the last digit and shifts the rest right, from 123.45 to
				// 12.34.
				Assert.Equal("12.34", txtPrice.Text);
				// A value set in code is formatted directly and does not pass through the key
				// path.
				txtPrice.FENMEROValue = "7.50";
				Assert.Equal("7.50", txtPrice.Text);

				// The mask is kept in upper case. Literals are put in as typed, and a letter is
				// refused in a digit place.
				txtCode.FENMEROFormat = "xx-000";
				txtCode.Focus();
				Type(txtCode, "AB1C23");
				// Trace: A and B fill the two letter places, the dash goes in before the 1, C is
				// refused, and 2 and 3 fill the rest.
				Assert.Equal("AB-123", txtCode.Text);
				// The value leaves out the mask's literals.
				Assert.Equal("AB123", txtCode.FENMEROValue);
				txtCode.FENMEROValue = "CD45";
				// A short value fills the places from the left, and the unfilled last place is
				// left off the text.
				Assert.Equal("CD-45", txtCode.Text);
			}
		}

		[Fact]
		public void TextBox_ScaleFactor_ConvertsTheValueBothWays()
		{
			FENMEROTextBox txtCases = new FENMEROTextBox();
			using (Form oForm = Host(txtCases))
			{
				txtCases.FENMEROFormat = "0000";
				txtCases.ScaleFactor = 12;
				txtCases.FENMEROValue = "36";
				// The shown number is the value divided by the factor: 36 / 12 = 3.
				Assert.Equal("3", txtCases.Text);
				txtCases.Focus();
				Type(txtCases, "5");
				// After the key the box shows 5, and reading the value multiplies it back: 5 * 12
				// = 60.
				Assert.Equal("60", txtCases.FENMEROValue);
				// A value that is not a number is shown as nought.
				txtCases.FENMEROValue = "n/a";
				Assert.Equal("0", txtCases.Text);
				// With decimals the factor is ScaleFactor over the decimal multiplier, here 12 / 100.
				txtCases.FENMEROFormat = "000.00";
				txtCases.FENMEROValue = "30";
				Assert.Equal("2.50", txtCases.Text);
				// Trace: 30 is shown as 2.50, and reading the value gives 2.50 * 0.12 = 0.3.
				Assert.Equal("0.3", txtCases.FENMEROValue);
			}
		}

		[Fact]
		public void TextBox_SimpleNumericAndUpperCase_FilterTheKeys()
		{
			FENMEROTextBox txtQuantity = new FENMEROTextBox();
			FENMEROTextBox txtName = new FENMEROTextBox();
			txtName.Top = 30;
			using (Form oForm = Host(txtQuantity, txtName))
			{
				// Shrinking keeps the last characters, as of a scanned code.
				txtQuantity.Text = "9300727001238";
				txtQuantity.SimpleNumeric = 5;
				Assert.Equal("01238", txtQuantity.Text);
				txtQuantity.Text = "12";
				txtQuantity.SelectionStart = 2;
				// The caret is at the end. The letter and the point are refused, 3, 4 and 5 are
				// added, and the 6 finds all five places used.
				Type(txtQuantity, "a3.456");
				Assert.Equal("12345", txtQuantity.Text);
				// From the device's own keys only digits and the point reach the box.
				KeyPressEventArgs oLetter = new KeyPressEventArgs('x');
				KeyPressEventArgs oPoint = new KeyPressEventArgs('.');
				// OnKeyPress is the path for the device's own keys. Handled set to true stops the
				// key before the base text box sees it.
				TestProgram.Invoke(txtQuantity, "OnKeyPress", oLetter);
				TestProgram.Invoke(txtQuantity, "OnKeyPress", oPoint);
				Assert.True(oLetter.Handled);
				// The point passes here, though KeyInput dropped it above.
				Assert.False(oPoint.Handled);

				txtName.UpperCase = true;
				txtName.Text = "shiraz";
				txtName.SelectionStart = 3;
				// The case change happens on key up and puts the caret back where it was.
				TestProgram.Invoke(txtName, "OnKeyUp", new KeyEventArgs(Keys.Z));
				Assert.Equal("SHIRAZ", txtName.Text);
				Assert.Equal(3, txtName.SelectionStart);
				// Backspace on a selection deletes the selection alone.
				txtName.Select(2, 2);
				Type(txtName, "\b");
				// The selection starting at 2 and two long is "IR", so SHIRAZ becomes SHAZ.
				Assert.Equal("SHAZ", txtName.Text);
			}
		}

		[Fact]
		public void TextBox_ContextMenu_CopiesCutsAndPastesBetweenBoxes()
		{
			FENMEROTextBox txtFrom = new FENMEROTextBox();
			FENMEROTextBox txtTo = new FENMEROTextBox();
			FENMEROTextBox txtFixed = new FENMEROTextBox();
			txtTo.Top = 30;
			txtFixed.Top = 60;
			using (Form oForm = Host(txtFrom, txtTo, txtFixed))
			{
				txtFrom.Text = "Shiraz";
				txtFrom.Select(0, 4);
				// Menu item 0 copies, 1 cuts and 2 pastes, as the assertions below show. Here
				// "Shir" is copied.
				txtFrom.ContextMenu.MenuItems[0].PerformClick();
				txtTo.Text = "Old Vine ";
				txtTo.Select(9, 0);
				txtTo.ContextMenu.MenuItems[2].PerformClick();
				// The paste goes in at the caret, which sits at the end of "Old Vine ".
				Assert.Equal("Old Vine Shir", txtTo.Text);

				txtFrom.Select(4, 2);
				txtFrom.ContextMenu.MenuItems[1].PerformClick();
				// Cutting the last two characters removes "az" and keeps it for the next paste.
				Assert.Equal("Shir", txtFrom.Text);
				// Pasting replaces the selection.
				txtTo.Select(0, 3);
				txtTo.ContextMenu.MenuItems[2].PerformClick();
				// "Old" is selected and replaced by the cut "az".
				Assert.Equal("az Vine Shir", txtTo.Text);

				txtFixed.Text = "Fixed";
				txtFixed.ReadOnly = true;
				txtFixed.ContextMenu.MenuItems[2].PerformClick();
				// A read-only box takes no paste, and below no cut either.
				Assert.Equal("Fixed", txtFixed.Text);
				txtFixed.Select(0, 3);
				txtFixed.ContextMenu.MenuItems[1].PerformClick();
				Assert.Equal("Fixed", txtFixed.Text);
			}
		}

		[Fact]
		public void ScrollableControl_ShowsABarForChildrenBeyondIt_AndTheBarMovesThem()
		{
			FENMEROScrollableControl oScroll = new FENMEROScrollableControl();
			oScroll.Bounds = new Rectangle(0, 0, 200, 100);
			Label lblTop = new Label();
			lblTop.Bounds = new Rectangle(0, 0, 50, 20);
			Label lblWide = new Label();
			lblWide.Bounds = new Rectangle(0, 180, 300, 40);
			oScroll.Controls.Add(lblTop);
			oScroll.Controls.Add(lblWide);
			using (Form oForm = Host(oScroll))
			{
				oScroll.AutoScroll = true;
				VScrollBar oVBar = (VScrollBar)TestProgram.Get(oScroll, "m_oVScrollBar");
				HScrollBar oHBar = (HScrollBar)TestProgram.Get(oScroll, "m_oHScrollBar");
				Assert.True(oVBar.Visible);
				// Content 220 high in a view of 100 less the 16 pixel bar.
				Assert.Equal(136, oVBar.Maximum);
				// Both bars show, so each view loses the other bar's 16 pixels: content 300 wide
				// less a view of 200 - 16 = 184 gives 116.
				Assert.Equal(116, oHBar.Maximum);

				oVBar.Value = 50;
				oHBar.Value = 30;
				// Each child moves up and left by the bar values: (0,0) becomes (-30,-50).
				Assert.Equal(new Point(-30, -50), lblTop.Location);
				// (0,180) becomes (-30,180 - 50) = (-30,130).
				Assert.Equal(new Point(-30, 130), lblWide.Location);

				oScroll.AutoScroll = false;
				Assert.False(oVBar.Visible);
				// Turning scrolling off hides the bar and returns the children to their own
				// places.
				Assert.Equal(new Point(0, 180), lblWide.Location);

				// Tall enough for its children, it needs no bar.
				oScroll.AutoScroll = true;
				oScroll.Height = 240;
				// Even with 16 pixels taken for a horizontal bar, 240 leaves 224, which is more
				// than the 220 of content.
				Assert.False(oVBar.Visible);
			}
		}

		[Fact]
		public void SortedList_KeepsKeysInOrder_WithDuplicates_AndOneKeyType()
		{
			// The list type is looked up by name in the program's own assembly, so the test
			// reaches that class and not the framework's list of the same name. Every call
			// therefore goes through reflection.
			Type oType = typeof(HandiWine.Program).Assembly.GetType("System.Collections.SortedList");
			object oList = Activator.CreateInstance(oType);
			foreach (string sKey in new string[] { "merlot", "cabernet", "shiraz", "merlot", "riesling" })
			{
				// Each value is the upper-case key plus the count before the add, so the values
				// record the order of insertion: MERLOT0 and then, later, MERLOT3.
				TestProgram.Invoke(oList, "Add", sKey, sKey.ToUpper() + TestProgram.Invoke(oList, "get_Count"));
			}
			string sOrder = "";
			IDictionaryEnumerator oEntries = (IDictionaryEnumerator)TestProgram.Invoke(oList, "GetEnumerator");
			while (oEntries.MoveNext())
			{
				sOrder += oEntries.Key + "=" + oEntries.Value + " ";
			}
			// Keys come out sorted, and equal keys stay in the order they were added.
			Assert.Equal("cabernet=CABERNET1 merlot=MERLOT0 merlot=MERLOT3 riesling=RIESLING4 shiraz=SHIRAZ2 ", sOrder);

			// The first of equal keys is the one read, set and removed.
			TestProgram.Invoke(oList, "set_Item", "merlot", "first");
			// Setting a key that is not there adds nothing: the read below gives null, and the
			// count stays at five until the remove.
			TestProgram.Invoke(oList, "set_Item", "pinot", "absent");
			Assert.Equal("first", TestProgram.Invoke(oList, "get_Item", "merlot"));
			Assert.Null(TestProgram.Invoke(oList, "get_Item", "pinot"));
			TestProgram.Invoke(oList, "Remove", "merlot");
			// With the first "merlot" gone, the later one is found.
			Assert.Equal("MERLOT3", TestProgram.Invoke(oList, "get_Item", "merlot"));
			Assert.Equal(4, TestProgram.Invoke(oList, "get_Count"));

			TargetInvocationException oError = Assert.Throws<TargetInvocationException>(() => TestProgram.Invoke(oList, "Add", 7, "seven"));
			// The first key fixes the key type, so an int after strings is refused. Through
			// reflection the error comes wrapped, with the library's message inside.
			Assert.Equal("Invalid Key Type", oError.InnerException.Message);
			object oNumbers = Activator.CreateInstance(oType);
			TestProgram.Invoke(oNumbers, "Add", 2.5, "b");
			TestProgram.Invoke(oNumbers, "Add", 1.5, "a");
			Assert.Equal("a", TestProgram.Invoke(oNumbers, "GetByIndex", 0));
			Assert.Throws<TargetInvocationException>(() => TestProgram.Invoke(oNumbers, "Add", "c", "c"));
			// Int and double keys share the numeric type and sort together.
			TestProgram.Invoke(oNumbers, "Add", 2, "two");
			TestProgram.Invoke(oNumbers, "Add", 1, "one");
			Assert.Equal("one", TestProgram.Invoke(oNumbers, "GetByIndex", 0));
			// The sorted order is 1, 1.5, 2, 2.5, so "one" is at index 0 and "two" at index 2.
			Assert.Equal("two", TestProgram.Invoke(oNumbers, "GetByIndex", 2));
		}

		[Fact]
		public void BarcodeScanner_NamesTheCodeTypes_AndStripsTheCode39Stars()
		{
			BarcodeScanner oScanner = new BarcodeScanner();
			string sNames = "";
			// The loop takes the twelve single bits from 1 to 2048, and stops when doubling
			// reaches 4096.
			for (uint uiType = 1; uiType <= 2048; uiType *= 2)
			{
				sNames += oScanner.BarcodeTypeName(uiType) + ";";
			}
			Assert.Equal("CODE 39;NW_7;WPCA;WPC;UPCA;UPE;IDF;ITF;CODE 93;CODE 128;MSI;IATA;", sNames);
			Assert.Equal("", oScanner.LastError);
			// 3 has two bits set, so it names no type. It gives an empty name and sets LastError,
			// which was empty after the good lookups.
			Assert.Equal("", oScanner.BarcodeTypeName(3));
			Assert.Equal("Unknown barcode type", oScanner.LastError);

			string sScans = Path.GetTempFileName();
			// The reader takes its scans from the file named in this variable.
			Environment.SetEnvironmentVariable("HANDIWINE_SCANS", sScans);
			string sScan = null;
			uint uiScanType = 0;
			// The handler only records the scan. The test waits on it below because it may run
			// after a delay.
			oScanner.OnScan += delegate(object oSender, string sBarcode, uint uiType)
			{
				uiScanType = uiType;
				sScan = sBarcode;
			};
			Assert.True(oScanner.Open());
			try
			{
				File.AppendAllText(sScans, "*HW42*\n");
				TestProgram.WaitFor(() => sScan != null, 5);
				Assert.Equal("HW42", sScan);
				// Type 1 is the bit named CODE 39 in the table above, and the reader removes that
				// code's surrounding stars.
				Assert.Equal(1u, uiScanType);
			}
			finally
			{
				// The reader is closed before its file is deleted.
				oScanner.Close();
				File.Delete(sScans);
			}
		}

		[Fact]
		public void RAS_NamesItsStatesAndErrors()
		{
			System.RAS.RAS oRas = new System.RAS.RAS();
			string[] asEntries = oRas.EnumEntries();
			// The entry list has twenty slots. Only the first is filled, and the rest are null.
			Assert.Equal(20, asEntries.Length);
			Assert.Equal("802.11b Network", asEntries[0]);
			Assert.Null(asEntries[1]);
			// Even after a successful listing, LastError reads "Unknown error:0".
			Assert.Equal("Unknown error:0", oRas.LastError);

			Assert.False(oRas.Open("Nowhere"));
			// Opening a name that is not in the list fails with this error name as LastError.
			Assert.Equal("ERROR_CANNOT_FIND_PHONEBOOK_ENTRY", oRas.LastError);
			Assert.Equal(System.RAS.RAS.RASCONNSTATE.RASCS_Disconnected, oRas.Status());
			Assert.Equal("RASCS_Disconnected", oRas.StatusMessage(System.RAS.RAS.RASCONNSTATE.RASCS_Disconnected));
			Assert.Equal("RASCS_Connected", oRas.StatusMessage(System.RAS.RAS.RASCONNSTATE.RASCS_Connected));
			// A state outside the enumeration gets an empty message, not a number.
			Assert.Equal("", oRas.StatusMessage((System.RAS.RAS.RASCONNSTATE)99));
		}

		[Fact]
		public void SystemTime_FormatsForTheDatabaseAndForShow()
		{
			WinAPI.SystemTime oTime = new WinAPI.SystemTime();
			oTime.Year = 2004;
			oTime.Month = 3;
			oTime.Day = 7;
			oTime.Hour = 9;
			oTime.Minute = 5;
			oTime.Second = 2;
			oTime.MilliSecond = 40;
			// The database form pads every field, with three digits for the milliseconds.
			Assert.Equal("2004-03-07 09:05:02.040", oTime.ToDBString());
			// The display form is month/day/year, without padding.
			Assert.Equal("3/7/2004", oTime.ToDateString());
		}

		[Fact]
		public void LCUDRVCs_ScanningModeTableGoesThroughTheDriverIntact()
		{
			M_TBL oTable = new M_TBL();
			oTable.length = 2;
			oTable.table = new byte[] { 7, 8, 9 };
			Assert.Equal(0, LCUDRVCs.OBRGetScanningMode(ref oTable));
			// The get call returns 0 and leaves both the table bytes and the length as they were.
			Assert.Equal(new byte[] { 7, 8, 9 }, oTable.table);
			Assert.Equal(2, oTable.length);
			Assert.Equal(0, LCUDRVCs.OBRSetScanningMode(oTable));
			Assert.Equal(new byte[] { 7, 8, 9 }, oTable.table);

			// The buffer is made before the guarded call, so a bad length is not caught there.
			oTable.length = -1;
			// A negative length fails with OverflowException before the driver call is made.
			Assert.Throws<OverflowException>(() => LCUDRVCs.OBRSetScanningMode(oTable));

			byte bBuzzer = 1;
			Assert.Equal(0, LCUDRVCs.OBRGetBuzzer(ref bBuzzer));
			Assert.Equal(0, LCUDRVCs.OBRSetScanningCode(LCUDRVCs.OBR_ALL));
			Assert.Equal(0, LCUDRVCs.OBRSetDefaultSymbology());
		}
	}
}
