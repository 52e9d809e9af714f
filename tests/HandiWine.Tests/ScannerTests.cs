/*
 * Tests where a scanned code lands, in the running program. The scanner menu item is a toggle, and
 * scans are fed by appending a line to the scan file. What receives the scan depends on the
 * focused control and the tab: a barcode search box takes it and starts the search, the reviews
 * tab sends it to the barcode search and leaves the review box empty, and a settings box simply
 * takes the text. Most tests wait on the STATE:wine:barcode option, which is written once the
 * search has run.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FENMERO;
using Xunit;

namespace HandiWine.Tests
{
	public class ScannerTests
	{
		// 13 digits with a good check digit, so leaving the box raises no barcode message.
		private const string sCode = "9300727001238";

		/// <summary>
		/// Starts with the barcode field in the search list and the stand-in reader on a scan file of
		/// the test's own.
		/// </summary>
		private static TestProgram Start(string sSearchFields, out string sScans)
		{
			TestProgram oProgram = new TestProgram(false);
			sScans = Path.Combine(oProgram.Folder, "scans.txt");
			Environment.SetEnvironmentVariable("HANDIWINE_SCANS", sScans);
			// The options are written before Show, so the panels start with these search fields.
			oProgram.Config["SRC"] = sSearchFields;
			oProgram.Show();
			return oProgram;
		}

		[Fact]
		public void Scan_FillsTheFocusedBarcodeBox_AndRunsTheSearch()
		{
			string sScans;
			using (TestProgram oProgram = Start("barcode;", out sScans))
			{
				oProgram.Exec("INSERT INTO Wine(id, label, barcode) VALUES(1, 'Scanned Shiraz', '" + sCode + "')");
				oProgram.Exec("INSERT INTO Wine(id, label, barcode) VALUES(2, 'Other Merlot', '9300727001245')");
				oProgram.Exec("INSERT INTO Bookmarks(id) VALUES(1)");
				oProgram.Exec("INSERT INTO Bookmarks(id) VALUES(2)");
				FENMEROPanel oWine = oProgram.Panel("Wine");
				TextBox txtBarcode = (TextBox)TestProgram.Get(oWine, "m_txtBarcodeSearch");
				txtBarcode.Focus();
				TestProgram.Pump();
				// The box is focused before the tick, so the scan has a target when it arrives.
				oProgram.Menu("mnuScanner").PerformClick();
				Assert.True(oProgram.Menu("mnuScanner").Checked);

				File.AppendAllText(sScans, sCode + "\n");
				// The STATE option is written by the search, so this waits out the whole path from
				// the file to the results.
				TestProgram.WaitFor(() => oProgram.Config["STATE:wine:barcode"] == sCode, 10);
				Assert.Equal(sCode, txtBarcode.Text);
				ComboBox cboWines = (ComboBox)TestProgram.Get(oWine, "cboWines");
				// The found wine, then the list's own "New".
				Assert.Equal(2, cboWines.Items.Count);
				Assert.Equal("Scanned Shiraz", cboWines.Items[0].ToString());
			}
		}

		[Fact]
		public void Scanner_UntickedIgnoresScans_AndTickedAgainReadsThem()
		{
			string sScans;
			using (TestProgram oProgram = Start("barcode;", out sScans))
			{
				TextBox txtBarcode = (TextBox)TestProgram.Get(oProgram.Panel("Wine"), "m_txtBarcodeSearch");
				txtBarcode.Focus();
				MenuItem mnuScanner = oProgram.Menu("mnuScanner");
				mnuScanner.PerformClick();
				// The second click unticks it again.
				mnuScanner.PerformClick();
				Assert.False(mnuScanner.Checked);
				File.AppendAllText(sScans, "9300727001245\n");
				// The window is pumped for a second, so a scan that was not ignored would have
				// time to arrive.
				DateTime dtEnd = DateTime.Now.AddSeconds(1);
				while (DateTime.Now < dtEnd)
				{
					TestProgram.Pump();
				}
				Assert.Equal("", txtBarcode.Text);

				mnuScanner.PerformClick();
				File.AppendAllText(sScans, sCode + "\n");
				// Once it is ticked again, a new line reaches the search.
				TestProgram.WaitFor(() => oProgram.Config["STATE:wine:barcode"] == sCode, 10);
			}
		}

		[Fact]
		public void Scan_OnTheReviewsTab_GoesToTheBarcodeSearch_NotTheFocusedReview()
		{
			string sScans;
			using (TestProgram oProgram = Start("barcode;", out sScans))
			{
				FENMEROPanel oWine = oProgram.Panel("Wine");
				((TabControl)TestProgram.Get(oWine, "tabControlWine")).SelectedIndex = 2;
				TextBox txtWineReviews = (TextBox)TestProgram.Get(oWine, "txtWineReviews");
				txtWineReviews.Focus();
				TestProgram.Pump();
				oProgram.Menu("mnuScanner").PerformClick();

				File.AppendAllText(sScans, sCode + "\n");
				TestProgram.WaitFor(() => oProgram.Config["STATE:wine:barcode"] == sCode, 10);
				Assert.Equal(sCode, ((TextBox)TestProgram.Get(oWine, "m_txtBarcodeSearch")).Text);
				Assert.Equal("", txtWineReviews.Text);
				// The review box keeps the keyboard and the next scan.
				Assert.Same(txtWineReviews, TestProgram.GetStatic(typeof(FENMEROPanel), "m_oInputControl"));
			}
		}

		[Fact]
		public void Scan_OnTheReviewsTab_ClearsTheOtherSearchFields()
		{
			string sScans;
			using (TestProgram oProgram = Start("label;barcode;", out sScans))
			{
				FENMEROPanel oWine = oProgram.Panel("Wine");
				TextBox txtLabel = (TextBox)TestProgram.Get(((Hashtable)TestProgram.Get(oWine, "m_oSearchControls"))["label"], "oControl");
				txtLabel.Text = "Merlot";
				((TabControl)TestProgram.Get(oWine, "tabControlWine")).SelectedIndex = 2;
				((TextBox)TestProgram.Get(oWine, "txtWineReviews")).Focus();
				TestProgram.Pump();
				oProgram.Menu("mnuScanner").PerformClick();

				File.AppendAllText(sScans, sCode + "\n");
				TestProgram.WaitFor(() => oProgram.Config["STATE:wine:barcode"] == sCode, 10);
				// A scan that arrives this way clears the other search fields, both in the box and
				// in its STATE option.
				Assert.Equal("", txtLabel.Text);
				Assert.Equal("", oProgram.Config["STATE:wine:label"]);
			}
		}

		[Fact]
		public void Scan_OnSubscriptionSettings_FillsTheFocusedBox()
		{
			string sScans;
			using (TestProgram oProgram = Start("barcode;", out sScans))
			{
				oProgram.Menu("mnuCommSetup").PerformClick();
				TextBox txtCompanyNumber = (TextBox)TestProgram.Get(oProgram.Panel("CommSetup"), "txtCompanyNumber");
				txtCompanyNumber.Focus();
				TestProgram.Pump();
				oProgram.Menu("mnuScanner").PerformClick();

				// Text without a check digit is taken too, as nothing here validates it.
				File.AppendAllText(sScans, "TESTER7\n");
				TestProgram.WaitFor(() => txtCompanyNumber.Text == "TESTER7", 5);
			}
		}
	}
}
