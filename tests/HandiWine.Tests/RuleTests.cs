/*
 * Tests for the rules under the panels: each builds a TestProgram over its own database, seeds
 * rows with Exec, and checks the results through Scalar, the Config indexer or private panel
 * members reached by reflection. They cover options that write through to the Config table,
 * lookups in cached tables, schema reads, search filters, the upload document and its compression,
 * the list view queue filled from a worker thread, and event dispatch by name. A filter test needs
 * the program shown, because the search controls belong to the live Wine panel.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Data.SqlServerCe;
using FENMERO;
using HandiWine;
using Xunit;

namespace HandiWine.Tests
{
	/// <summary>
	/// The rules the panels rest on: options, cached tables, schemas, the upload, filters, and the
	/// list view, events and compression that carry them.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void Config_WritesThroughToTheTable_CutsLongValues_AndNullDeletes()
		{
			using (TestProgram oProgram = new TestProgram(false))
			{
				oProgram.Config["WSU"] = "O'Brien";
				// A value with an apostrophe must survive the write into the table, and a second
				// write replaces the first.
				oProgram.Config["WSU"] = "O'Neil";
				oProgram.Config["LONG"] = new string('x', 250);
				oProgram.Config["GONE"] = "1";
				oProgram.Config["GONE"] = null;

				// A fresh Config on the same connection can only see what reached the table.
				Config oReloaded = new Config();
				oReloaded.Connection = oProgram.Connection;
				Assert.Equal("O'Neil", oReloaded["WSU"]);
				// Values are cut to 200 characters when stored.
				Assert.Equal(200, oReloaded["LONG"].Length);
				// A null write deletes the row, and a missing key reads as an empty string.
				Assert.Equal("", oReloaded["GONE"]);
				Assert.Equal(0L, oProgram.Scalar("SELECT COUNT(*) FROM Config WHERE id = 'GONE'"));
			}
		}

		[Fact]
		public void CachedTable_FindsFromTheRowAfterTheStart_InTheSortOrder()
		{
			using (TestProgram oProgram = new TestProgram(false))
			{
				oProgram.Exec("INSERT INTO Region(id, name, id_country) VALUES(1, 'Barossa', 1)");
				oProgram.Exec("INSERT INTO Region(id, name, id_country) VALUES(2, 'Bordeaux', 2)");
				oProgram.Exec("INSERT INTO Region(id, name, id_country) VALUES(3, 'Adelaide Hills', 1)");
				// The sort field is static, so it must be set before the table is built, and it
				// stays set for later tables. Sorted by name, the rows are Adelaide Hills,
				// Barossa, Bordeaux.
				CachedTable.CachedTableSortField = "name";
				CachedTable oTable = new CachedTable(oProgram.Connection, "REGION");
				Assert.Equal(3, oTable.RecordCount);
				// Without a start row, the search begins at the first row in the sort order.
				Assert.Equal("Adelaide Hills", oTable.Find("id_country", 1)["name"]);
				// Find moves Row to the match, so passing Row continues after it. The string "1"
				// matches the int column.
				Assert.Equal("Barossa", oTable.Find("id_country", "1", oTable.Row)["name"]);
				// After Barossa only Bordeaux remains, and its country is 2.
				Assert.Null(oTable.Find("id_country", 1, oTable.Row));
				// A missing table gives an empty cache, not an exception.
				Assert.Equal(0, new CachedTable(oProgram.Connection, "NoSuchTable").RecordCount);
				// A combo box with nothing listed yet is left without a selection.
				FENMEROCachedTableComboBox cboRegion = new FENMEROCachedTableComboBox();
				cboRegion.Load(false, 2);
				Assert.Null(cboRegion.SelectedItem);
			}
		}

		[Fact]
		public void TableSchema_GivesTheDeclaredTypesSizesAndScales_AndNullForAMissingTable()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				FENMEROPanel oPanel = oProgram.Panel("Wine");
				// GetTableSchema maps each column name to a FieldSchema with the declared type,
				// size and scale.
				Hashtable oSchema = (Hashtable)TestProgram.Invoke(oPanel, "GetTableSchema", "Cellar");
				Assert.Equal("INT", ((FieldSchema)oSchema["id"]).ProviderType);
				Assert.Equal("NVARCHAR", ((FieldSchema)oSchema["location"]).ProviderType);
				Assert.Equal(10, ((FieldSchema)oSchema["location"]).ColumnSize);
				Assert.Equal("NUMERIC", ((FieldSchema)oSchema["purchase"]).ProviderType);
				Assert.Equal(2, ((FieldSchema)oSchema["purchase"]).NumericScale);
				Assert.Equal("DATETIME", ((FieldSchema)oSchema["date_time"]).ProviderType);
				Assert.Equal("NTEXT", ((FieldSchema)((Hashtable)TestProgram.Invoke(oPanel, "GetTableSchema", "Reviews"))["review_comments"]).ProviderType);
				Assert.Null(TestProgram.Invoke(oPanel, "GetTableSchema", "NoSuchTable"));
				// The error is a line of the log beside the program.
				string sLog = System.IO.Path.ChangeExtension(typeof(Program).Assembly.Location, ".log");
				Assert.Contains("select * from NoSuchTable : ", System.IO.File.ReadAllText(sLog));
			}
		}

		[Fact]
		public void Filter_ComparesDatesAsDates_AndZeroAlsoMatchesNoValue()
		{
			using (TestProgram oProgram = new TestProgram(false))
			{
				oProgram.Exec("INSERT INTO Reviewer(id, name) VALUES(1, 'Critic')");
				oProgram.Exec("INSERT INTO Wine(id, label, vintage) VALUES(1, 'Early', 2010)");
				oProgram.Exec("INSERT INTO Wine(id, label) VALUES(2, 'Late')");
				oProgram.Exec("INSERT INTO Reviews(id, id_wine, id_reviewer, review_date, review_comments) VALUES(1, 1, 1, '28 Feb 2025 10:00:00', 'Tart')");
				oProgram.Exec("INSERT INTO Reviews(id, id_wine, id_reviewer, review_date, review_comments) VALUES(2, 2, 1, '" + new DateTime(2025, 11, 2).ToShortDateString() + "', 'Ripe')");
				// SRC lists the search fields, each ended by a semicolon.
				oProgram.Config["SRC"] = "vintage;review_date;";
				oProgram.Config["STATE:Location"] = "All";
				oProgram.Show();
				FENMEROPanel oPanel = oProgram.Panel("Wine");
				Hashtable oControls = (Hashtable)TestProgram.Get(oPanel, "m_oSearchControls");
				// Each search entry holds its control in a field named oControl. The key with
				// "_OP" added is the operator box for that field.
				Func<string, Control> oControl = sName => (Control)TestProgram.Get(oControls[sName], "oControl");
				ComboBox cboWines = (ComboBox)TestProgram.Get(oPanel, "cboWines");

				((DateTimePicker)oControl("review_date")).Value = new DateTime(2025, 3, 1);
				oControl("review_date_OP").Text = ">=";
				((Button)TestProgram.Get(oPanel, "btnSearch")).PerformClick();
				Assert.Equal("Late", cboWines.Items[0].ToString());
				// The second item is the list's own "New", so only the wine reviewed after the
				// picked date is found.
				Assert.Equal(2, cboWines.Items.Count);

				oControl("review_date_OP").Text = "<";
				oControl("vintage").Text = "0";
				((Button)TestProgram.Get(oPanel, "btnSearch")).PerformClick();
				// The early wine's vintage is not 0, and the late wine's review is not before the
				// date, so only "New" is left.
				Assert.Equal(1, cboWines.Items.Count);
				oControl("review_date_OP").Text = ">=";
				((Button)TestProgram.Get(oPanel, "btnSearch")).PerformClick();
				// The late wine has no vintage, and 0 matches that as well as 0 itself.
				Assert.Equal("Late", cboWines.Items[0].ToString());
			}
		}

		[Fact]
		public void Upload_SendsRowsChangedSinceTheLastUpload_ZippedAndMarked_AndTheCellarOnlyWhenAsked()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				oProgram.Exec("INSERT INTO Wine(id, label, p_updated) VALUES(1, 'Old', '01 Jan 2026 08:00:00')");
				oProgram.Exec("INSERT INTO Wine(id, label, p_updated) VALUES(2, 'Changed', '13 Dec 2026 09:30:00')");
				oProgram.Exec("INSERT INTO Cellar(id_wine, quantity, date_time, p_updated) VALUES(1, 2, '01 Jan 2026', '01 Jan 2026 08:00:00')");
				// WST is the time of the last upload. Only the second wine was updated after it,
				// and the first wine and the cellar row were updated before.
				oProgram.Config["WST"] = "13 Dec 2026 09:00:00";
				FENMEROPanel oPanel = new FENMEROPanelComms(oProgram.Config, oProgram.Connection);

				XmlDocument oDoc = (XmlDocument)TestProgram.Invoke(oPanel, "GetCommsDocument");
				XmlElement oWine = (XmlElement)oDoc.DocumentElement.SelectSingleNode("Wine");
				// The root marks each compressed table with an attribute "zip", and the table's
				// rows become text, so no child element is left.
				Assert.Equal("zip", oDoc.DocumentElement.GetAttribute("Wine"));
				Assert.Null(oWine.FirstChild as XmlElement);
				// Cellar is left out unless it is asked for.
				Assert.Null(oDoc.DocumentElement.SelectSingleNode("Cellar"));
				ZipControl.XmlZip.UncompressNode(oWine);
				Assert.Single(oWine.ChildNodes);
				Assert.Equal("Changed", ((XmlElement)oWine.FirstChild).GetAttribute("label"));
				Assert.Equal("13 Dec 2026 09:30:00", ((XmlElement)oWine.FirstChild).GetAttribute("p_updated"));

				oProgram.Config["ULC"] = "1";
				// ULC set to "1" together with the panel's m_bFirstStartComms flag makes the next
				// document carry Cellar.
				TestProgram.SetField(oPanel, "m_bFirstStartComms", true);
				oDoc = (XmlDocument)TestProgram.Invoke(oPanel, "GetCommsDocument");
				Assert.Equal("zip", oDoc.DocumentElement.GetAttribute("Cellar"));
			}
		}

		[Fact]
		public void XmlZip_RoundTripsATableElement_AndKeepsItsAttributes()
		{
			XmlDocument oDoc = new XmlDocument();
			// The sample carries an attribute on the table element and a character entity and an
			// escaped ampersand in the rows, so the round trip is checked on each.
			oDoc.LoadXml("<Wine id=\"System.Int32(4)\"><row id=\"1\" label=\"Ch&#226;teau &amp; Co\" /><row id=\"2\" /></Wine>");
			string sContent = oDoc.DocumentElement.InnerXml;
			ZipControl.XmlZip.CompressNode(oDoc.DocumentElement);
			// Compressing replaces the children with one text node and leaves the element's
			// attributes in place.
			Assert.Equal(XmlNodeType.Text, oDoc.DocumentElement.FirstChild.NodeType);
			Assert.Equal("System.Int32(4)", oDoc.DocumentElement.GetAttribute("id"));
			ZipControl.XmlZip.UncompressNode(oDoc.DocumentElement);
			// The InnerXml captured before compression is the measure, so serialized text is
			// compared with serialized text.
			Assert.Equal(sContent, oDoc.DocumentElement.InnerXml);
		}

		[Fact]
		public void ListView_QueuesItemsFromAnotherThread_UntilAFlushThatReplacesTheList()
		{
			Form oForm = new Form();
			FENMEROListView lstView = new FENMEROListView();
			oForm.Controls.Add(lstView);
			oForm.Show();
			lstView.Items.Add("Stale");
			bool bQueued = false;
			Thread oWorker = new Thread(delegate()
			{
				// Called from a worker thread with false as the second argument, the item is
				// queued and not yet shown.
				lstView.AddViewItem(new ListViewItem("First"), false);
				lstView.AddViewItem(new ListViewItem("Second"), false, false);
				bQueued = true;
				lstView.ClearItemsBeforeLoad = true;
				// The null item with true flushes the queue. With ClearItemsBeforeLoad set, the
				// old "Stale" item goes first, and the flag is reset afterwards.
				lstView.AddViewItem(null, true);
			});
			oWorker.Start();
			TestProgram.WaitFor(() => !oWorker.IsAlive, 10);
			Assert.True(bQueued);
			Assert.Equal(2, lstView.Items.Count);
			Assert.Equal("First", lstView.Items[0].Text);
			Assert.False(lstView.ClearItemsBeforeLoad);

			lstView.AddViewItem(new ListViewItem("Third"), false);
			// ClearItems also drops the queued "Third", so the flush below adds nothing.
			lstView.ClearItems();
			lstView.AddViewItem(null, true);
			Assert.Empty(lstView.Items);
			oForm.Dispose();
		}

		[Fact]
		public void EventSync_CallsEveryHandlerOfTheName()
		{
			FENMEROEventSync oSync = new FENMEROEventSync();
			ArrayList oCalls = new ArrayList();
			oSync.RegisterEventHandler("DBChanged", (sender, data) => oCalls.Add("a:" + data));
			oSync.RegisterEventHandler("DBChanged", (sender, data) => oCalls.Add("b:" + data));
			oSync.RegisterEventHandler("SearchCriteria", (sender, data) => oCalls.Add("c:" + data));
			oSync.RaiseEvent("DBChanged", null, "Wine");
			oSync.RaiseEvent("Unheard", null, "x");
			// Handlers run in the order they were registered. A name with no handlers calls
			// nothing and does not throw.
			Assert.Equal(new object[] { "a:Wine", "b:Wine" }, oCalls.ToArray());
		}
	}
}
