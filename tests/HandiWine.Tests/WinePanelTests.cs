/*
 * Drives the Wine panel the way a user would, over a small cellar seeded into a new database. Each
 * test calls Start, which builds a TestProgram without its form, inserts countries, regions,
 * varieties and wines, sets the search fields and user in Config, and then shows the form. The
 * test reads the panel's private controls through TestProgram.Get and acts on them with clicks,
 * selections and text. It then checks both the controls and the database rows. A using block over
 * m_oProgram disposes the program, its statics and its folder even when an assertion fails.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using FENMERO;
using Xunit;

namespace HandiWine.Tests
{
	/// <summary>
	/// The Wine panel driven as a user taps it, over a small cellar.
	/// </summary>
	public class WinePanelTests
	{
		/// <summary>
		/// Set by Start in each test; xUnit makes a new instance of this class for each test, so it
		/// is never shared.
		/// </summary>
		private TestProgram m_oProgram;
		private FENMEROPanel m_oPanel;

		/// <summary>
		/// Starts the program over two countries, their regions and three wines, with the given
		/// search fields.
		/// </summary>
		private void Start(string sSearchFields)
		{
			// Built without the form, so the rows and Config values below exist before the panels
			// load.
			m_oProgram = new TestProgram(false);
			m_oProgram.Exec("INSERT INTO Country(id, name) VALUES(1, 'Australia')");
			m_oProgram.Exec("INSERT INTO Country(id, name) VALUES(2, 'France')");
			m_oProgram.Exec("INSERT INTO Region(id, name, id_country) VALUES(1, 'Barossa', 1)");
			m_oProgram.Exec("INSERT INTO Region(id, name, id_country) VALUES(2, 'Coonawarra', 1)");
			m_oProgram.Exec("INSERT INTO Region(id, name, id_country) VALUES(3, 'Bordeaux', 2)");
			m_oProgram.Exec("INSERT INTO Variety(id, name) VALUES(1, 'Shiraz')");
			m_oProgram.Exec("INSERT INTO Variety(id, name) VALUES(2, 'Merlot')");
			// Only wine 1 has a barcode. It is Shiraz at 28.5 from 2018, which the details and
			// cellar summary checks rely on.
			m_oProgram.Exec("INSERT INTO Wine(id, label, barcode, id_country, id_region, id_variety, colour, vintage, retail) VALUES(1, 'Barossa Shiraz', '9300727001238', 1, 1, 1, 'Red', 2018, 28.5)");
			m_oProgram.Exec("INSERT INTO Wine(id, label, id_country, id_region, id_variety, colour, vintage, retail) VALUES(2, 'Coonawarra Shiraz Red', 1, 2, 1, 'Red', 2020, 19)");
			m_oProgram.Exec("INSERT INTO Wine(id, label, id_country, id_region, id_variety, colour, vintage, retail) VALUES(3, 'Bordeaux Merlot', 2, 3, 2, 'Red', 2015, 40)");
			// A list of field names, each ending in ';', that decides which search controls the
			// Wine panel builds.
			m_oProgram.Config["SRC"] = sSearchFields;
			// The user name; the reviews test expects a new reviewer called "tester" to come from
			// it.
			m_oProgram.Config["WSU"] = "tester";
			m_oProgram.Show();
			m_oPanel = m_oProgram.Panel("Wine");
		}

		private object Get(string sField)
		{
			return TestProgram.Get(m_oPanel, sField);
		}

		private WTSSQLComboBox Wines
		{
			get { return (WTSSQLComboBox)Get("cboWines"); }
		}

		private static string[] Texts(ComboBox oCombo)
		{
			string[] sTexts = new string[oCombo.Items.Count];
			for (int i = 0; i < sTexts.Length; i++)
			{
				sTexts[i] = oCombo.Items[i].ToString();
			}
			return sTexts;
		}

		private static void Select(ComboBox oCombo, string sText)
		{
			// A text not in the list gives IndexOf -1, which clears the combo's selection.
			oCombo.SelectedIndex = Array.IndexOf(Texts(oCombo), sText);
			TestProgram.Pump();
		}

		private Control SearchControl(string sField)
		{
			// Entries in m_oSearchControls are keyed by field name, and each holds its control in
			// "oControl"; an operator control is keyed by the field name plus "_OP", as in
			// "vintage_OP".
			return (Control)TestProgram.Get(((Hashtable)Get("m_oSearchControls"))[sField], "oControl");
		}

		/// <summary>
		/// Shows the wine on the given tab.
		/// </summary>
		private void Open(string sLabel, int iTab)
		{
			((RadioButton)Get("rdoAllwines")).PerformClick();
			((Button)Get("btnSearch")).PerformClick();
			((TabControl)Get("tabControlWine")).SelectedIndex = iTab;
			TestProgram.Pump();
			Select(Wines, sLabel);
		}

		/// <summary>
		/// Taps a row of the details list.
		/// </summary>
		private void Tap(string sText)
		{
			((ListView)Get("lstWineDetails")).SelectedItems.Clear();
			Detail(sText).Selected = true;
			TestProgram.Pump();
		}

		private ListViewItem Detail(string sText)
		{
			foreach (ListViewItem oItem in ((ListView)Get("lstWineDetails")).Items)
			{
				if (oItem.Text == sText)
				{
					return oItem;
				}
			}
			// A missing row gives null, so Tap on a text not in the list throws.
			return null;
		}

		private void Click(string sButton)
		{
			((Button)Get(sButton)).PerformClick();
			TestProgram.Pump();
		}

		[Fact]
		public void Find_ListsTheWinesThatMatchTheSearchFields_AndLookupsNarrowEachOther()
		{
			Start("label;id_country;id_region;vintage;");
			using (m_oProgram)
			{
				((RadioButton)Get("rdoAllwines")).PerformClick();
				// Both words must appear: only "Coonawarra Shiraz Red" has "red", and the search
				// ignores case.
				SearchControl("label").Text = "shiraz red";
				Click("btnSearch");
				Assert.Equal(new string[] { "Coonawarra Shiraz Red", "New" }, Texts(Wines));
				Assert.Equal("All", m_oProgram.Config["STATE:Location"]);

				// Choosing a country keeps only its regions.
				SearchControl("label").Text = "";
				Select((ComboBox)SearchControl("id_country"), "France");
				// Barossa and Coonawarra belong to country 1, so with France chosen only the blank
				// entry and Bordeaux remain.
				Assert.Equal(new string[] { "", "Bordeaux" }, Texts((ComboBox)SearchControl("id_region")));
				Click("btnSearch");
				Assert.Equal(new string[] { "Bordeaux Merlot", "New" }, Texts(Wines));

				// A number is compared with the operator beside it.
				Select((ComboBox)SearchControl("id_country"), "");
				SearchControl("vintage_OP").Text = ">=";
				SearchControl("vintage").Text = "2018";
				Click("btnSearch");
				// The 2018 and 2020 vintages pass ">= 2018", and the 2015 Bordeaux does not.
				Assert.Equal(new string[] { "Barossa Shiraz", "Coonawarra Shiraz Red", "New" }, Texts(Wines));

				// Bookmarks and the cellar list only their wines; the cellar fields show with the cellar.
				m_oProgram.Exec("INSERT INTO Cellar(id_wine, quantity, date_time) VALUES(3, 2, '01 Dec 2026')");
				// The vintage is cleared, otherwise it would still exclude the 2015 Bordeaux that
				// the cellar holds.
				SearchControl("vintage").Text = "";
				Assert.False(SearchControl("quantity").Visible);
				((RadioButton)Get("rdoCellar")).PerformClick();
				Assert.True(SearchControl("quantity").Visible);
				Click("btnSearch");
				Assert.Equal(new string[] { "Bordeaux Merlot", "New" }, Texts(Wines));
				((RadioButton)Get("rdoBookmark")).PerformClick();
				Click("btnSearch");
				// No bookmarks were inserted, so only "New" is listed.
				Assert.Equal(new string[] { "New" }, Texts(Wines));
			}
		}
		[Fact]
		public void Details_EditAndSave_ThenNewWine_AndDeleteIt()
		{
			Start("");
			using (m_oProgram)
			{
				Open("Barossa Shiraz", 1);
				ListView lstDetails = (ListView)Get("lstWineDetails");
				FENMEROTextBox txtDetails = (FENMEROTextBox)Get("txtWineDetails");
				Assert.Equal("Australia", Detail("Country").SubItems[1].Text);
				Assert.Equal("28.50", Detail("Retail").SubItems[1].Text);

				// Down and Up move through the wine list and load the wine chosen.
				TestProgram.Invoke(Wines, "OnKeyDown", new KeyEventArgs(Keys.Down));
				TestProgram.Pump();
				Assert.Equal(Wines.Items[1].ToString(), Detail("Label").SubItems[1].Text);
				TestProgram.Invoke(Wines, "OnKeyDown", new KeyEventArgs(Keys.Up));
				TestProgram.Pump();
				Assert.Equal("Barossa Shiraz", Detail("Label").SubItems[1].Text);

				// Text, then an int: the editor's value goes back into the list when another row is
				// chosen, and Save writes the row.
				Tap("Label");
				Assert.True(txtDetails.Visible);
				Assert.Equal("Barossa Shiraz", txtDetails.Text);
				txtDetails.Text = "Barossa Old Vine Shiraz";
				Tap("Vintage");
				// The vintage is an int, and its editor is expected to allow four characters.
				Assert.Equal(4, txtDetails.MaxLength);
				txtDetails.Text = "2017";
				Tap("Retail");
				Click("btnSaveDetails");
				Assert.Equal("Barossa Old Vine Shiraz", m_oProgram.Scalar("SELECT label FROM Wine WHERE id = 1"));
				Assert.Equal(2017, m_oProgram.Scalar("SELECT vintage FROM Wine WHERE id = 1"));
				Assert.Equal("Barossa Old Vine Shiraz", Wines.Text);

				// A lookup takes another row of its table.
				Tap("Variety");
				Select((ComboBox)Get("cboWineDetails"), "Merlot");
				// Tapping another row commits the combo's choice; Merlot is variety 2.
				Tap("Label");
				Click("btnSaveDetails");
				Assert.Equal(2, m_oProgram.Scalar("SELECT id_variety FROM Wine WHERE id = 1"));

				// "New" makes a wine with a user id; "Del" removes it.
				Select(Wines, "New");
				Tap("Label");
				txtDetails.Text = "Shed Blend";
				Tap("Colour");
				Click("btnSaveDetails");
				Assert.Equal("Shed Blend", m_oProgram.Scalar("SELECT label FROM Wine WHERE id = 2000000000"));
				Assert.Equal("Shed Blend", Wines.Text);
				Assert.Equal("Del", ((Button)Get("btnSaveDetails")).Text);
				Click("btnSaveDetails");
				Assert.Equal(0L, m_oProgram.Scalar("SELECT COUNT(*) FROM Wine WHERE id = 2000000000"));

				// With "New" alone in the list (no bookmarks), the saved wine is selected as well.
				TabControl tabWine = (TabControl)Get("tabControlWine");
				tabWine.SelectedIndex = 0;
				((RadioButton)Get("rdoBookmark")).PerformClick();
				Click("btnSearch");
				Assert.Equal(new string[] { "New" }, Texts(Wines));
				tabWine.SelectedIndex = 1;
				Tap("Label");
				txtDetails.Text = "Harbour Fog Merlot";
				Tap("Colour");
				Click("btnSaveDetails");
				Assert.Equal("Harbour Fog Merlot", Wines.Text);
				Assert.Equal("Del", ((Button)Get("btnSaveDetails")).Text);
			}
		}
		[Fact]
		public void Reviews_AddEditAndDelete_AndClaimAReviewWithNoWine()
		{
			Start("");
			using (m_oProgram)
			{
				m_oProgram.Exec("INSERT INTO Reviewer(id, name) VALUES(1, 'Critic')");
				m_oProgram.Exec("INSERT INTO Reviews(id, id_wine, id_reviewer, review_date, review_comments) VALUES(1, 2, 1, '01 Jan 2025', 'Older')");
				m_oProgram.Exec("INSERT INTO Reviews(id, id_wine, id_reviewer, review_date, review_comments) VALUES(2, 2, 1, '01 Jun 2025', 'Newer')");
				m_oProgram.Exec("INSERT INTO Reviews(id, id_wine, id_reviewer, review_date, review_comments) VALUES(3, 0, 1, '01 Mar 2025', 'Unclaimed')");
				Open("Coonawarra Shiraz Red", 2);
				ComboBox cboReviews = (ComboBox)Get("cboWineReviews");
				TextBox txtReview = (TextBox)Get("txtWineReviews");
				// ToShortDateString depends on the current culture, so the expected texts are
				// built the same way the panel builds them.
				string sNoWine = new DateTime(2025, 3, 1).ToShortDateString() + " Critic [No Wine]";
				// The review with wine 0 comes first, marked "[No Wine]". The reviews of this wine
				// follow from newest to oldest, and "New" is last.
				Assert.Equal(new string[] { sNoWine, new DateTime(2025, 6, 1).ToShortDateString() + " Critic", new DateTime(2025, 1, 1).ToShortDateString() + " Critic", "New" }, Texts(cboReviews));

				// A review with no wine is claimed by saving it on this wine.
				Select(cboReviews, sNoWine);
				Assert.Equal("Unclaimed", txtReview.Text);
				Click("btnReviewAddSave");
				Assert.Equal(2, m_oProgram.Scalar("SELECT id_wine FROM Reviews WHERE id = 3"));

				// A new review is written under the user, made a reviewer on first use.
				Select(cboReviews, "New");
				txtReview.Text = "Pepper and plum";
				Click("btnReviewAddSave");
				// The first review by "tester" creates that reviewer, with the same id that new
				// wines get.
				Assert.Equal(2000000000, m_oProgram.Scalar("SELECT id FROM Reviewer WHERE name = 'tester'"));
				Assert.Equal(2000000000, m_oProgram.Scalar("SELECT id_reviewer FROM Reviews WHERE review_comments = 'Pepper and plum'"));
				// The claimed review, Newer, Older, the new review and "New" make five items.
				Assert.Equal(5, cboReviews.Items.Count);

				// Edit, then empty text deletes.
				Select(cboReviews, new DateTime(2025, 1, 1).ToShortDateString() + " Critic");
				txtReview.Text = "Older, still fine";
				Click("btnReviewAddSave");
				Assert.Equal("Older, still fine", m_oProgram.Scalar("SELECT review_comments FROM Reviews WHERE id = 1"));
				// Saving empty text deletes the review instead of writing it.
				txtReview.Text = "";
				Click("btnReviewAddSave");
				Assert.Equal(0L, m_oProgram.Scalar("SELECT COUNT(*) FROM Reviews WHERE id = 1"));
			}
		}

		[Fact]
		public void Cellar_AddCountEditAndDelete_AndTheSummaryTotals()
		{
			Start("");
			using (m_oProgram)
			{
				// Wine 3, the Merlot, holds 2 bottles at 40, which goes into the summary below.
				m_oProgram.Exec("INSERT INTO Cellar(id_wine, quantity, location, purchase, date_time) VALUES(3, 2, 'B2', 40, '01 Dec 2026')");
				Open("Barossa Shiraz", 3);
				ComboBox cboCellar = (ComboBox)Get("cboWineCellar");
				TextBox txtQuantity = (TextBox)Get("txtWineCellarQuantity");
				TextBox txtLocation = (TextBox)Get("txtWineCellarLocation");
				DateTimePicker dtDate = (DateTimePicker)Get("dtWineCellarDate");

				// Entries are listed by date, whatever order they were added in.
				Select(cboCellar, "New");
				txtQuantity.Text = "3";
				txtLocation.Text = "A1";
				dtDate.Value = new DateTime(2026, 11, 5);
				Click("btnCellarSave");
				Select(cboCellar, "New");
				txtQuantity.Text = "1";
				txtLocation.Text = "A2";
				dtDate.Value = new DateTime(2025, 2, 1);
				Click("btnCellarSave");
				string sFirst = new DateTime(2025, 2, 1).ToShortDateString() + " - A2";
				Assert.Equal(new string[] { sFirst, new DateTime(2026, 11, 5).ToShortDateString() + " - A1", "New" }, Texts(cboCellar));

				// +1 and -1, then Save.
				Select(cboCellar, new DateTime(2026, 11, 5).ToShortDateString() + " - A1");
				Assert.Equal("3", txtQuantity.Text);
				Click("btnCellarAdd");
				Click("btnCellarAdd");
				// Starting from 3, two adds and one subtract give 4.
				Click("btnCellarSub");
				Click("btnCellarSave");
				Assert.Equal(4, m_oProgram.Scalar("SELECT quantity FROM Cellar WHERE location = 'A1'"));

				// No quantity and no location deletes the entry.
				Select(cboCellar, sFirst);
				// A quantity of 0 together with an empty location deletes the entry.
				txtQuantity.Text = "0";
				txtLocation.Text = "";
				Click("btnCellarSave");
				Assert.Equal(0L, m_oProgram.Scalar("SELECT COUNT(*) FROM Cellar WHERE location = 'A2'"));

				// The summary is worked out on another thread: bottles and value by variety.
				((TabControl)Get("tabCellar")).SelectedIndex = 1;
				ListView lstSummary = (ListView)Get("lstCellarSummary");
				// The summary is filled in from another thread, so the test waits until its last
				// row reads "Total".
				TestProgram.WaitFor(() => lstSummary.Items.Count > 0 && lstSummary.Items[lstSummary.Items.Count - 1].Text == "Total", 10);
				Assert.Equal(3, lstSummary.Items.Count);
				Assert.Equal("Merlot", lstSummary.Items[0].Text);
				Assert.Equal("2", lstSummary.Items[0].SubItems[1].Text);
				// Merlot 2 and Shiraz 4 (the A2 entry was deleted) make 6 bottles in total.
				Assert.Equal("6", lstSummary.Items[2].SubItems[1].Text);
				// 2 bottles at 40 are 80, plus 4 bottles at 28.5, which are 114, so the total
				// reads 194.00.
				Assert.Equal(String.Format("{0:0.00}", 80 + 4 * 28.5m), lstSummary.Items[2].SubItems[2].Text);
			}
		}

		[Fact]
		public void BookmarkMenu_AddsAndRemovesTheWine_AndRemovesAll()
		{
			Start("");
			using (m_oProgram)
			{
				// The first item of the Wines menu toggles the shown wine's bookmark, and its text
				// tells which way it will go.
				MenuItem mnuBookmark = m_oProgram.Menu("mnuWines").MenuItems[0];
				Open("Bordeaux Merlot", 0);
				Assert.Equal("Add", mnuBookmark.Text);
				mnuBookmark.PerformClick();
				Assert.Equal("Remove", mnuBookmark.Text);
				((RadioButton)Get("rdoBookmark")).PerformClick();
				Click("btnSearch");
				Assert.Equal(new string[] { "Bordeaux Merlot", "New" }, Texts(Wines));
				mnuBookmark.PerformClick();
				Assert.Equal(0L, m_oProgram.Scalar("SELECT COUNT(*) FROM Bookmarks"));

				Open("Barossa Shiraz", 0);
				mnuBookmark.PerformClick();
				Open("Bordeaux Merlot", 0);
				mnuBookmark.PerformClick();
				// The second item removes every bookmark, and the first item's text goes back to
				// "Add".
				m_oProgram.Menu("mnuWines").MenuItems[1].PerformClick();
				Assert.Equal(0L, m_oProgram.Scalar("SELECT COUNT(*) FROM Bookmarks"));
				Assert.Equal("Add", mnuBookmark.Text);
			}
		}

		[Fact]
		public void SearchSettings_TickedFieldsBecomeSearchControls_WithTheirIndexes()
		{
			Start("label;");
			using (m_oProgram)
			{
				m_oProgram.ShowPanel("SearchSetup");
				ListView lstFields = (ListView)TestProgram.Get(m_oProgram.Panel("SearchSetup"), "lstSearchFields");
				foreach (ListViewItem oItem in lstFields.Items)
				{
					// Only Colour and Review date are ticked, so label is dropped from the search
					// fields.
					oItem.Checked = oItem.Text == "Colour" || oItem.Text == "Review date";
				}
				// Going back to the Wine panel is what saves the ticked fields into SRC, in the
				// list's order, and rebuilds the search controls.
				m_oProgram.ShowPanel("Wine");

				Assert.Equal("colour;review_date;", m_oProgram.Config["SRC"]);
				Assert.IsType<FENMEROTextBox>(SearchControl("colour"));
				Assert.IsType<FENMERODateTime>(SearchControl("review_date"));
				Assert.False(((Hashtable)Get("m_oSearchControls")).ContainsKey("label"));
				// The ticked field gets its index and the field that was dropped has none.
				Assert.Equal(1L, m_oProgram.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'wineidxcolour'"));
				Assert.Equal(0L, m_oProgram.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'wineidxlabel'"));
			}
		}
	}
}
