/*
 * Tests for the subscription settings panel and the start sequence. The update button writes each
 * box into Config under its own short key and then disables itself. At start, the log returned by
 * RunStart shows the dial-up connection named by RAN being opened before the comms, or the dial
 * error at which the start stops.
 */
using System;
using System.Windows.Forms;
using FENMERO;
using Xunit;

namespace HandiWine.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SubscriptionSettings_ListsTheConnections_AndTheTickSavesEachBoxUnderItsTag()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				oProgram.Menu("mnuCommSetup").PerformClick();
				TestProgram.Pump();
				FENMEROPanel oPanel = oProgram.Panel("CommSetup");
				FENMEROComboBox cboRASEntry = (FENMEROComboBox)TestProgram.Get(oPanel, "cboRASEntry");
				// "None" comes first, followed by the named connections. The null slots of the
				// list are left out.
				Assert.Equal(new object[] { "None", "802.11b Network" }, System.Linq.Enumerable.Cast<object>(cboRASEntry.Items));
				Assert.Equal("None", cboRASEntry.SelectedItem);

				((TextBox)TestProgram.Get(oPanel, "txtCompanyNumber")).Text = "tester";
				((TextBox)TestProgram.Get(oPanel, "txtCompanyPassword")).Text = "code";
				((TextBox)TestProgram.Get(oPanel, "txtWebAddress")).Text = "http://127.0.0.1:9/gencomm/";
				cboRASEntry.SelectedItem = "802.11b Network";
				((TextBox)TestProgram.Get(oPanel, "txtRASUser")).Text = "dialer";
				((TextBox)TestProgram.Get(oPanel, "txtRASPassword")).Text = "secret";
				((TextBox)TestProgram.Get(oPanel, "txtRASPhoneNumber")).Text = "5550100";
				CButton btnUpdate = (CButton)TestProgram.Get(oPanel, "btnUpdate");
				// Changed boxes enable the button, and after the save it is disabled again.
				Assert.True(btnUpdate.Enabled);
				btnUpdate.PerformClick();

				// The hidden unit id box shares WSU; the visible box is written last and wins.
				Assert.Equal("tester", oProgram.Config["WSU"]);
				Assert.Equal("code", oProgram.Config["WSP"]);
				Assert.Equal("http://127.0.0.1:9/gencomm/", oProgram.Config["WSS"]);
				// RAN is read straight from the table, to show the save went through to the
				// database.
				Assert.Equal("802.11b Network", oProgram.Scalar("SELECT value FROM Config WHERE id = 'RAN'"));
				Assert.Equal("dialer", oProgram.Config["RAU"]);
				Assert.Equal("secret", oProgram.Config["RAP"]);
				Assert.Equal("5550100", oProgram.Config["RAH"]);
				Assert.False(btnUpdate.Enabled);

				// A later visit selects the saved connection again.
				oProgram.Menu("mnuWines").PerformClick();
				oProgram.Menu("mnuCommSetup").PerformClick();
				// Returning to the panel selects the saved connection again.
				Assert.Equal("802.11b Network", cboRASEntry.SelectedItem);
			}
		}

		[Fact]
		public void Start_OverTheWirelessConnection_OpensItBeforeTheComms()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				oProgram.Config["WSS"] = "http://127.0.0.1:9/gencomm/";
				oProgram.Config["WSU"] = "tester";
				oProgram.Config["RAN"] = "802.11b Network";
				// The log shows the order: the dial, then the comms, then the request for updates.
				Assert.StartsWith("Starting RAS 802.11b Network\r\nStarting comms to http://127.0.0.1:9/gencomm/\r\nRequesting Updates\r\n", oProgram.RunStart());
			}
		}

		[Fact]
		public void Start_DialsOnlyANamedConnection_AndStopsWithTheRasError()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				oProgram.Config["WSS"] = "http://127.0.0.1:9/gencomm/";
				oProgram.Config["WSU"] = "tester";

				// "None", as the tick stores it, dials nothing.
				oProgram.Config["RAN"] = "None";
				Assert.StartsWith("Starting comms to ", oProgram.RunStart());

				// The stand-in phonebook is empty, so any other name fails to dial.
				oProgram.Config["RAN"] = "Office";
				Assert.Equal("Starting RAS Office\r\nERROR_CANNOT_FIND_PHONEBOOK_ENTRY\r\n", oProgram.RunStart());
				// The start stops at the dial error, so the comms status label is never written.
				Assert.Equal("", ((Label)TestProgram.Get(oProgram.Panel("Comms"), "lblCommStatus")).Text);
			}
		}
	}
}
