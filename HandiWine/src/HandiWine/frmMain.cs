/*
 * Builds the main window's menus and turns each menu click into a panel name: Wine, Comms,
 * CommSetup or SearchSetup. CreatePanel maps these names to panels. Each panel gets the shared
 * Config and, except CommSetup, the database connection. Each is sized to the client area and
 * handed the Wines, Keyboard and Scanner menu items. The constructor shows the Wine panel once the
 * menus exist.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using FENMERO;

namespace HandiWine
{
	/// <summary>
	/// The main window: one panel at a time, chosen from the Wines and Options menus.
	/// </summary>
	public class frmMain : FENMEROForm
	{
		private Config m_oConfig;
		private SqlCeConnection m_oConnection;
		private MainMenu mainMenu;
		private MenuItem mnuWines;
		private MenuItem mnuOptions;
		private MenuItem mnuComms;
		private MenuItem mnuCommSetup;
		private MenuItem mnuSearchSetup;
		private MenuItem mnuKeyboard;
		private MenuItem mnuScanner;

		public frmMain(Config oConfig, SqlCeConnection oConnection)
		{
			m_oConfig = oConfig;
			m_oConnection = oConnection;
			m_sAppName = "HandiWine";
			CButton.SourceModule = "HandiWine";
			// InitializeComponent must run before ShowPanel, because CreatePanel reads
			// ClientRectangle and the menu fields that it sets.
			InitializeComponent();
			ShowPanel("Wine");
		}

		private void InitializeComponent()
		{
			this.mainMenu = new MainMenu();
			this.mnuWines = new MenuItem();
			this.mnuOptions = new MenuItem();
			this.mnuComms = new MenuItem();
			this.mnuCommSetup = new MenuItem();
			this.mnuSearchSetup = new MenuItem();
			this.mnuKeyboard = new MenuItem();
			this.mnuScanner = new MenuItem();

			this.mnuWines.Text = "Wines";
			this.mnuWines.Click += new EventHandler(this.mnuWines_Click);
			this.mnuComms.Text = "Communications";
			this.mnuComms.Click += new EventHandler(this.mnuComms_Click);
			this.mnuCommSetup.Text = "Subscription Settings";
			this.mnuCommSetup.Click += new EventHandler(this.mnuCommSetup_Click);
			this.mnuSearchSetup.Text = "Search Settings";
			this.mnuSearchSetup.Click += new EventHandler(this.mnuSearchSetup_Click);
			this.mnuKeyboard.Text = "Keyboard";
			this.mnuKeyboard.Enabled = false;
			this.mnuScanner.Text = "Scanner";
			this.mnuOptions.Text = "Options";
			this.mnuOptions.MenuItems.Add(this.mnuComms);
			this.mnuOptions.MenuItems.Add(this.mnuCommSetup);
			this.mnuOptions.MenuItems.Add(this.mnuSearchSetup);
			this.mnuOptions.MenuItems.Add(this.mnuKeyboard);
			this.mnuOptions.MenuItems.Add(this.mnuScanner);
			this.mainMenu.MenuItems.Add(this.mnuWines);
			this.mainMenu.MenuItems.Add(this.mnuOptions);

			this.Menu = this.mainMenu;
			// The handheld's screen less its task and menu bars.
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Text = "HandiWine";
		}

		protected override FENMEROPanel CreatePanel(string sPanelName)
		{
			FENMEROPanel oPanel = null;
			switch (sPanelName)
			{
				case "Wine":
					oPanel = new FENMEROPanelWine(m_oConfig, m_oConnection);
					break;
				case "Comms":
					oPanel = new FENMEROPanelComms(m_oConfig, m_oConnection);
					break;
				case "CommSetup":
					oPanel = new FENMEROPanelCommSetup(m_oConfig);
					break;
				case "SearchSetup":
					oPanel = new FENMEROPanelSearchSetup(m_oConfig, m_oConnection);
					break;
			}
			// A name not in the switch leaves oPanel null, and null is what is returned.
			if (oPanel != null)
			{
				oPanel.Name = sPanelName;
				oPanel.Bounds = this.ClientRectangle;
				oPanel.Menu = this.mnuWines;
				oPanel.KeyboardMenu = this.mnuKeyboard;
				oPanel.ScannerMenu = this.mnuScanner;
			}
			return oPanel;
		}

		private void mnuWines_Click(object sender, EventArgs e)
		{
			ShowPanel("Wine");
		}

		private void mnuComms_Click(object sender, EventArgs e)
		{
			ShowPanel("Comms");
		}

		private void mnuCommSetup_Click(object sender, EventArgs e)
		{
			ShowPanel("CommSetup");
		}

		private void mnuSearchSetup_Click(object sender, EventArgs e)
		{
			ShowPanel("SearchSetup");
		}
	}
}
