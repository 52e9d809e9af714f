using System;
using System.Windows.Forms;
using FENMERO;
using Xunit;

namespace HandiWine.Tests
{
	public class InputPanelTests
	{
		/// <summary>
		/// Heights of the search tab, search fields, details list, review box and cellar summary,
		/// and the top of the Find button.
		/// </summary>
		private static string WineLayout(FENMEROPanel oWine)
		{
			string sLayout = "";
			foreach (string sName in new string[] { "tabControlWine", "pnlSearchControls", "lstWineDetails", "txtWineReviews", "lstCellarSummary" })
			{
				sLayout += ((Control)TestProgram.Get(oWine, sName)).Height + " ";
			}
			return sLayout + ((Control)TestProgram.Get(oWine, "btnSearch")).Top;
		}

		[Fact]
		public void InputPanel_ShrinksTheWinePanel_AndClosedRestoresIt()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				FENMEROPanel oWine = oProgram.Panel("Wine");
				FENMEROTextBox.InputPanel.Enabled = true;
				Assert.Equal("168 104 102 122 121 122", WineLayout(oWine));
				FENMEROTextBox.InputPanel.Enabled = false;
				Assert.Equal("248 184 182 202 201 202", WineLayout(oWine));

				// A window built after the first, which is then closed, hears the input panel too.
				Form oFirst = oProgram.Form;
				oProgram.Show();
				oFirst.Close();
				FENMEROTextBox.InputPanel.Enabled = true;
				Assert.Equal("168 104 102 122 121 122", WineLayout(oProgram.Panel("Wine")));
			}
		}

		[Fact]
		public void InputPanel_ChangedOnAnotherPanel_ReachesTheWinePanelWhenShownAgain()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				FENMEROTextBox.InputPanel.Enabled = true;
				oProgram.Menu("mnuComms").PerformClick();
				TextBox txtMessage = (TextBox)TestProgram.Get(oProgram.Panel("Comms"), "txtMessage");
				Assert.Equal(125, txtMessage.Height);

				FENMEROTextBox.InputPanel.Enabled = false;
				Assert.Equal(207, txtMessage.Height);
				// Only the panel in view heard the change; the Wine panel catches up on showing.
				Control tabControlWine = (Control)TestProgram.Get(oProgram.Panel("Wine"), "tabControlWine");
				Assert.Equal(168, tabControlWine.Height);
				oProgram.Menu("mnuWines").PerformClick();
				Assert.Equal(248, tabControlWine.Height);
			}
		}
	}
}
