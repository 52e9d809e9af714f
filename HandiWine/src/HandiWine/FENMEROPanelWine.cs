/*
 * Shows a wine database held in SQL Server Compact as one panel: a combo of wines at the top,
 * narrowed by a search tab, and tabs that edit the chosen wine's details, reviews and cellar
 * entries with SQL run on the panel's connection. Selecting a wine first offers to save pending
 * edits, then stores its id in m_iWineId and loads the three tabs; each load re-checks m_iWineId
 * and stops once the selection has moved on. Search controls are built from a configured field
 * list. Search values, the chosen wine and the tab are kept in m_oConfig under "STATE:" keys
 * between Deactivate and Activate. The cellar summary is computed on the thread pool, and
 * m_iCellarSummaryId marks results that have gone stale.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.Threading;
using FieldSchema = FENMERO.FieldSchema;

namespace HandiWine
{
	/// <summary>
	/// The connection, event sync, menu, owner thread, focus fields and the schema and cached-table
	/// helpers used below are not declared in this class, so they come from FENMERO.FENMEROPanel.
	/// </summary>
	public class FENMEROPanelWine : FENMERO.FENMEROPanel
	{
		private FENMERO.WTSSQLComboBox cboWines;
		private Panel oTabPanel;
		private TabControl tabControlWine;
		private TabPage tabWineSearch;
		private TabPage tabWineDetails;
		private TabPage tabWineReviews;
		private TabPage tabWineCellar;
		private RadioButton rdoBookmark;
		private RadioButton rdoCellar;
		private RadioButton rdoAllwines;
		private FENMERO.FENMEROScrollableControl pnlSearchControls;
		private FENMERO.CButton btnSearch;
		/// <summary>
		/// Each row stands for one Wine column. Tag holds the column name, Data holds the lookup id
		/// as a string ("0" for plain columns), and SubItems[1] holds the displayed value that
		/// AddNewWine and UpdateWine turn back into SQL.
		/// </summary>
		private FENMERO.FENMEROListView lstWineDetails;
		/// <summary>
		/// These editors share the top of the Details tab. DisplaySelectedWineDetail shows only the
		/// one that fits the selected row's type, and each editor's Tag keeps the value it started
		/// with.
		/// </summary>
		private FENMERO.FENMEROTextBox txtWineDetails;
		private FENMERO.FENMEROTextBox txtCboWineDetails;
		private FENMERO.FENMEROCachedTableComboBox cboWineDetails;
		private FENMERO.FENMERODateTime dtWineDetails;
		private FENMERO.CButton btnSaveDetails;
		private FENMERO.FENMEROComboBox cboWineReviews;
		private FENMERO.FENMEROTextBox txtWineReviews;
		private Button btnReviewAddSave;
		private TabControl tabCellar;
		private TabPage tabCellarDetails;
		private TabPage tabCellarSummary;
		private FENMERO.FENMEROComboBox cboWineCellar;
		private Label lblWineCellarQuantity;
		private FENMERO.FENMEROTextBox txtWineCellarQuantity;
		private FENMERO.CButton btnCellarAdd;
		private FENMERO.CButton btnCellarSub;
		private Label lblWineCellarLocation;
		private FENMERO.FENMEROTextBox txtWineCellarLocation;
		private Label lblWineCellarPurchase;
		private FENMERO.FENMEROTextBox txtWineCellarPurchase;
		private Label lblWineCellarDate;
		private FENMERO.FENMERODateTime dtWineCellarDate;
		private Label lblWineCellarComments;
		private FENMERO.FENMEROTextBox txtWineCellarComments;
		private FENMERO.CButton btnCellarSave;
		private FENMERO.FENMEROListView lstCellarSummary;
		/// <summary>
		/// Its text switches between "Add" and "Remove" in SetBookmarkMenu, and its click handler
		/// reads that text to choose between insert and delete.
		/// </summary>
		private MenuItem m_oBookmarkMenu;
		private MenuItem m_oBookmarkRemoveAllMenu;
		

		private Config	m_oConfig;
		/// <summary>
		/// The loading flags are set while code fills a tab's controls, so the TextChanged handlers
		/// do not treat the filling as a user edit and enable Save.
		/// </summary>
		private bool m_bLoadingDetails;
		private bool m_bLoadingReview;
		private bool m_bLoadingCellar;
		/// <summary>
		/// Guards oSearchCombo_SelectedIndexChanged against re-entry, because it selects and
		/// reloads other search combos, and those raise the same handler.
		/// </summary>
		private bool m_bInSearchCombo_SelectedIndexChanged;
		/// <summary>
		/// Id of the wine selected in cboWines. 0 means none, which disables the bookmark menu.
		/// Each Load method compares its argument with this field and stops once they differ.
		/// </summary>
		private int		m_iWineId = 0;
		/// <summary>
		/// Generation number for the cellar summary. A cellar save increments it, and
		/// LoadCellarSummary drops its result when the number it was queued with no longer matches.
		/// </summary>
		private int		m_iCellarSummaryId = 0;
		/// <summary>
		/// The search text box for the "barcode" field when that field is among the criteria,
		/// otherwise null; int_SetFocusText routes input to it.
		/// </summary>
		private FENMERO.FENMEROTextBox	m_txtBarcodeSearch = null;
		/// <summary>
		/// Index in cboWines of the wine being edited, kept so that saving and deleting act on that
		/// item after the selection moves. -1 means no wine yet, which turns off the save prompts.
		/// </summary>
		private int     m_iCboWinesIndex = -1;
		/// <summary>
		/// Index in cboWineReviews of the review being shown; PromptSaveReview reads its label from
		/// here. It is -1 while the reviews reload.
		/// </summary>
		private int     m_iCboWineReviewsIndex = -1;
		/// <summary>
		/// Besides wrapping the Load methods, these delegates are the Monitor lock objects that
		/// keep two loads of the same tab from filling its controls at once.
		/// </summary>
		private WaitCallback oLoadReviews;
		private WaitCallback oLoadDetails;
		private WaitCallback oLoadCellar;
		/// <summary>
		/// Appended to the label of a review whose id_wine is 0. Saving such a review while a wine
		/// is selected assigns the review to that wine.
		/// </summary>
		private string m_sReviewNoWine = "[No Wine]";
		/// <summary>
		/// Maps a key to a SearchControlDef for every control on the search panel. The input is
		/// keyed by its field name, its comparison list by the field name plus "_OP", and its label
		/// by the row's Y offset as text.
		/// </summary>
		private Hashtable m_oSearchControls = new Hashtable();

		/// <summary>
		/// Pairs a search control with the table its field belongs to. The table name is used to
		/// hide the cellar-only criteria and forms part of the "STATE:" config key that stores the
		/// control's value.
		/// </summary>
		internal class SearchControlDef
		{
			public string sTableName;
			public Control oControl;

			public SearchControlDef(string sTable, Control oCtl)
			{
				this.sTableName = sTable;
				this.oControl = oCtl;
			}
		}
		/// <summary>
		/// Hold DatabaseChanged's arguments while the call is marshalled to the owner thread, where
		/// int_DatabaseChanged reads them back.
		/// </summary>
		private object m_oSender = null;
		private object m_oData = null;

		private enum eFieldDefItem
		{
			eOrdinal,
			eColumnSize,
			eNumericPrecision,
			eNumericScale,
			DataType
		}

		/// <summary>
		/// The WaitCallbacks must exist before InitializeComponent runs, since the Load methods
		/// lock on them. The two registered handlers react to database changes and to a new list of
		/// search fields.
		/// </summary>
		public FENMEROPanelWine(Config oConfig, SqlCeConnection oConnection) : base(oConnection)
		{
			m_oConfig = oConfig;
			oLoadReviews = new WaitCallback(LoadReviews);
			oLoadDetails = new WaitCallback(LoadDetails);
			oLoadCellar = new WaitCallback(LoadCellar);

			InitializeComponent();

			m_oEventSync.RegisterEventHandler("DBChanged",new FENMERO.FENMEROEvent(DatabaseChanged));
			m_oEventSync.RegisterEventHandler("SearchCriteria", new FENMERO.FENMEROEvent(SearchCriteriaChanged));
		}

		/// <summary>
		/// Builds and lays out the controls for a 240-pixel-wide area. It then builds the search
		/// criteria and checks the radio button saved under "STATE:Location": "Cellar", "All", or
		/// Bookmarks for anything else. pnlSearchControls must exist before LoadSearchCriteria
		/// fills it.
		/// </summary>
		private void InitializeComponent()
		{
			this.cboWines = new FENMERO.WTSSQLComboBox(m_oConnection);
			this.oTabPanel = new Panel();
			this.tabControlWine = new TabControl();
			this.tabWineSearch = new TabPage();
			this.rdoBookmark = new RadioButton();
			this.rdoCellar = new RadioButton();
			this.rdoAllwines = new RadioButton();
			this.pnlSearchControls = new FENMERO.FENMEROScrollableControl();
			this.btnSearch = new FENMERO.CButton();
			this.tabWineDetails = new TabPage();
			this.lstWineDetails = new FENMERO.FENMEROListView();
			this.txtWineDetails = new FENMERO.FENMEROTextBox();
			this.txtCboWineDetails = new FENMERO.FENMEROTextBox();
			this.cboWineDetails = new FENMERO.FENMEROCachedTableComboBox();
			this.dtWineDetails = new FENMERO.FENMERODateTime();
			this.btnSaveDetails = new FENMERO.CButton();
			this.m_oBookmarkMenu = new MenuItem();
			this.m_oBookmarkRemoveAllMenu = new MenuItem();
			this.m_oBookmarkRemoveAllMenu.Text = "Remove All";
			this.tabWineReviews = new TabPage();
			this.txtWineReviews = new FENMERO.FENMEROTextBox();
			this.btnReviewAddSave = new Button();
			this.cboWineReviews = new FENMERO.FENMEROComboBox();
			this.tabWineCellar = new TabPage();
			this.tabCellar = new TabControl();
			this.tabCellarDetails = new TabPage();
			this.tabCellarSummary = new TabPage();
			this.cboWineCellar = new FENMERO.FENMEROComboBox();
			this.lblWineCellarQuantity = new Label();
			this.txtWineCellarQuantity = new FENMERO.FENMEROTextBox();
			this.btnCellarAdd = new FENMERO.CButton();
			this.btnCellarSub = new FENMERO.CButton();
			this.lblWineCellarLocation = new Label();
			this.txtWineCellarLocation = new FENMERO.FENMEROTextBox();
			this.lblWineCellarPurchase = new Label();
			this.txtWineCellarPurchase = new FENMERO.FENMEROTextBox();
			this.lblWineCellarDate = new Label();
			this.dtWineCellarDate = new FENMERO.FENMERODateTime();
			this.lblWineCellarComments = new Label();
			this.txtWineCellarComments = new FENMERO.FENMEROTextBox();
			this.btnCellarSave = new FENMERO.CButton();
			this.lstCellarSummary = new FENMERO.FENMEROListView();
			
			this.Controls.Add(this.cboWines);
			this.Controls.Add(this.oTabPanel);

			this.cboWines.Bounds = new Rectangle(0,0,240,20);
			this.cboWines.AddNew = true;
			this.cboWines.SelectedIndexChanged += new System.EventHandler(this.cboWines_SelectedIndexChanged);

			this.oTabPanel.Bounds = new Rectangle(0,20,240,260); 
			this.oTabPanel.Controls.Add(this.tabControlWine);

			// Panel Wine

			// Find Wine
			this.tabControlWine.Controls.Add(this.tabWineSearch);
			this.tabControlWine.Controls.Add(this.tabWineDetails);
			this.tabControlWine.Controls.Add(this.tabWineReviews);
			this.tabControlWine.Controls.Add(this.tabWineCellar);
			this.tabControlWine.SelectedIndex = 0;
			this.tabControlWine.Size = new System.Drawing.Size(240, 248);	
		
			this.tabWineSearch.Controls.Add(this.rdoBookmark);
			this.tabWineSearch.Controls.Add(this.rdoCellar);
			this.tabWineSearch.Controls.Add(this.rdoAllwines);
			this.tabWineSearch.Controls.Add(this.pnlSearchControls);
			this.tabWineSearch.Bounds = new Rectangle(0,0,240,228);
			this.tabWineSearch.Text = "Find";
			this.tabWineSearch.BackColor = Color.LightGray;

			this.rdoBookmark.Bounds = new Rectangle(2,0,78,16);
			this.rdoBookmark.Text = "Bookmarks";
			this.rdoBookmark.Click += new System.EventHandler(this.rdoWinesCellar_Click);

			this.rdoCellar.Bounds = new Rectangle(95,0,58,16);
			this.rdoCellar.Text = "Cellar";
			this.rdoCellar.Click += new System.EventHandler(this.rdoWinesCellar_Click);

			this.rdoAllwines.Bounds = new Rectangle(158,0,78,16);
			this.rdoAllwines.Text = "All Wines";
			this.rdoAllwines.Click += new System.EventHandler(this.rdoWinesCellar_Click);

			this.pnlSearchControls.Bounds = new Rectangle(0,16,238,184);
			this.pnlSearchControls.BackColor = Color.LightGray;

			this.btnSearch.Bounds = new Rectangle(93, 202, 50, 20);
			this.btnSearch.BitmapName = "find.bmp";
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			this.tabWineSearch.Controls.Add(this.btnSearch);

			// Wine Details
			this.tabWineDetails.Controls.Add(this.lstWineDetails);
			this.tabWineDetails.Controls.Add(this.txtWineDetails);
			this.tabWineDetails.Controls.Add(this.txtCboWineDetails);
			this.tabWineDetails.Controls.Add(this.cboWineDetails);
			this.tabWineDetails.Controls.Add(this.dtWineDetails);
			this.tabWineDetails.Controls.Add(this.btnSaveDetails);
			this.tabWineDetails.Size = new Size(240, 228);
			this.tabWineDetails.BackColor = Color.LightGray;
			this.tabWineDetails.Text = "Details";

			this.lstWineDetails.EnableSorting = false;
			this.lstWineDetails.FullRowSelect = true;
			this.lstWineDetails.View = View.Details;
			this.lstWineDetails.Activation = System.Windows.Forms.ItemActivation.Standard;
			this.lstWineDetails.Columns.Add("Item", 80,HorizontalAlignment.Left);
			this.lstWineDetails.Columns.Add("Value", 135,HorizontalAlignment.Left);
			this.lstWineDetails.Bounds = new System.Drawing.Rectangle(3,40,235,182);
			this.lstWineDetails.ItemActivate += new System.EventHandler(this.lstWineDetails_ItemActivate);
			this.lstWineDetails.SelectedIndexChanged += new System.EventHandler(this.lstWineDetails_SelectedIndexChanged);

			this.txtWineDetails.Bounds = new System.Drawing.Rectangle(3,0,193,40);
			this.txtWineDetails.Multiline = true;
			this.txtWineDetails.ScrollBars = ScrollBars.Vertical;
			this.txtWineDetails.Visible = false;
			this.txtWineDetails.TextChanged += new System.EventHandler(this.WineDetails_TextChanged);
			this.txtWineDetails.OnEnterKey += new System.EventHandler(this.WineDetails_OnEnterKey);

			this.txtCboWineDetails.Bounds = new System.Drawing.Rectangle(3,0,218,20);
			this.txtCboWineDetails.Visible = false;
			this.txtCboWineDetails.TextChanged += new System.EventHandler(this.WineDetails_TextChanged);
			this.txtCboWineDetails.OnEnterKey += new System.EventHandler(this.WineDetails_OnEnterKey);
			this.txtCboWineDetails.KeyUp += new KeyEventHandler(this.txtCboWineDetails_KeyUp);

			this.cboWineDetails.Bounds = new System.Drawing.Rectangle(3,0,233,20);
			this.cboWineDetails.Visible = false;
			this.cboWineDetails.SelectedIndexChanged += new System.EventHandler(this.cboWineDetails_SelectedIndexChanged);

			this.dtWineDetails.Bounds = new System.Drawing.Rectangle(3,0,233,20);
			this.dtWineDetails.Visible = false;

			this.btnSaveDetails.Bounds = new Rectangle(196, 20, 40, 20);
			this.btnSaveDetails.Text = "Save";
			this.btnSaveDetails.Enabled = false;
			this.btnSaveDetails.Click += new System.EventHandler(this.btnSaveDetails_Click);

			// Wine Reviews
			this.tabWineReviews.Controls.Add(this.btnReviewAddSave);
			this.tabWineReviews.Controls.Add(this.txtWineReviews);
			this.tabWineReviews.Controls.Add(this.cboWineReviews);
			this.tabWineReviews.Size = new Size(240, 228);
			this.tabWineReviews.BackColor = Color.LightGray;
			this.tabWineReviews.Text = "Reviews";
			
			this.cboWineReviews.Bounds = new Rectangle(3,0, 193,20);
			this.cboWineReviews.SelectedIndexChanged += new System.EventHandler(this.cboWineReviews_SelectedIndexChanged);

			this.txtWineReviews.Bounds = new Rectangle(3,20, 233,202);
			this.txtWineReviews.Multiline = true;
			this.txtWineReviews.ScrollBars = ScrollBars.Vertical;
			this.txtWineReviews.TextChanged += new System.EventHandler(this.txtWineReviews_TextChanged);

			this.btnReviewAddSave.Bounds = new Rectangle(196,0, 40,20);
			this.btnReviewAddSave.Text = "Save";
			this.btnReviewAddSave.Click += new System.EventHandler(this.btnReviewAddSave_Click);
			this.btnReviewAddSave.Enabled = false;

			// Wine Cellar
			this.tabWineCellar.Controls.Add(this.tabCellar);
			this.tabWineCellar.BackColor = Color.LightGray;
			this.tabWineCellar.Size = new Size(240, 228);
			this.tabWineCellar.Text = "Cellar";

			this.tabCellar.Controls.Add(this.tabCellarDetails);
			this.tabCellar.Controls.Add(this.tabCellarSummary);
			this.tabCellar.SelectedIndex = 0;
			this.tabCellar.Size = new System.Drawing.Size(240,228);
			this.tabCellar.SelectedIndexChanged += new System.EventHandler(this.tabCellar_SelectedIndexChanged);

			this.tabCellarDetails.Controls.Add(this.cboWineCellar);
			this.tabCellarDetails.Controls.Add(this.lblWineCellarQuantity);
			this.tabCellarDetails.Controls.Add(this.txtWineCellarQuantity);
			this.tabCellarDetails.Controls.Add(this.btnCellarAdd);
			this.tabCellarDetails.Controls.Add(this.btnCellarSub);
			this.tabCellarDetails.Controls.Add(this.lblWineCellarLocation);
			this.tabCellarDetails.Controls.Add(this.txtWineCellarLocation);
			this.tabCellarDetails.Controls.Add(this.lblWineCellarPurchase);
			this.tabCellarDetails.Controls.Add(this.txtWineCellarPurchase);
			this.tabCellarDetails.Controls.Add(this.lblWineCellarDate);
			this.tabCellarDetails.Controls.Add(this.dtWineCellarDate);
			this.tabCellarDetails.Controls.Add(this.lblWineCellarComments);
			this.tabCellarDetails.Controls.Add(this.txtWineCellarComments);
			this.tabCellarDetails.Controls.Add(this.btnCellarSave);
			this.tabCellarDetails.BackColor = Color.LightGray;
			this.tabCellarDetails.Size = new System.Drawing.Size(240,201);
			this.tabCellarDetails.Text = "Details";

			this.tabCellarSummary.Controls.Add(this.lstCellarSummary);
			this.tabCellarSummary.BackColor = Color.LightGray;
			this.tabCellarSummary.Size = new System.Drawing.Size(240,201);
			this.tabCellarSummary.Text = "Summary";

			this.cboWineCellar.Bounds = new Rectangle(3,0,193,20);
			this.cboWineCellar.SelectedIndexChanged += new System.EventHandler(this.cboWineCellar_SelectedIndexChanged);

			this.lblWineCellarQuantity.Bounds = new Rectangle(5,20,55,16);
			this.lblWineCellarQuantity.Text = "Quantity";

			this.txtWineCellarQuantity.Bounds = new Rectangle(60,20,80,20);
			this.txtWineCellarQuantity.SimpleNumeric = 5;
			this.txtWineCellarQuantity.TextChanged += new System.EventHandler(this.Cellar_TextChanged);

			this.btnCellarAdd.Bounds = new Rectangle(142,20,40,20);
			this.btnCellarAdd.Text = "+ 1";
			this.btnCellarAdd.Click += new System.EventHandler(this.btnCellarAddSub_Click);

			this.btnCellarSub.Bounds = new Rectangle(184,20,40,20);
			this.btnCellarSub.Text = "- 1";
			this.btnCellarSub.Click += new System.EventHandler(this.btnCellarAddSub_Click);

			this.lblWineCellarLocation.Bounds = new Rectangle(5,40,55,16);
			this.lblWineCellarLocation.Text = "Location";

			this.txtWineCellarLocation.Bounds = new Rectangle(60,40,100,20);
			this.txtWineCellarLocation.MaxLength = 10;
			this.txtWineCellarLocation.TextChanged += new System.EventHandler(this.Cellar_TextChanged);

			this.lblWineCellarPurchase.Bounds = new Rectangle(5,60,55,16);
			this.lblWineCellarPurchase.Text = "$";

			this.txtWineCellarPurchase.Bounds = new Rectangle(60,60,100,20);
			this.txtWineCellarPurchase.FENMEROFormat = "000000.00";	
			this.txtWineCellarPurchase.TextChanged += new System.EventHandler(this.Cellar_TextChanged);

			this.lblWineCellarDate.Bounds = new Rectangle(5,80,55,16);
			this.lblWineCellarDate.Text = "Date";

			this.dtWineCellarDate.Bounds = new Rectangle(60,80,100,23);
			
			this.lblWineCellarComments.Bounds = new Rectangle(5,102,55,16);
			this.lblWineCellarComments.Text = "Comments";

			this.txtWineCellarComments.Bounds = new Rectangle(60,102,170,20);
			this.txtWineCellarComments.TextChanged += new System.EventHandler(this.Cellar_TextChanged);

			this.btnCellarSave.Bounds = new Rectangle(193,0, 40,20);
			this.btnCellarSave.Text = "Save";
			this.btnCellarSave.Click += new System.EventHandler(this.btnCellarSave_Click);
			this.btnCellarSave.Enabled = false;

			this.lstCellarSummary.Bounds = new Rectangle(3,0,235,201);
			this.lstCellarSummary.Columns.Add("Variety", 110,HorizontalAlignment.Left);
			this.lstCellarSummary.Columns.Add("Quantity", 50,HorizontalAlignment.Right);
			this.lstCellarSummary.Columns.Add("Value", 60,HorizontalAlignment.Right);
			this.lstCellarSummary.FullRowSelect = true;
			this.lstCellarSummary.View = View.Details;

			this.m_oBookmarkMenu.Click += new System.EventHandler(m_oBookmarkMenu_Click);
			this.m_oBookmarkRemoveAllMenu.Click += new System.EventHandler(m_oBookmarkRemoveAllMenu_Click);

			this.LoadSearchCriteria("");

			if (m_oConfig["STATE:Location"] == "Cellar")
				this.rdoCellar.Checked = true;
			else if (m_oConfig["STATE:Location"] == "All")
				this.rdoAllwines.Checked = true;
			else
				this.rdoBookmark.Checked = true;
		}

		/// <summary>
		/// On the first activation, while cboWines is empty and not loading, it loads the wine list
		/// and restores the wine and tab that Deactivate saved; later activations only refresh the
		/// bookmark menu. The shared menu gets the two bookmark items only when it has none, so
		/// repeated activations do not add them twice.
		/// </summary>
		public override void Activate()
		{
			base.Activate();

			if (m_oMenu != null)
			{
				m_oMenu.Text = "Bookmark";
				if (m_oMenu.MenuItems.Count == 0)
				{
					m_oMenu.MenuItems.Add(this.m_oBookmarkMenu);
					m_oMenu.MenuItems.Add(this.m_oBookmarkRemoveAllMenu);
				}
			}

			if (cboWines.Items.Count == 0 && !cboWines.Loading)
			{
				LoadWineList(this, null);
				if (m_oConfig["STATE:Wine"] != "")
				{
					cboWines.SelectData(m_oConfig["STATE:Wine"]);
				}
				if (m_oConfig["STATE:WineTab"] != "")
				{
					tabControlWine.SelectedIndex = Convert.ToInt32(m_oConfig["STATE:WineTab"]);
				}
			}
			else
			{
				SetBookmarkMenu();
			}
		}

		/// <summary>
		/// Gives the shared menu back with the text "Wines" and no items. It saves the selected
		/// wine's id, or null when none is selected, and the tab index, which Activate reads on the
		/// next activation.
		/// </summary>
		public override void Deactivate()
		{
			base.Deactivate();
			if (m_oMenu != null)
			{
				m_oMenu.MenuItems.Clear();
				m_oMenu.Text = "Wines";
			}

			if (cboWines.SelectedItem is FENMERO.FENMEROComboBoxItem)
				m_oConfig["STATE:Wine"] = ((FENMERO.FENMEROComboBoxItem)cboWines.SelectedItem).Data.ToString();
			else
				m_oConfig["STATE:Wine"] = null;

			m_oConfig["STATE:WineTab"] = this.tabControlWine.SelectedIndex.ToString();
		}

		/// <summary>
		/// On any tab other than Details, the base focus handling is sent to the barcode search
		/// box. On Reviews and Cellar the search fields are cleared first, and the earlier focus
		/// control is restored afterwards. While the panel is not shown, the focused box takes it.
		/// </summary>
		protected override void int_SetFocusText(object sender, System.EventArgs e)
		{
			// Special Handling
			if (m_bActivated && m_oInputControl is FENMERO.FENMEROTextBox)
			{
				FENMERO.FENMEROTextBox txtSave = (FENMERO.FENMEROTextBox)m_oInputControl;

				if (tabControlWine.SelectedIndex != 1)
				{
					m_oInputControl = m_txtBarcodeSearch;
					if (tabControlWine.SelectedIndex > 1)
					{
						foreach (Control oControl in pnlSearchControls.Controls)
						{
							if (oControl is TextBox || oControl is FENMERO.FENMEROComboBox)
								oControl.Text = "";
						}
					}
				}
				
				base.int_SetFocusText(sender, e);

				if (tabControlWine.SelectedIndex > 1)
					m_oInputControl = txtSave;
			}
			else
				base.int_SetFocusText(sender, e);
		}

		/// <summary>
		/// Resizes for two heights. When the flag is true, each tall control loses 80 pixels: the
		/// tab control goes from 248 to 168, the search panel from 184 to 104, and the search
		/// button moves from y 202 to 122. False restores the sizes set in InitializeComponent.
		/// </summary>
		protected override void OnSIPStateChanged(bool bSIPState)
		{
			if (bSIPState)
			{
				tabControlWine.Size = new System.Drawing.Size(240, 168);	
				tabWineDetails.Size = new System.Drawing.Size(240, 148);
				pnlSearchControls.Size = new System.Drawing.Size(238, 104);
				btnSearch.Bounds = new System.Drawing.Rectangle(93, 122, 50, 20);
				lstWineDetails.Size = new System.Drawing.Size(235,102);
				tabWineReviews.Size = new System.Drawing.Size(240, 148);
				txtWineReviews.Size = new System.Drawing.Size(233,122);
				tabWineCellar.Size = new System.Drawing.Size(240, 148);
				tabCellar.Size = new System.Drawing.Size(240, 148);
				tabCellarDetails.Size = new System.Drawing.Size(240, 101);
				tabCellarSummary.Size = new System.Drawing.Size(240, 101);
				lstCellarSummary.Size = new Size(235, 121);
			}
			else
			{
				tabControlWine.Size = new System.Drawing.Size(240, 248);					
				tabWineDetails.Size = new System.Drawing.Size(240, 228);
				pnlSearchControls.Size = new System.Drawing.Size(238, 184);
				btnSearch.Bounds = new System.Drawing.Rectangle(93, 202, 50, 20);
				lstWineDetails.Size = new System.Drawing.Size(235,182);
				tabWineReviews.Size = new System.Drawing.Size(240, 228);
				txtWineReviews.Size = new System.Drawing.Size(233,202);
				tabWineCellar.Size = new System.Drawing.Size(240, 228);
				tabCellar.Size = new System.Drawing.Size(240, 228);
				tabCellarDetails.Size = new System.Drawing.Size(240, 201);
				tabCellarSummary.Size = new System.Drawing.Size(240, 201);
				lstCellarSummary.Size = new Size(235, 201);
			}
		}

		/// <summary>
		/// Handles "DBChanged" events. Off the owner thread, Invoke runs int_DatabaseChanged on the
		/// owner thread and returns only when it is done, so the lock stays held for the whole
		/// call. On the owner thread, a string argument names a changed table: its schema is
		/// updated, then "Wine" reloads the wine list and any other table is refreshed. A
		/// FENMEROPanelComms sender with no data also reloads the list.
		/// </summary>
		protected void DatabaseChanged(object sender, object data)
		{
			if (Thread.CurrentThread != m_oOwnerThread)
			{
				// One change at a time, so the fields hold its arguments until it is handled.
				lock (typeof(FENMEROPanelWine))
				{
					m_oSender = sender;
					m_oData = data;
					this.Invoke(new EventHandler(int_DatabaseChanged));
				}
			}
			else
			{
				ShowWait(true);
				if (data is string)
				{
					string sTable = (string)data;
					UpdateTableSchema(sTable);
					if (sTable == "Wine")
					{
						cboWines.ForceReload = true;
						LoadWineList(this, null);
					}
					else
						RefreshTable(sTable);
				}
				else if (sender is FENMEROPanelComms && data == null)
				{
					cboWines.ForceReload = true;
					LoadWineList(this, null);
				}
				ShowWait(false);
			}
		}

		private void int_DatabaseChanged(object sender, EventArgs e)
		{
			this.DatabaseChanged(m_oSender, m_oData);
		}

		/// <summary>
		/// Handles "SearchCriteria" events. A non-string argument becomes "", which
		/// LoadSearchCriteria replaces with the "SRC" field list from config.
		/// </summary>
		protected void SearchCriteriaChanged(object sender, object data)
		{
			string sData = "";
			if (data is string)
			{
				sData = (string)data;
			}
			LoadSearchCriteria(sData);
		}

		private void cboWines_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (cboWines.SelectedItem != null)
			{
				// Prompt Save Details
				PromptSaveDetails();
				// The prompts run while m_iWineId and m_iCboWinesIndex still describe the previous
				// wine, because the save handlers write to that wine.
				PromptSaveReview();
				PromptSaveCellar();

				ShowWait(true);
				btnSaveDetails.Enabled = false;
				this.m_iCboWinesIndex = this.cboWines.SelectedIndex;
				FENMERO.FENMEROComboBoxItem oComboBoxItem = (FENMERO.FENMEROComboBoxItem)cboWines.SelectedItem;
				this.m_bLoadingReview = true;
				// The review text is cleared under the loading flag so the clearing does not count
				// as an edit.
				this.txtWineReviews.Text = "";
				this.m_bLoadingReview = false;
				m_iWineId = (int)oComboBoxItem.Data;
				this.SetBookmarkMenu();
				// All three tabs load in turn on this thread. The branches only put the visible
				// tab's data first: index 1 is Details, 2 Reviews and 3 Cellar.
				if (tabControlWine.SelectedIndex == 1)
				{
					LoadDetails(this.m_iWineId);
					LoadReviews(this.m_iWineId);
					LoadCellar(this.m_iWineId);
				}
				else if (tabControlWine.SelectedIndex == 2)
				{
					LoadReviews(this.m_iWineId);
					LoadDetails(this.m_iWineId);
					LoadCellar(this.m_iWineId);
				}
				else if (tabControlWine.SelectedIndex == 3)
				{
					LoadDetails(this.m_iWineId);
					LoadCellar(this.m_iWineId);
					LoadReviews(this.m_iWineId);
				}
				else
				{
					LoadDetails(this.m_iWineId);
					LoadReviews(this.m_iWineId);
					LoadCellar(this.m_iWineId);
				}
				ShowWait(false);
			}
		}

		/// <summary>
		/// Shows and enables the cellar criteria only in Cellar mode. MakeFilter skips disabled
		/// controls, so in the other modes those criteria add nothing to the filter. The list
		/// itself reloads on the next search.
		/// </summary>
		private void rdoWinesCellar_Click(object sender, System.EventArgs e)
		{
			foreach (SearchControlDef oSearchControl in m_oSearchControls.Values)
			{
				if (oSearchControl.sTableName.ToUpper() == "CELLAR")
				{
					oSearchControl.oControl.Visible = rdoCellar.Checked;
					oSearchControl.oControl.Enabled = rdoCellar.Checked;
				}
			}
			pnlSearchControls.AutoScroll = true;
			cboWines.ForceReload = true;
		}

		/// <summary>
		/// Keeps related lookup criteria consistent after one changes; say this combo is tagged
		/// "id_y" over table y. The first pass takes each lookup column id_z of table y and, when a
		/// search combo for id_z exists, selects the value that the chosen y row holds. The second
		/// pass reloads every cached-table combo whose table has a column "id_y". Each reload is
		/// filtered by every non-zero selection among that table's lookup columns.
		/// </summary>
		private void oSearchCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!m_bInSearchCombo_SelectedIndexChanged)
			{
				m_bInSearchCombo_SelectedIndexChanged = true;
				FENMERO.FENMEROCachedTableComboBox oCombo = (FENMERO.FENMEROCachedTableComboBox)sender;
				if (oCombo.SelectedItem != null)
				{
					ShowWait(true);
					string sTable = this.TableName(oCombo.Tag);
					FENMERO.FENMEROComboBoxItem oSelectedItem = (FENMERO.FENMEROComboBoxItem)oCombo.SelectedItem;
					
					SqlCeCommand oCommand = null;
					SqlCeDataReader oReader = null;
					Hashtable oTableSchema = this.GetTableSchema(sTable);
					FENMERO.CachedTable oCachedTable = this.GetCachedTable(sTable);
					FENMERO.CachedRecord oCachedRecord = null;
					// Search for associated search criteria
					foreach (FENMERO.FieldSchema oItem in oTableSchema.Values)
					{
						string sColName = oItem.ColumnName;
						if (this.IsLookupField(sColName))
						{
							SearchControlDef oSearchControl = this.GetSearchControl(sColName);
							if (oSearchControl != null && oSearchControl.oControl is FENMERO.FENMEROComboBox)
							{
								FENMERO.FENMEROComboBox oComboBox = (FENMERO.FENMEROComboBox)oSearchControl.oControl;
								// The chosen record is looked up once, on the first criterion that
								// needs it.
								if (oCachedRecord == null)
									oCachedRecord = oCachedTable.Find("id",oSelectedItem.Data);
								if (oCachedRecord != null)
									oComboBox.SelectData(oCachedRecord[sColName]);
							}
						}
					}
					// Search for search criteria using this value
					foreach (SearchControlDef oSearchControl in m_oSearchControls.Values)
					{
						Control oControl = oSearchControl.oControl;
						if (oControl is FENMERO.FENMEROCachedTableComboBox)
						{
							FENMERO.FENMEROCachedTableComboBox oComboBox = (FENMERO.FENMEROCachedTableComboBox)oControl;
							sTable = this.TableName(oComboBox.Tag);
							oTableSchema = this.GetTableSchema(sTable);
							if (oTableSchema[oCombo.Tag] != null)
							{
								oComboBox.ClearFilter();
								oComboBox.Table = this.GetCachedTable(sTable);
								foreach (FENMERO.FieldSchema oItem in oTableSchema.Values)
								{
									SearchControlDef oSearchControlFilter = this.GetSearchControl(oItem.ColumnName);
									if (oSearchControlFilter != null && oSearchControlFilter.oControl is FENMERO.FENMEROCachedTableComboBox)
									{
										FENMERO.FENMEROCachedTableComboBox oComboBoxFilter = (FENMERO.FENMEROCachedTableComboBox)oSearchControlFilter.oControl;
										if (oComboBoxFilter.SelectedItem != null)
										{
											FENMERO.FENMEROComboBoxItem oSelectedItemFilter = (FENMERO.FENMEROComboBoxItem)oComboBoxFilter.SelectedItem;
											// A selected id of 0, the blank item, adds no filter.
											if ((int)oSelectedItemFilter.Data != 0)
												oComboBox.AddFilter(oItem.ColumnName, oSelectedItemFilter.Data);
										}
									}
								}
								oComboBox.ClearOnReload = true;
								oComboBox.Load(true, oComboBox.Text);
							}
						}
					}
					if (oReader != null)
						oReader.Close();

					if (oCommand != null)
						oCommand.Dispose();

					ShowWait(false);
				}
				m_bInSearchCombo_SelectedIndexChanged = false;
			}
		}

		/// <summary>
		/// Keeps focus in the barcode search box while its text fails ValidateBarcode, which has
		/// already shown the error.
		/// </summary>
		private void m_txtBarcodeSearch_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (sender is TextBox)
			{
				e.Cancel = !this.ValidateBarcode(((TextBox)sender).Text);
			}
		}

		/// <summary>
		/// Saves each criterion under "STATE:&lt;table&gt;:&lt;key&gt;", the key AddSearchControl
		/// reads when it rebuilds the control. Text is saved as typed, lookup and bit combos as the
		/// selected Data, dates as "dd MMM yyyy", and comparison lists as their selected index. It
		/// then saves the location mode and reloads the wine list with the new filter. Enter in a
		/// text or lookup criterion also runs this.
		/// </summary>
		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			this.ShowWait(true);

			// Save Preferences
			foreach (string sName in m_oSearchControls.Keys)
			{
				string sValue="";
				SearchControlDef oSearchControl = (SearchControlDef)m_oSearchControls[sName];
		
				if (oSearchControl.oControl is TextBox)
				{
					sValue = ((TextBox)oSearchControl.oControl).Text;
				}
				else if (oSearchControl.oControl is FENMERO.FENMEROComboBox)
				{
					FENMERO.FENMEROComboBox oCombo = (FENMERO.FENMEROComboBox)oSearchControl.oControl;
					if (oCombo.SelectedItem != null)
					{
						FENMERO.FENMEROComboBoxItem oCBItem = (FENMERO.FENMEROComboBoxItem)oCombo.SelectedItem;
						if (oCBItem.Data != null)
							sValue = Convert.ToString(oCBItem.Data);
					}
				}
				else if (oSearchControl.oControl is FENMERO.FENMERODateTime)
				{
					sValue = String.Format("{0:dd MMM yyyy}",((FENMERO.FENMERODateTime)oSearchControl.oControl).Value);
				}
				else if (oSearchControl.oControl is ComboBox)
				{
					sValue = ((ComboBox)oSearchControl.oControl).SelectedIndex.ToString();
				}
			
				m_oConfig["STATE:" + oSearchControl.sTableName + ":" + sName] = sValue;
			}
			string sLocation = "";
			if (this.rdoCellar.Checked)
				sLocation = "Cellar";
			else if (this.rdoAllwines.Checked)
				sLocation = "All";
			else if (this.rdoBookmark.Checked)
				sLocation = "Bookmark";

			m_oConfig["STATE:Location"] = sLocation;
			this.LoadWineList(this,null);
			ShowWait(false);
		}

		/// <summary>
		/// Activating a row moves focus into whichever text editor DisplaySelectedWineDetail made
		/// visible.
		/// </summary>
		private void lstWineDetails_ItemActivate(object sender, System.EventArgs e)
		{
			if (this.txtWineDetails.Visible)
				this.txtWineDetails.Focus();
			else if (this.txtCboWineDetails.Visible)
				this.txtCboWineDetails.Focus();
		}

		/// <summary>
		/// UpdateWineDetail runs first, so the edit on the row shown before is written into that
		/// row before the editors are refilled for the new one.
		/// </summary>
		private void lstWineDetails_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.lstWineDetails.SelectedIndices.Count > 0 && cboWines.SelectedItem != null)
			{
				m_bLoadingDetails = true;
				this.UpdateWineDetail();
				this.DisplaySelectedWineDetail();
				m_bLoadingDetails = false;
			}
		}

		private void WineDetails_TextChanged(object sender, System.EventArgs e)
		{
			if (!this.m_bLoadingDetails)
			{
				this.btnSaveDetails.Text = "Save";
				this.btnSaveDetails.Enabled = true;
			}
		}

		/// <summary>
		/// Enter in an editor selects the next row, which through
		/// lstWineDetails_SelectedIndexChanged commits the edit and opens the next field. On the
		/// last row nothing moves. A row must already be selected.
		/// </summary>
		private void WineDetails_OnEnterKey(object sender, System.EventArgs e)
		{
			int iIndex = this.lstWineDetails.SelectedIndices[0];
			if (iIndex < this.lstWineDetails.Items.Count - 1)
			{
				iIndex++;
				this.lstWineDetails.EnsureVisible(iIndex);
				this.lstWineDetails.Items[iIndex].Selected = true;
			}
		}

		/// <summary>
		/// Autocompletes from cboWineDetails. When FindString finds a match, the box takes the full
		/// matched text, the caret goes back to where typing stopped and the rest is selected, so
		/// the next key replaces it. Emptying the box selects the combo's first item.
		/// </summary>
		private void txtCboWineDetails_KeyUp(object sender, KeyEventArgs e)
		{
			if (this.txtCboWineDetails.Text.Trim() != "")
			{
				int iSelStart = this.txtCboWineDetails.SelectionStart;
				if (this.cboWineDetails.FindString(this.txtCboWineDetails.Text.TrimStart()))
				{
					this.txtCboWineDetails.Text = this.cboWineDetails.Text;
					this.txtCboWineDetails.SelectionStart = iSelStart;
					this.txtCboWineDetails.SelectionLength = 200;
				}
			}
			else
				this.cboWineDetails.SelectedIndex = 0;
		}

		/// <summary>
		/// Mirrors the combo's text into the text box. While the combo is loading, the mirror runs
		/// under m_bLoadingDetails so it does not enable Save.
		/// </summary>
		private void cboWineDetails_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (((FENMERO.FENMEROCachedTableComboBox)sender).Loading && !m_bLoadingDetails)
			{
				this.m_bLoadingDetails = true;
				this.txtCboWineDetails.Text = this.cboWineDetails.Text;
				this.m_bLoadingDetails = false;
			}
			else
				this.txtCboWineDetails.Text = this.cboWineDetails.Text;
		}

		/// <summary>
		/// The button has two modes. "Del", set by LoadDetails for ids of 2000000000 or more,
		/// deletes the wine row, removes it from cboWines and selects the same index, which loads
		/// the wine that moved into it. "Save" commits the open editor and checks any barcode. It
		/// then inserts the wine when the edited item is "New" and updates it otherwise; a barcode
		/// that fails leaves Save enabled.
		/// </summary>
		private void btnSaveDetails_Click(object sender, System.EventArgs e)
		{
			if (this.btnSaveDetails.Text == "Del")
			{
				
				this.btnSaveDetails.Enabled = false;
				if (this.m_iWineId >= 2000000000)
				{
					ShowWait(true);
					SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
					oCommand.CommandText = "DELETE FROM Wine WHERE id = " + m_iWineId.ToString();
					oCommand.ExecuteNonQuery();
					oCommand.Dispose();
					this.cboWines.Items.RemoveAt(this.m_iCboWinesIndex);
					this.cboWines.SelectedIndex = this.m_iCboWinesIndex;
					ShowWait(false);
				}
			}
			else if (this.btnSaveDetails.Text == "Save")
			{
				this.UpdateWineDetail();
				FENMERO.FENMEROListViewItem oBarcodeItem = GetWineDetailViewItem("barcode");
				if (oBarcodeItem == null || ValidateBarcode(oBarcodeItem.SubItems[1].Text.Trim()))
				{

					this.btnSaveDetails.Enabled = false;
					if (this.cboWines[this.m_iCboWinesIndex] == "New")
					{
						FENMERO.FENMEROComboBoxItem oUpdated = this.AddNewWine();
						if (oUpdated != null)
						{
							this.cboWines.Items.Insert(0, oUpdated);
							// The insert may leave the index at 0, so it is cleared first to raise the change.
							this.cboWines.SelectedIndex = -1;
							this.cboWines.SelectedIndex = 0;
						}
					}
					else
						this.UpdateWine();
				}
			}
		}
	
		/// <summary>
		/// Loads the selected review's text under m_bLoadingReview. Save starts enabled only for a
		/// review marked with m_sReviewNoWine while a real wine is selected, so one click assigns
		/// it to that wine; otherwise Save waits for an edit. The prompt runs before the index is
		/// updated, so it refers to the previous review.
		/// </summary>
		private void cboWineReviews_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.cboWineReviews.SelectedItem != null)
			{
				// Prompt Save Review
				bool bEnabled = false;
				PromptSaveReview();
				this.m_iCboWineReviewsIndex = this.cboWineReviews.SelectedIndex;

				FENMERO.FENMEROComboBoxItem oComboBoxItem = (FENMERO.FENMEROComboBoxItem)cboWineReviews.SelectedItem;
				SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
				oCommand.CommandText = "SELECT review_comments FROM Reviews WHERE id = " + Convert.ToInt32(oComboBoxItem.Data);
				SqlCeDataReader oReader = null;
				try
				{
					this.m_bLoadingReview = true;
					oReader = oCommand.ExecuteReader();
					if (oReader.Read())
					{
						this.txtWineReviews.Text = oReader.GetString(0);
						// The marker follows the date and reviewer name, so any match is past
						// index 0.
						if (this.cboWineReviews.Text.IndexOf(this.m_sReviewNoWine) > 0 && this.cboWines.Text != "New")
							bEnabled = true;
					}
					else
						this.txtWineReviews.Text = "";
				}
				finally
				{
					if (oReader != null)
						oReader.Close();

					oCommand.Dispose();
					this.m_bLoadingReview = false;
				}
				this.btnReviewAddSave.Enabled = bEnabled;
			}
		}

		private void txtWineReviews_TextChanged(object sender, System.EventArgs e)
		{
			if (!this.m_bLoadingReview)
				this.btnReviewAddSave.Enabled = true;
		}

		/// <summary>
		/// For an existing review, empty text deletes it and other text updates it, also setting
		/// id_wine to the current wine. Reviews reload when the review had the no-wine marker, so
		/// its label loses it. For "New", blank text does nothing. Otherwise the reviewer named by
		/// config "WSU" is looked up, and created with the next id if absent, then the review is
		/// inserted and the list reloaded.
		/// </summary>
		private void btnReviewAddSave_Click(object sender, System.EventArgs e)
		{
			this.btnReviewAddSave.Enabled = false;
			string sSQL = "";
			bool bReload = false;

			SqlCeCommand oCommand = null;
			if (this.cboWineReviews.Text != "New")
			{
				FENMERO.FENMEROComboBoxItem oComboBoxItem = (FENMERO.FENMEROComboBoxItem)cboWineReviews.SelectedItem;
				int iId = Convert.ToInt32(oComboBoxItem.Data);
				if (this.txtWineReviews.Text == "")
				{
					sSQL = "DELETE FROM Reviews";
					cboWineReviews.Items.Remove(oComboBoxItem);
				}
				else
				{
					sSQL = string.Format("UPDATE Reviews SET id_wine = {0}, review_comments = '{1}', " + 
						"p_updated = '{2:dd MMM yyyy HH:mm:ss}'", 
						this.m_iWineId.ToString(), this.txtWineReviews.Text.Replace("'","''"),
						DateTime.Now);	
					if (this.cboWineReviews.Text.IndexOf(this.m_sReviewNoWine) > 0)
						bReload = true;
				}
				// Both the DELETE and the UPDATE end with this clause, so they touch only this
				// review.
				sSQL += " WHERE id = " + iId.ToString();
			}
			else if (txtWineReviews.Text.Trim() != "")
			{
				string sUser = ("" + m_oConfig["WSU"]).Replace("'","''");
				oCommand = this.m_oConnection.CreateCommand();
				oCommand.CommandText = "SELECT id FROM Reviewer WHERE name = '" + sUser + "'";
				int iIdUser = 0;
				object oResult = oCommand.ExecuteScalar();
				if (oResult != null)
					iIdUser = (int)oResult;
				else
				{
					iIdUser = GetNextUserId("Reviewer");
					oCommand.CommandText = string.Format("INSERT INTO Reviewer(id, name) VALUES({0},'{1}')", 
							iIdUser, sUser);
					try
					{
						oCommand.ExecuteNonQuery();
						this.RefreshTable("Reviewer");
					}
					catch (Exception x)
					{
						DebugMessage(oCommand.CommandText + " : " + x.Message + " : " + x.ToString());
					}
				}

				int iReview = this.GetNextUserId("Reviews");
				sSQL = string.Format(
					"INSERT INTO Reviews(id, id_wine, p_updated, review_date, id_reviewer, review_comments) VALUES({0},{1},'{4:dd MMM yyyy HH:mm:ss}','{4:dd MMM yyyy H:m:s}','{2}','{3}')", 
					iReview, this.m_iWineId, iIdUser, 
					this.txtWineReviews.Text.Replace("'","''"),DateTime.Now);
				bReload = true;
			}

			if (sSQL != "")
			{
				if (oCommand == null)
					oCommand = this.m_oConnection.CreateCommand();
				oCommand.CommandText = sSQL;
				try
				{
					oCommand.ExecuteNonQuery();
					if (bReload)
						this.LoadReviews(this.m_iWineId);
				}
				catch (SqlCeException ex)
				{
					DebugMessage("Review Save:" + ex.Message + " " + sSQL);
				}
				catch (Exception ex)
				{
					DebugMessage("Review Save:" + ex.Message + " " + sSQL);
				}
				oCommand.Dispose();
			}
			// When the selected item was removed, the first review is selected.
			if (this.cboWineReviews.SelectedIndex < 0)
				this.cboWineReviews.SelectedIndex = 0;
		}

		/// <summary>
		/// The summary is computed only when its tab opens with an empty list. The queued call
		/// carries the current generation number, so a cellar save during the calculation makes it
		/// discard its result.
		/// </summary>
		private void tabCellar_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (tabCellar.SelectedIndex == 1 && lstCellarSummary.Items.Count == 0)
				// Load Cellar Summary
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.LoadCellarSummary),this.m_iCellarSummaryId);
		}

		/// <summary>
		/// Fills the cellar editor from the selected entry under m_bLoadingCellar. The "New" item
		/// has id 0, which matches no row, so the editor gets defaults instead. These are an empty
		/// quantity and location, the wine's "retail" detail as purchase price, and today's date.
		/// </summary>
		private void cboWineCellar_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.cboWineCellar.SelectedItem != null)
			{
				// Prompt Save Cellar
				PromptSaveCellar();

				FENMERO.FENMEROComboBoxItem oComboBoxItem = (FENMERO.FENMEROComboBoxItem)cboWineCellar.SelectedItem;
				SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
				oCommand.CommandText = "SELECT quantity, location, date_time, purchase, comments FROM Cellar WHERE id = " + Convert.ToInt32(oComboBoxItem.Data);
				SqlCeDataReader oReader = null;
				try
				{
					oReader = oCommand.ExecuteReader();
					m_bLoadingCellar = true;
					if (oReader.Read())
					{
						txtWineCellarQuantity.Text = Convert.ToString(oReader["quantity"]);
						txtWineCellarLocation.Text = Convert.ToString(oReader["location"]);
						txtWineCellarPurchase.Text = Convert.ToString(oReader["purchase"]);
						dtWineCellarDate.Value = Convert.ToDateTime(oReader["date_time"]);
						txtWineCellarComments.Text = Convert.ToString(oReader["comments"]);
						btnCellarSave.Enabled = false;
					}
					else
					{
						txtWineCellarQuantity.Text = "";
						txtWineCellarLocation.Text = "";
						txtWineCellarPurchase.Text = this.GetWineDetailText("retail");
						dtWineCellarDate.Value = DateTime.Now;
						txtWineCellarComments.Text = "";
					}
				}
				catch (SqlCeException ex)
				{
					DebugMessage(oCommand.CommandText + " : " + ex.Message + " : " + ex.ToString());
				}
				catch (Exception ex)
				{
					DebugMessage(oCommand.CommandText + " : " + ex.Message + " : " + ex.ToString());
				}
				finally
				{
					if (oReader != null)
						oReader.Close();

					oCommand.Dispose();
					this.m_bLoadingCellar = false;
				}
			}
		}

		/// <summary>
		/// Steps the quantity by one. Non-numeric text counts as 0, and "- 1" never goes below 0:
		/// "3" becomes "4" or "2", and "0" stays "0" on minus. Save is enabled in every case.
		/// </summary>
		private void btnCellarAddSub_Click(object sender, System.EventArgs e)
		{
			int iQuantity = 0;
			if (txtWineCellarQuantity.Text != "")
			{
				try
				{
					iQuantity = Convert.ToInt32(txtWineCellarQuantity.Text);
				}
				catch {}
			}
			if (sender == btnCellarAdd)
				iQuantity++;
			else if (iQuantity > 0)
				iQuantity--;

			txtWineCellarQuantity.Text = iQuantity.ToString();
			btnCellarSave.Enabled = true;
		}

		private void Cellar_TextChanged(object sender, System.EventArgs e)
		{
			if (!m_bLoadingCellar)
				btnCellarSave.Enabled = true;
		}

		/// <summary>
		/// Empty purchase text is saved as 0. For an existing entry, a blank quantity counts as 0,
		/// and an entry with quantity 0 and no location is deleted; otherwise every field is
		/// updated. For "New", a row is inserted only when the quantity is neither blank nor 0.
		/// After a successful statement, the entry list reloads on insert or delete, and the
		/// summary is invalidated by bumping its generation number and clearing it.
		/// </summary>
		private void btnCellarSave_Click(object sender, System.EventArgs e)
		{
			string sSQL = "";
			bool bReload = false;
			int iCellarId = 0;

			if (this.txtWineCellarPurchase.Text == "")
				this.txtWineCellarPurchase.Text = "0";

			if (this.cboWineCellar.Text != "New")
			{
				FENMERO.FENMEROComboBoxItem oComboBoxItem = (FENMERO.FENMEROComboBoxItem)cboWineCellar.SelectedItem;
				iCellarId = Convert.ToInt32(oComboBoxItem.Data);
				if (this.txtWineCellarQuantity.Text == "")
					this.txtWineCellarQuantity.Text = "0";
				if (this.txtWineCellarLocation.Text == "" && this.txtWineCellarQuantity.Text == "0")
				{
					sSQL = "DELETE FROM Cellar WHERE id = " + Convert.ToInt32(oComboBoxItem.Data);
					bReload = true;
				}
				else
				{
					// The item's label is set to the chosen date, and that text, parsed back,
					// supplies the date written to the row.
					oComboBoxItem.Item = this.dtWineCellarDate.Value.ToShortDateString();
					sSQL = string.Format(
						"UPDATE Cellar SET quantity = {0}, location = '{1}', date_time = '{2:dd MMM yyyy}', " + 
						"purchase = '{3}',p_updated = '{4:dd MMM yyyy HH:mm:ss}', comments = '{5}' WHERE id = {6}",
						this.txtWineCellarQuantity.Text,
						this.txtWineCellarLocation.Text.Replace("'","''"),
						Convert.ToDateTime(oComboBoxItem.Item),
						this.txtWineCellarPurchase.Text,
						DateTime.Now,
						this.txtWineCellarComments.Text.Trim().Replace("'","''"),
						iCellarId);	
				}
			}
			else if (this.txtWineCellarQuantity.Text != "" && this.txtWineCellarQuantity.Text != "0")
			{
				sSQL = string.Format(
					"INSERT INTO Cellar(id_wine, quantity, location, purchase, date_time, p_updated, comments) VALUES({0}, {1}, '{2}', {3}, '{4:dd MMM yyyy}', '{5:dd MMM yyyy HH:mm:ss}', '{6}')",
					this.m_iWineId,
					this.txtWineCellarQuantity.Text,	
					this.txtWineCellarLocation.Text.Replace("'","''"),
					this.txtWineCellarPurchase.Text,
					this.dtWineCellarDate.Value,DateTime.Now,
					this.txtWineCellarComments.Text.Trim().Replace("'","''"));
				bReload = true;
			}
			this.btnCellarSave.Enabled = false;
			if (sSQL != "")
			{
				SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
				oCommand.CommandText = sSQL;
				try
				{
					oCommand.ExecuteNonQuery();
					if (bReload)
						LoadCellar(this.m_iWineId);
					this.m_iCellarSummaryId++;
					this.lstCellarSummary.ClearItems();
				}
				catch (SqlCeException ex)
				{
					DebugMessage(oCommand.CommandText + " : " + ex.Message + " : " + ex.ToString());
				}
				catch (Exception ex)
				{
					DebugMessage(oCommand.CommandText + " : " + ex.Message + " : " + ex.ToString());
				}
				finally
				{
					if (oCommand != null)
						oCommand.Dispose();
				}
			}
			// When the reload leaves nothing selected, for example after a delete, the first entry
			// is selected.
			if (this.cboWineCellar.SelectedIndex < 0)
				this.cboWineCellar.SelectedIndex = 0;
		}

		/// <summary>
		/// The item's text decides the action: "Add" inserts a bookmark for the current wine with
		/// the current time, and anything else deletes it. On success the wine list is marked for
		/// reload and the menu text switched. Any failure is ignored.
		/// </summary>
		private void m_oBookmarkMenu_Click(object sender, EventArgs e)
		{
			MenuItem oMenuItem = (MenuItem)sender;
			
			SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
			if (oMenuItem.Text == "Add")
				oCommand.CommandText = string.Format("INSERT INTO Bookmarks(id, updated) VALUES({0},'{1:dd MMM yyyy HH:mm:ss}')",this.m_iWineId,DateTime.Now);
			else
				oCommand.CommandText = "DELETE FROM Bookmarks WHERE id = " + this.m_iWineId.ToString();

			try
			{
				oCommand.ExecuteNonQuery();
				this.cboWines.ForceReload = true;
				this.SetBookmarkMenu();
			}
			catch 
			{
			}
			oCommand.Dispose();
		}

		/// <summary>
		/// Deletes every bookmark. As in m_oBookmarkMenu_Click, failures are ignored.
		/// </summary>
		private void m_oBookmarkRemoveAllMenu_Click(object sender, EventArgs e)
		{
			SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
			oCommand.CommandText = "DELETE FROM Bookmarks";

			try
			{
				oCommand.ExecuteNonQuery();
				this.cboWines.ForceReload = true;
				this.SetBookmarkMenu();
			}
			catch 
			{
			}
			oCommand.Dispose();
		}

		/// <summary>
		/// With no wine selected the menu is disabled. Otherwise its text is "Remove" when a
		/// bookmark row exists for the wine, and "Add" when ExecuteScalar finds no row and returns
		/// null, which is not an int.
		/// </summary>
		private void SetBookmarkMenu()
		{
			if (this.m_iWineId == 0)
			{
				this.m_oBookmarkMenu.Enabled = false;
				return;
			}
			// Set Bookmark Menu
			SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
			oCommand.CommandText = "SELECT id FROM Bookmarks WHERE id = " + this.m_iWineId.ToString();
			object oResult = oCommand.ExecuteScalar();
			if (oResult is int)
				this.m_oBookmarkMenu.Text = "Remove";
			else
				this.m_oBookmarkMenu.Text = "Add";
			this.m_oBookmarkMenu.Enabled = true;
			oCommand.Dispose();
		}

		/// <summary>
		/// Rebuilds cboWines from the search filter and location mode. Cellar joins Cellar with
		/// DISTINCT, so a wine with several entries appears once. All reads Wine alone, and
		/// Bookmarks joins Bookmarks and sorts by the configured "BKST" text. Resetting
		/// m_iCboWinesIndex to -1 keeps the save prompts from using an index into the old list.
		/// </summary>
		private void LoadWineList(object sender, System.EventArgs e)
		{
			m_iCboWinesIndex = -1;
			ShowWait(true);
			cboWines.SQLWhere = this.MakeFilter();
			string sAppend = "";
			// A filter that mentions a review field adds a join on Reviews. The filter starts with
			// "(", so any match is past index 0.
			if (cboWines.SQLWhere.IndexOf("review") > 0)
				sAppend = " INNER JOIN Reviews ON Wine.id = Reviews.id_wine";

			if (rdoCellar.Checked)
			{
				cboWines.SQLSelect = "SELECT DISTINCT Wine.id, Wine.label FROM Wine INNER JOIN Cellar ON Wine.id = Cellar.id_wine" + sAppend;
				cboWines.SQLSuffix = "ORDER BY Wine.label";
			}
			else if (rdoAllwines.Checked)
			{
				cboWines.SQLSelect = "SELECT Wine.id, Wine.label FROM Wine" + sAppend;
				cboWines.SQLSuffix = "ORDER BY Wine.label";
			}
			else if (rdoBookmark.Checked)
			{
				cboWines.SQLSelect = "SELECT Wine.id, Wine.label FROM Wine INNER JOIN Bookmarks ON Wine.id = Bookmarks.id" + sAppend;
				cboWines.SQLSuffix = "ORDER BY " + m_oConfig["BKST"];
			}
			cboWines.Load(true,"");
			ShowWait(false);
		}

		/// <summary>
		/// Rebuilds the search panel from a semicolon list of field names, skipping empty names.
		/// For example, "label;vintage;id_variety" gives three rows, followed by the two Cellar
		/// rows, quantity and location, that are always appended. Fields containing "review" belong
		/// to Reviews and the others to Wine. Each Wine field gets an index named "wineidx" plus
		/// the field, and indexes named "wineidx%" that no current field uses are dropped at the
		/// end.
		/// </summary>
		private void LoadSearchCriteria(string sSearchFields)
		{
			if (sSearchFields == "")
				sSearchFields = m_oConfig["SRC"];

			SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
			Hashtable oIndexes = new Hashtable();
			oCommand.CommandText = "SELECT index_name FROM INFORMATION_SCHEMA.INDEXES WHERE index_name LIKE 'wineidx%'";
			SqlCeDataReader oReader = oCommand.ExecuteReader();
			while(oReader.Read())
				oIndexes.Add(oReader.GetString(0),0);
			oReader.Close();

			pnlSearchControls.AutoScroll = true;

			foreach (string sName in m_oSearchControls.Keys)
			{
				SearchControlDef oSearchControl = (SearchControlDef)m_oSearchControls[sName];

				// Clearing the saved values of the controls being replaced means criteria start
				// blank after the field list changes.
				m_oConfig["STATE:" + oSearchControl.sTableName + ":" + sName] = null;
				pnlSearchControls.Controls.Remove(oSearchControl.oControl);
			}

			m_oSearchControls.Clear();
			m_txtBarcodeSearch = null;
			string[] sFieldNames = sSearchFields.Split(';');
			int iIndex = 0;
			foreach (string sFieldName in sFieldNames)
			{
				if (sFieldName != "")
				{
					if (sFieldName.IndexOf("review") >= 0)
						AddSearchControl(sFieldName,iIndex,"reviews");
					else
					{
						AddSearchControl(sFieldName,iIndex,"wine");
						string sIndexName = "wineidx" + sFieldName;
						// oIndexes starts with every existing "wineidx" index. Indexes still in
						// use are removed from it, so what remains after the loop is dropped
						// below.
						if (oIndexes[sIndexName] == null)
						{
							oCommand.CommandText = "CREATE INDEX " + sIndexName + " ON Wine(" + sFieldName + ")";
							try
							{
								oCommand.ExecuteNonQuery();
							}
							catch (SqlCeException e)
							{
								DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
							}
							catch (Exception e)
							{
								DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
							}
						}
						else
							oIndexes.Remove(sIndexName);
					}
					iIndex++;
				}
			}

			AddSearchControl("quantity",iIndex++,"cellar");
			AddSearchControl("location",iIndex++,"cellar");

			// Applies the current location mode to the new cellar rows.
			rdoWinesCellar_Click(null,null);

			pnlSearchControls.AutoScroll = true;

			foreach (string sIndexName in oIndexes.Keys)
			{
				oCommand.CommandText = "DROP INDEX Wine." + sIndexName;
				try
				{
					oCommand.ExecuteNonQuery();
				}
				catch (SqlCeException e)
				{
					DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
				}
				catch (Exception e)
				{
					DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
				}
			}
			oCommand.Dispose();
		}

		/// <summary>
		/// Builds the WHERE text from every enabled criterion that has a value, joining clauses
		/// with " AND ". NVARCHAR and NTEXT columns use LIKE with spaces as wildcards: "dry red" on
		/// label gives "(label like '%dry%red%')". Other fields use the operator from their "_OP"
		/// list, and a value of "0" also matches NULL, as in "(quantity = '0' OR quantity IS
		/// NULL)". Combo selections with Data 0 or null add nothing, and labels and operator lists
		/// give no clause. Clause order follows the Hashtable's unspecified order.
		/// </summary>
		private string MakeFilter()
		{
			string sFilter = "";
			string sAND = "";

			foreach (SearchControlDef oSearchControl in m_oSearchControls.Values)
			{
				Control oControl = oSearchControl.oControl;
				string sFieldName = "";
				string sOp = "=";
				string sValue = "";

				if (oControl.Enabled)
				{
					if (oControl is FENMERO.FENMEROTextBox)
					{
						if (oControl.Text.Trim() != "")
						{
							sFieldName = ((FENMERO.FENMEROTextBox)oControl).Tag;
							// A text criterion's field is looked up in the Wine, Cellar and
							// Reviews schemas in that order, and it must be found in one of them.
							FieldSchema oFilterFieldSchema = (FieldSchema)this.GetTableSchema("Wine")[sFieldName];
							if (oFilterFieldSchema == null)
								oFilterFieldSchema = (FieldSchema)this.GetTableSchema("Cellar")[sFieldName];
							if (oFilterFieldSchema == null)
								oFilterFieldSchema = (FieldSchema)this.GetTableSchema("Reviews")[sFieldName];
							switch (oFilterFieldSchema.ProviderType.ToUpper())
							{
								case "NVARCHAR":
								case "NTEXT":
									sOp = "like";
									sValue = "%" + oControl.Text.Trim().Replace(' ', '%') + "%";
									break;

								default:
									sValue = oControl.Text;
									SearchControlDef oOpControl = (SearchControlDef)m_oSearchControls[sFieldName + "_OP"];
									if (oOpControl != null)
										sOp = oOpControl.oControl.Text;
									break;
							}
						}
					}
					else if (oControl is FENMERO.FENMERODateTime)
					{
						sFieldName = ((FENMERO.FENMERODateTime)oControl).Tag;
						sValue = String.Format("{0:dd MMM yyyy}",((FENMERO.FENMERODateTime)oControl).Value);
						sOp = ((SearchControlDef)m_oSearchControls[sFieldName + "_OP"]).oControl.Text;
					}
					else if (oControl is FENMERO.FENMEROComboBox)
					{
						FENMERO.FENMEROComboBox oCombo = (FENMERO.FENMEROComboBox)oControl;
						sFieldName = oCombo.Tag;
						if (oCombo.SelectedItem != null)
						{
							FENMERO.FENMEROComboBoxItem oSelectedItem = (FENMERO.FENMEROComboBoxItem)oCombo.SelectedItem;
							if (oSelectedItem.Data != null)
								sValue = Convert.ToString(oSelectedItem.Data);
							if (sValue == "0")
								sValue = "";
						}
					}
				
					if (sFieldName != null && sFieldName != "" && sValue != "")
					{
						sFilter += sAND + "(" + sFieldName + " " + sOp + " '" + sValue.Replace("'","''") + "'";
						if (sValue == "0")
							sFilter += " OR " + sFieldName + " IS NULL";
						sFilter += ")";
						sAND = " AND ";
					}
				}
			}
			return sFilter;
		}

		/// <summary>
		/// Fills the Details list from the Wine row with this id, skipping column 0 and every
		/// column whose name contains "updated". Lookup columns show the referenced row's name and
		/// keep the id in the item's Data. Other columns are formatted by ConvertDBType, with type
		/// defaults when no row exists, as for "New". Ids of 2000000000 or more switch the Save
		/// button to "Del".
		/// </summary>
		private void LoadDetails(object oId)
		{
			int iId = (int)oId;
			if (iId == m_iWineId)
			{
				SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
				oCommand.CommandText = "SELECT * FROM Wine WHERE id = " + iId.ToString();
				if (iId == m_iWineId)
				{
					tabWineDetails.Visible = false;
					SqlCeDataReader oReader = null;
					try
					{
						oReader = oCommand.ExecuteReader();
						bool bRecord = oReader.Read();
						bool bUpdate = false;
						// Rows are updated in place only on the owner thread, and only when the
						// list already has FieldCount - 3 rows. A load builds FieldCount - 1 rows
						// minus one per "updated" column, so this matches only when exactly two
						// column names contain "updated". Otherwise the rows are added anew.
						if (Thread.CurrentThread == m_oOwnerThread && lstWineDetails.Items.Count == (oReader.FieldCount - 3))
						{
							bUpdate = true;
							lstWineDetails.Visible = false;
						}
						try
						{
							// The Monitor keeps two detail loads from writing rows at once, and
							// the loop below also stops as soon as another wine is selected.
							System.Threading.Monitor.Enter(oLoadDetails);
							if (iId == m_iWineId)
							{
								int iViewIndex = 0;
								for (int iField = 1; iField < oReader.FieldCount && iId == m_iWineId; iField++)
								{
									string sFieldName = oReader.GetName(iField);
									if (sFieldName.IndexOf("updated") < 0)
									{
										string sValue = "";
										string sData = "0";
										if (this.IsLookupField(sFieldName))
										{
											if (bRecord)
											{
												sData = Convert.ToString(oReader.GetValue(iField));
												LookupValue(ref sFieldName,sData, ref sValue);
											}
										}
										else if (bRecord)
											sValue = this.ConvertDBType("Wine",sFieldName,oReader.GetValue(iField));
										else
											sValue = this.ConvertDBType("Wine",sFieldName,null);

										FENMERO.FENMEROListViewItem oItem = null;
										if (bUpdate)
										{
											oItem = (FENMERO.FENMEROListViewItem)this.lstWineDetails.Items[iViewIndex];
											oItem.SubItems[1].Text = sValue;
										}
										else
										{
											oItem = new FENMERO.FENMEROListViewItem(TranslateFieldName(sFieldName));
											oItem.SubItems.Add(sValue);
											lstWineDetails.AddViewItem(oItem,false,false);
										}
										oItem.Tag = sFieldName;
										oItem.Data = sData;
										iViewIndex++;
									}
								}
							}
						}
						finally
						{
							System.Threading.Monitor.Exit(oLoadDetails);
							if (iId == m_iWineId)
								tabWineDetails.Visible = true;
						}
						if (bUpdate)
						{
							lstWineDetails.Visible = true;
							this.DisplaySelectedWineDetail();
						}
						else if (iId == m_iWineId)
						{
							this.lstWineDetails.ClearItemsBeforeLoad = true;
							lstWineDetails.AddViewItem(null,true);
						}

						if (iId == m_iWineId && m_iWineId >= 2000000000)
						{
							this.btnSaveDetails.Text = "Del";
							this.btnSaveDetails.Enabled = true;
						}
					}
					catch (Exception ex)
					{
						DebugMessage("Load Wine Details:" + ex.GetType().ToString() + ":" + ex.Message);
					}
					finally
					{
						if (oReader != null) 
							oReader.Close();
					}


				}
				oCommand.Dispose();
			}
		}

		/// <summary>
		/// Lists the reviews of this wine plus those with id_wine 0, ordered by id_wine and then
		/// newest first, so for a positive wine id the unassigned reviews come first. Each label is
		/// the review date, the reviewer name and, for unassigned reviews, m_sReviewNoWine. A "New"
		/// item with id 0 goes last. The first item is then selected, which loads its text through
		/// cboWineReviews_SelectedIndexChanged.
		/// </summary>
		private void LoadReviews(object oId)
		{
			int iId = (int)oId;
			if (iId == m_iWineId)
			{	
				// Reviews
				SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
				oCommand.CommandText = "SELECT Reviews.id, Reviews.review_date, Reviewer.name, Reviews.id_wine FROM Reviews INNER JOIN Reviewer ON Reviews.id_reviewer = Reviewer.id WHERE Reviews.id_wine IN(0," + iId.ToString() + ") ORDER BY Reviews.id_wine, Reviews.review_date DESC";
				if (iId == m_iWineId)
				{	
					tabWineReviews.Visible = false;
					SqlCeDataReader oReader = null;
					try
					{
						this.m_iCboWineReviewsIndex = -1;
						this.btnReviewAddSave.Enabled = false;
						oReader = oCommand.ExecuteReader();
						try
						{
							System.Threading.Monitor.Enter(oLoadReviews);
							if (iId == m_iWineId)
							{
								cboWineReviews.Clear();
								FENMERO.FENMEROComboBoxItem oComboBoxItem = null;
								while (iId == m_iWineId && oReader.Read())
								{
									string sReview = "";
									if (!oReader.IsDBNull(1))
										sReview += oReader.GetDateTime(1).ToShortDateString();
									sReview += " " + oReader.GetString(2);
									if (oReader.GetInt32(3) == 0)
										sReview += " " + this.m_sReviewNoWine;
									oComboBoxItem = new FENMERO.FENMEROComboBoxItem(sReview,oReader.GetInt32(0));
									cboWineReviews.AddItem(oComboBoxItem,true);
								}
								if (iId == m_iWineId)
								{
									oComboBoxItem = new FENMERO.FENMEROComboBoxItem("New",0);
									cboWineReviews.AddItem(oComboBoxItem,true);
								}
							}
						}
						finally
						{
							System.Threading.Monitor.Exit(oLoadReviews);
						}
					}
					finally 
					{
						if (oReader != null)
							oReader.Close();
						if (iId == m_iWineId)
							tabWineReviews.Visible = true;
					}
				}
				oCommand.Dispose();
				if (this.cboWineReviews.Items.Count > 0)
				{
					this.cboWineReviews.SelectedIndex = 0;
					this.m_iCboWineReviewsIndex = 0;
				}
			}
		}

		/// <summary>
		/// Lists this wine's cellar entries oldest first. Each is labelled with its date, plus " -
		/// " and the location when one is set. A "New" item with id 0 goes last, and the first item
		/// is selected, which fills the editor through cboWineCellar_SelectedIndexChanged.
		/// </summary>
		private void LoadCellar(object oId)
		{
			int iId = (int)oId;
			if (iId == m_iWineId)
			{
				m_bLoadingCellar = true;
				// Cellar
				SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
				
				oCommand.CommandText = "SELECT id, date_time, location FROM Cellar WHERE id_wine = " + iId.ToString() + " ORDER BY date_time";
				if (iId == m_iWineId)
				{	
					tabWineCellar.Visible = false;
					SqlCeDataReader oReader = null;
					
					try
					{
						FENMERO.FENMEROComboBoxItem oComboBoxItem = null;
						oReader = oCommand.ExecuteReader();
						try
						{
							System.Threading.Monitor.Enter(oLoadCellar);
							if (iId == m_iWineId)
							{
								cboWineCellar.Clear();
								while (iId == m_iWineId && oReader.Read())
								{
									string sCellar = oReader.GetDateTime(1).ToShortDateString();
									if (!oReader.IsDBNull(2))
										sCellar += " - " + oReader.GetString(2);
									oComboBoxItem = new FENMERO.FENMEROComboBoxItem(sCellar,oReader.GetInt32(0));
									cboWineCellar.AddItem(oComboBoxItem,true);
								}
								if (iId == m_iWineId)
								{
									oComboBoxItem = new FENMERO.FENMEROComboBoxItem("New",0);
									cboWineCellar.AddItem(oComboBoxItem,true);
								}
							}
						}
						finally
						{
							System.Threading.Monitor.Exit(oLoadCellar);
						}
					}
					finally 
					{
						if (oReader != null)
							oReader.Close();
						if (iId == m_iWineId)
							tabWineCellar.Visible = true;
					}
				}
				oCommand.Dispose();
				if (this.cboWineCellar.Items.Count > 0)
					this.cboWineCellar.SelectedIndex = 0;
				m_bLoadingCellar = false;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. The Monitor on the list serializes calculations, and the
		/// empty-list check stops a second one from repeating a finished list. Quantities and
		/// values are summed per variety; a null variety shows as "Other", and a null value leaves
		/// the third column empty. A Total row follows: rows of 6 at 120.00 and 4 at 80.50 give
		/// Total 10 and 200.50. If the generation number changes meanwhile, the loop stops and the
		/// list is cleared instead.
		/// </summary>
		private void LoadCellarSummary(object oId)
		{
			int iId = (int)oId;
			System.Threading.Monitor.Enter(this.lstCellarSummary);

			SqlCeCommand oCommand = null;
			SqlCeDataReader oReader = null;
			try
			{
				if (iId == m_iCellarSummaryId && lstCellarSummary.Items.Count == 0)
				{
					long iTotalQuantity = 0;
					decimal fTotalValue = 0;
					lstCellarSummary.AddViewItem(new ListViewItem("Calculating"),true);
					oCommand = this.m_oConnection.CreateCommand();
					oCommand.CommandText = "SELECT Variety.name, SUM(Cellar.quantity), SUM(Cellar.quantity * Cellar.purchase) FROM Wine INNER JOIN Cellar ON Wine.id = Cellar.id_wine LEFT JOIN Variety ON Variety.id = Wine.id_variety GROUP BY Variety.name";

					oReader = oCommand.ExecuteReader();
					while (oReader.Read())
					{
						ListViewItem oItem = new ListViewItem();
						if (oReader.IsDBNull(0))
							oItem.Text = "Other";
						else
							oItem.Text = oReader.GetString(0);

						// The summed quantity is read as a 64-bit value, which is why the totals
						// are long.
						long iQuantity = oReader.GetInt64(1);
						iTotalQuantity += iQuantity;
						oItem.SubItems.Add(iQuantity.ToString());
						if (!oReader.IsDBNull(2))
						{
							string sPrice = oReader.GetValue(2).ToString();
							fTotalValue += Convert.ToDecimal(sPrice);
							oItem.SubItems.Add(String.Format("{0:0.00}",Convert.ToDecimal(sPrice)));
						}
						lstCellarSummary.AddViewItem(oItem, false);
						if (iId != m_iCellarSummaryId)
							break;
					}
					if (iId == m_iCellarSummaryId)
					{
						ListViewItem oItem = new ListViewItem("Total");
						oItem.SubItems.Add(iTotalQuantity.ToString());
						oItem.SubItems.Add(String.Format("{0:0.00}",fTotalValue));
						lstCellarSummary.ClearItemsBeforeLoad = true;
						lstCellarSummary.AddViewItem(oItem,true);
					}
					else
						lstCellarSummary.ClearItems();

					oReader.Close();
				}
			}
			catch (Exception e)
			{
				DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
			}
			finally
			{
				if (oCommand != null)
					oCommand.Dispose();

				if (oReader != null)
					oReader.Dispose();

				System.Threading.Monitor.Exit(this.lstCellarSummary);
			}
		}


		/// <summary>
		/// Finds a detail row by scanning for the column name in each row's Tag. Returns null when
		/// the field is not listed.
		/// </summary>
		private FENMERO.FENMEROListViewItem GetWineDetailViewItem(string sFieldName)
		{
			foreach (FENMERO.FENMEROListViewItem oItem in lstWineDetails.Items)
			{
				if (oItem.Tag == sFieldName) 
					return oItem;
			}
			return null;
		}
		
		/// <summary>
		/// Displayed text of a detail field, or "" when the field is absent. For example, "retail"
		/// seeds a new cellar entry's purchase price.
		/// </summary>
		private string GetWineDetailText(string sFieldName)
		{
			FENMERO.FENMEROListViewItem oWineDetailItem = GetWineDetailViewItem(sFieldName);
			if (oWineDetailItem != null)
			{
				return oWineDetailItem.SubItems[1].Text;
			}
			return "";
		}

		/// <summary>
		/// Turns a lookup id into the referenced row's name through the cached table given by
		/// TableName, formatted by ConvertDBType. A blank id gives "". An id not found in the cache
		/// leaves sValue unchanged, and non-lookup fields are left alone.
		/// </summary>
		private void LookupValue(ref string sFieldName, string sFieldValue, ref string sValue)
		{
			if (this.IsLookupField(sFieldName))
			{
				if (sFieldValue != "") 
				{
					string sTable = TableName(sFieldName);
					FENMERO.CachedTable oCachedTable = GetCachedTable(sTable);
					FENMERO.CachedRecord oCachedRecord = oCachedTable.Find("id",sFieldValue);
					if (oCachedRecord != null)
						sValue = this.ConvertDBType(sTable,"name",oCachedRecord["name"]);
				}
				else
					sValue = "";
			}
		}

		/// <summary>
		/// Formats a database value by its column's provider type: text as is, INT as an integer,
		/// DATETIME as a short date, and BIT as "Yes" or "No". NUMERIC is rounded to the column's
		/// scale, so scale 2 builds the format "0.00" and 12.5 shows as "12.50". A null or DBNull
		/// value gives "", except DATETIME, which gives today's date. Other types give "". The
		/// column must exist in the schema.
		/// </summary>
		private string ConvertDBType(string sTableName, string sFieldName, object oData)
		{
			string sValue = "";

			Hashtable oFieldDef = this.GetTableSchema(sTableName);
			FieldSchema oFS = (FieldSchema)oFieldDef[sFieldName];
			string sProviderType = oFS.ProviderType.ToUpper();

			if (oData != null && !(oData is DBNull))
			{
				switch (sProviderType)
				{
					case "NVARCHAR":
					case "NTEXT":
						sValue = oData.ToString();
						break;
					case "NUMERIC" :
						string sScale = "0";
						if (oFS.NumericScale > 0)
							sScale = "0." + "0000000000".Substring(0,oFS.NumericScale);
						sValue = String.Format("{0:" + sScale + "}",Convert.ToDecimal(oData.ToString()));
						break;
					case "INT":
						sValue = Convert.ToInt32(oData).ToString();
						break;
					case "DATETIME":
						sValue = Convert.ToDateTime(oData).ToShortDateString();
						break;
					case "BIT":
						sValue = Convert.ToBoolean(oData) ? "Yes" : "No";
						break;
				}
			}
			else
			{
				switch (sProviderType)
				{
					case "NVARCHAR":
					case "NTEXT":
					case "NUMERIC":
					case "INT":
						sValue = "";
						break;

					case "DATETIME":
						sValue = DateTime.Now.ToShortDateString();
						break;
				}
			}
			return sValue;
		}

		/// <summary>
		/// Adds one criterion row at y = iIndex * 20: a label cut to 8 characters at x 0, then the
		/// input at x 62, 161 pixels wide. Lookups get a cached-table combo of names with a blank
		/// first item, text fields a box limited to the column size, numbers a numeric box, dates a
		/// picker, and bits a blank/No/Yes combo. Numbers and dates also get a 40-pixel operator
		/// list, which moves the input to x 102 and width 121. Using a field name twice makes
		/// Hashtable.Add throw.
		/// </summary>
		private Control AddSearchControl(string sFieldName, int iIndex, string sTableName) 
		{
			Control oControl=null;
			bool bRequiresOperator = false;

			if (this.IsLookupField(sFieldName))
			{
				FENMERO.FENMEROCachedTableComboBox oCombo = new FENMERO.FENMEROCachedTableComboBox();
				oCombo.Tag = sFieldName;
				oCombo.AddBlank = true;
				oCombo.SelectedIndexChanged += new System.EventHandler(this.oSearchCombo_SelectedIndexChanged);
				oCombo.Table = GetCachedTable(TableName(sFieldName));
				oCombo.DataField = "id";
				oCombo.ListField = "name";
				// A saved lookup value is the selected id, so it is parsed back to an int for
				// Load.
				if (m_oConfig["STATE:" + sTableName + ":" + sFieldName] != "") 
					oCombo.Load(true,Convert.ToInt32(m_oConfig["STATE:" + sTableName + ":" + sFieldName]));
				else
					oCombo.Load(true);
				oCombo.OnEnterKey += new System.EventHandler(this.btnSearch_Click);
				oControl = oCombo;
			}
			else
			{
				Hashtable oTableSchema = this.GetTableSchema(sTableName);
				FieldSchema oFS = (FieldSchema)oTableSchema[sFieldName];
	
				switch (oFS.ProviderType.ToUpper())
				{
					case "NVARCHAR":
					case "NTEXT":
						oControl = new FENMERO.FENMEROTextBox();
						((FENMERO.FENMEROTextBox)oControl).MaxLength = oFS.ColumnSize;
						break;

					case "NUMERIC" :
					case "INT" :
						oControl = new FENMERO.FENMEROTextBox();
						((FENMERO.FENMEROTextBox)oControl).SimpleNumeric = oFS.ColumnSize;
						bRequiresOperator = true;
						break;

					case "DATETIME" :
						oControl = new FENMERO.FENMERODateTime();
						bRequiresOperator = true;
						((FENMERO.FENMERODateTime)oControl).Tag = sFieldName;
						break;

					case "BIT":
						FENMERO.FENMEROComboBox oComboBit = new FENMERO.FENMEROComboBox();
						oComboBit.Tag = sFieldName;
						FENMERO.FENMEROComboBoxItem oComboBoxItemNoYes = new FENMERO.FENMEROComboBoxItem("");
						oComboBit.Items.Add(oComboBoxItemNoYes);
						oComboBoxItemNoYes = new FENMERO.FENMEROComboBoxItem("No",0);
						oComboBit.Items.Add(oComboBoxItemNoYes);
						oComboBoxItemNoYes = new FENMERO.FENMEROComboBoxItem("Yes",1);
						oComboBit.Items.Add(oComboBoxItemNoYes);
						oControl = oComboBit;
						break;
				}
		
				string sValue = m_oConfig["STATE:" + sTableName + ":" + sFieldName];
				if (sValue != "")
				{
					if (oControl is FENMERO.FENMERODateTime)
						((FENMERO.FENMERODateTime)oControl).Value = Convert.ToDateTime(sValue);
					else
						oControl.Text = sValue;
				}
				if (oControl is FENMERO.FENMEROTextBox)
				{
					((FENMERO.FENMEROTextBox)oControl).Tag = sFieldName;
					((FENMERO.FENMEROTextBox)oControl).OnEnterKey += new System.EventHandler(this.btnSearch_Click);
				}
			}

			if (oControl != null)
			{
				int iY		= iIndex * 20;
				int iX		= 62;
				int iWidth	= 161;
				SearchControlDef oSearchControl = null;
				if (bRequiresOperator)
				{
					ComboBox oList = new ComboBox();
					oList.Bounds = new Rectangle(iX,iY,40,20);
					iX		+= 40;
					iWidth	-= 40;
					oList.Items.Add("=");
					oList.Items.Add("<");
					oList.Items.Add("<=");
					oList.Items.Add(">=");
					oList.Items.Add(">");
		
					// The operator is saved as its index, from 0 for "=" to 4 for ">", and
					// defaults to "=".
					if (m_oConfig["STATE:" + sTableName + ":" + sFieldName + "_OP"] == "")
						oList.SelectedIndex = 0;
					else
						oList.SelectedIndex = Convert.ToInt32(m_oConfig["STATE:" + sTableName + ":" + sFieldName + "_OP"]);

					pnlSearchControls.Controls.Add(oList);
					oSearchControl = new SearchControlDef(sTableName,oList);
					m_oSearchControls.Add(sFieldName + "_OP",oSearchControl);
				}

				oControl.Bounds = new Rectangle(iX,iY,iWidth,20);
				Label oLabel = new Label();
				oLabel.Text = this.TranslateFieldName(sFieldName); 
				if (oLabel.Text.Length > 8)
					oLabel.Text = oLabel.Text.Substring(0,8);
				oLabel.Bounds = new Rectangle(0,iY,62,16);
				pnlSearchControls.Controls.Add(oLabel);
				oSearchControl = new SearchControlDef(sTableName,oLabel);
				m_oSearchControls.Add(iY.ToString(),oSearchControl);

				pnlSearchControls.Controls.Add(oControl);
				oSearchControl = new SearchControlDef(sTableName,oControl);
				m_oSearchControls.Add(sFieldName,oSearchControl);
				// The barcode box validates when focus leaves it, and it becomes the panel's focus
				// control when none is set yet.
				if (sFieldName == "barcode" && oControl is FENMERO.FENMEROTextBox) 
				{
					this.m_txtBarcodeSearch = (FENMERO.FENMEROTextBox)oControl;
					this.m_txtBarcodeSearch.Validating += new System.ComponentModel.CancelEventHandler(this.m_txtBarcodeSearch_Validating);

					if (m_oFocusControl == null)
						m_oFocusControl = this.m_txtBarcodeSearch;
				}
			}

			return oControl;
		}

		/// <summary>
		/// Returns null when no control is keyed by that name.
		/// </summary>
		private SearchControlDef GetSearchControl(string sFieldName)
		{
			return (SearchControlDef)m_oSearchControls[sFieldName];
		}

		/// <summary>
		/// Configures a numeric editor from the column. With scale s, the format is the last 10
		/// characters of nine integer digits, a point and s decimals, so scale 2 gives "0000000.00"
		/// and scale 4 gives "00000.0000". With no scale it becomes a plain numeric box as long as
		/// the column. The text is cleared first and the value applied last.
		/// </summary>
		private void SetNumericFormat(FENMERO.FENMEROTextBox oControl, FieldSchema oFieldSchema, string sValue)
		{
			oControl.Text = "";
			
			if (oFieldSchema.NumericScale > 0)
			{
				string sFormat = "000000000.0000000000".Substring(0,9 + 1 + oFieldSchema.NumericScale);
				oControl.FENMEROFormat = sFormat.Substring(sFormat.Length - 10);
			}
			else
			{
				oControl.FENMEROFormat = "";
				oControl.SimpleNumeric = oFieldSchema.ColumnSize;
			}
			oControl.FENMEROValue = sValue;
		}

		/// <summary>
		/// Fields named "id_…" are foreign keys to a lookup table.
		/// </summary>
		private bool IsLookupField(string sFieldName)
		{
			if (sFieldName.StartsWith("id_"))
				return true;
			return false;
		}

		/// <summary>
		/// Gives the table behind a field: "id_" is stripped from lookup names, so "id_brand" gives
		/// "brand"; other names come back unchanged.
		/// </summary>
		private string TableName(string sFieldName)
		{
			int iPos = 0;
			if (this.IsLookupField(sFieldName))
				iPos = 3;
			return sFieldName.Substring(iPos);
		}
		
		/// <summary>
		/// Display name of a field: it drops "id_", capitalises the first letter and turns
		/// underscores into spaces. For example, "id_variety" gives "Variety" and "review_comments"
		/// gives "Review comments".
		/// </summary>
		private string TranslateFieldName(string sFieldName)
		{
			int iPos = 0;
			if (IsLookupField(sFieldName))
				iPos = 3;
			string sInitial = sFieldName.Substring(iPos,1).ToUpper();
			return sInitial + sFieldName.Substring(1 + iPos).Replace("_"," ");
		}
		
		/// <summary>
		/// Writes the visible editor's value into its row, which was stored in ObjPtr when the
		/// editor opened. When the value differs from the one in the editor's Tag, it enables Save
		/// and revalidates a barcode. For lookups, text that differs from the combo's selection is
		/// first settled with the user.
		/// </summary>
		private void UpdateWineDetail()
		{
			FENMERO.FENMEROListViewItem oSelectedItem = null;
			string sValue = "";
			string sLastValue = "";
			if (txtWineDetails.Visible) 
			{
				oSelectedItem = (FENMERO.FENMEROListViewItem)txtWineDetails.ObjPtr;
				sValue = txtWineDetails.Text;
				sLastValue = txtWineDetails.Tag;
			}
			else if (cboWineDetails.Visible && cboWineDetails.SelectedItem != null)
			{
				FENMERO.FENMEROComboBoxItem oComboItem = (FENMERO.FENMEROComboBoxItem)cboWineDetails.SelectedItem;
				oSelectedItem = (FENMERO.FENMEROListViewItem)cboWineDetails.ObjPtr;
				if (txtCboWineDetails.Text != cboWineDetails.Text && cboWineDetails.Table != null)
				{
					SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
					string sTableName = cboWineDetails.Table.Name;
					string sSQL = "";
					// Blank text offers to delete the selected lookup row, but only for ids of
					// 2000000000 or more; otherwise the text reverts to the selection.
					if (txtCboWineDetails.Text == "")
					{
						if (Convert.ToInt32(oComboItem.Data) >= 2000000000 &&
							MessageBox.Show("Are you sure you want to delete the " + cboWineDetails.Text + " " + sTableName + "?",sTableName,MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2) == DialogResult.Yes)
							sSQL = "DELETE FROM " + sTableName + " WHERE id = " + Convert.ToString(oComboItem.Data);
						else
							txtCboWineDetails.Text = cboWineDetails.Text;
					}
					else
					{
						oCommand.CommandText = "SELECT COUNT(*) FROM " + sTableName + " WHERE name='" + txtCboWineDetails.Text.Replace("'","''") + "'";
						int iFound = Convert.ToInt32(oCommand.ExecuteScalar());
						if (iFound == 0)
						{
							DialogResult iCreate = DialogResult.Yes;
							// With nothing selected, the choice is create or no change, so No is
							// treated as Cancel. With a selection, No renames the selected row to
							// the typed text instead of creating a new one.
							if (cboWineDetails.Text == "")
							{
								string sMsg = "SELECT 'Yes' to create " + txtCboWineDetails.Text + " " + sTableName;
								sMsg += " or 'No' to make no change";
								iCreate = MessageBox.Show(sMsg,sTableName,MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button3);
								if (iCreate == DialogResult.No)
									iCreate = DialogResult.Cancel;
							}
							else
							{
								string sMsg = "SELECT 'Yes' to create " + sTableName;
								sMsg += " " + txtCboWineDetails.Text + ", 'No' to change " + cboWineDetails.Text; 
								sMsg += " to " + txtCboWineDetails.Text;
								sMsg += " or 'Cancel' to make no change";
								iCreate = MessageBox.Show(sMsg,sTableName,MessageBoxButtons.YesNoCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button3);
							}
							
							if (iCreate == DialogResult.Yes)
							{
								int iId = this.GetNextUserId(sTableName);
								Hashtable oFieldDef = this.GetTableSchema(sTableName);
								string sKeys = "";
								string sKeyValues = "";
								// The new row copies each lookup column that the wine's Details
								// also list, taking the id from that row's Data.
								foreach (FieldSchema oFS in oFieldDef.Values)
								{
									if (IsLookupField(oFS.ColumnName))
									{
										FENMERO.FENMEROListViewItem oItem = GetWineDetailViewItem(oFS.ColumnName);
										if (oItem != null)
										{
											sKeys += "," + oFS.ColumnName;
											sKeyValues += ",'" + oItem.Data.ToString() + "'";
										}
									}
								}

								sSQL = String.Format(
									"INSERT INTO {0}(id, name, p_updated{4}) VALUES({1},'{2}','{3:dd MMM yyyy HH:mm:ss}'{5})",
									sTableName,iId,txtCboWineDetails.Text.Replace("'","''"),DateTime.Now,sKeys,sKeyValues);
								// The combo item takes the new id, which is then stored in the
								// detail row's Data below.
								oComboItem.Data = iId;
								this.UpdateCachedTable(sTableName);
							}
							else if (iCreate == DialogResult.No)
							{
								sSQL = String.Format(
									"UPDATE {0} SET name = '{1}', p_updated = '{3:dd MMM yyyy HH:mm:ss}' WHERE id = {2}",
									sTableName,txtCboWineDetails.Text.Replace("'","''"),oComboItem.Data,DateTime.Now);
							}
							else
								txtCboWineDetails.Text = cboWineDetails.Text;
						}
						else
						{
							MessageBox.Show(txtCboWineDetails.Text + " is already listed in the list");
						}
					}
					if (sSQL != "")
					{
						oCommand.CommandText = sSQL;
						try
						{
							oCommand.ExecuteNonQuery();
						}
						catch (Exception e)
						{
							DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
						}
						oCommand.Dispose();
						this.RefreshTable(sTableName);
						cboWineDetails.Table = null;
					}
				}
				oSelectedItem.Data = Convert.ToString(oComboItem.Data);
				sValue = txtCboWineDetails.Text;
				sLastValue = txtCboWineDetails.Tag;
			}
			else if (dtWineDetails.Visible)
			{
				oSelectedItem = (FENMERO.FENMEROListViewItem)dtWineDetails.ObjPtr;
				sValue = this.dtWineDetails.Value.ToShortDateString();
				sLastValue = this.dtWineDetails.Tag;
			}			
			if (oSelectedItem != null && sValue != sLastValue)
			{					
				oSelectedItem.SubItems[1].Text = sValue;
				this.btnSaveDetails.Text = "Save";
				btnSaveDetails.Enabled = true;
				if (oSelectedItem.Tag == "barcode")
					this.ValidateBarcode(sValue);
			}
		}

		/// <summary>
		/// Opens the editor for the selected row under m_bLoadingDetails. Lookups use the text box
		/// over a combo on the field's cached table, filtered by the wine's other non-zero lookup
		/// ids whose columns that table also has. Text, NUMERIC and INT use the text area, sized
		/// and formatted from the schema; dates use the picker, and BIT a No/Yes combo. All three
		/// editors point back at the row through ObjPtr.
		/// </summary>
		private void DisplaySelectedWineDetail()
		{
			FENMERO.FENMEROListViewItem oSelectedItem = (FENMERO.FENMEROListViewItem)this.lstWineDetails.Items[this.lstWineDetails.SelectedIndices[0]];
			bool bTxtField = false;
			bool bTxtAreaField = false;
			bool bDateField = false;
			m_bLoadingDetails = true;
			if (IsLookupField(oSelectedItem.Tag)) 
			{
				string sTableName = TableName(oSelectedItem.Tag);
				cboWineDetails.Table = this.GetCachedTable(sTableName);
				cboWineDetails.DataField = "id";
				cboWineDetails.ListField = "name";
				cboWineDetails.ClearOnReload = true;
				cboWineDetails.ClearFilter();
				cboWineDetails.AddBlank = true;

				Hashtable oTableSchema = this.GetTableSchema(sTableName);
				foreach (FieldSchema oFS in oTableSchema.Values)
				{
					if (IsLookupField(oFS.ColumnName))
					{
						FENMERO.FENMEROListViewItem oItem = GetWineDetailViewItem(oFS.ColumnName);
						if (oItem != null && Convert.ToString(oItem.Data) != "" && Convert.ToInt32(oItem.Data) != 0)
							cboWineDetails.AddFilter(oFS.ColumnName, oItem.Data);
					}
				}
				
				this.txtCboWineDetails.Text = "";
				txtCboWineDetails.Tag = oSelectedItem.SubItems[1].Text;
				cboWineDetails.Load(false,oSelectedItem.SubItems[1].Text);
				bTxtField = true;
			}
			else
			{ 
				Hashtable oTableSchema = GetTableSchema("wine");
				FieldSchema oFS = (FieldSchema)oTableSchema[oSelectedItem.Tag];
				switch (oFS.ProviderType.ToUpper())
				{
					case "NVARCHAR":
					case "NTEXT":
						bTxtAreaField = true;
						// Text length is capped at 2000 even for larger columns.
						txtWineDetails.MaxLength = oFS.ColumnSize > 2000 ? 2000 : oFS.ColumnSize;
						txtWineDetails.Text = oSelectedItem.SubItems[1].Text;
						txtWineDetails.Tag = oSelectedItem.SubItems[1].Text;
						txtWineDetails.FENMEROFormat = "";
						txtWineDetails.SimpleNumeric = 0;
						break;

					case "NUMERIC" :
						bTxtAreaField = true;
						SetNumericFormat(txtWineDetails,oFS,oSelectedItem.SubItems[1].Text);
						txtWineDetails.Tag = txtWineDetails.FENMEROValue;
						break;

					case "INT" :
						bTxtAreaField = true;
						txtWineDetails.FENMEROFormat = "";
						txtWineDetails.SimpleNumeric = oFS.ColumnSize;
						txtWineDetails.FENMEROValue = oSelectedItem.SubItems[1].Text;
						txtWineDetails.Tag = txtWineDetails.FENMEROValue;
						break;

					case "DATETIME" :
						bDateField = true;
						dtWineDetails.Value = Convert.ToDateTime(oSelectedItem.SubItems[1].Text);
						dtWineDetails.Tag = oSelectedItem.SubItems[1].Text;
						break;

					case "BIT":
						this.cboWineDetails.Clear();
						this.cboWineDetails.Table = null;
						FENMERO.FENMEROComboBoxItem oComboBoxItemNoYes = new FENMERO.FENMEROComboBoxItem("No",0);
						cboWineDetails.Items.Add(oComboBoxItemNoYes);
						cboWineDetails.ForceReload = true;
						oComboBoxItemNoYes = new FENMERO.FENMEROComboBoxItem("Yes",1);
						cboWineDetails.Items.Add(oComboBoxItemNoYes);
						
						if (oSelectedItem.SubItems[1].Text == "Yes")
							cboWineDetails.SelectedIndex = 1;
						else
							cboWineDetails.SelectedIndex = 0;
						cboWineDetails.Tag = oSelectedItem.SubItems[1].Text;
						bTxtField = true;
						break;
				}
			}

			// Fields allowing more than 25 characters get a two-line box with a scroll bar beside
			// the Save button. Shorter ones get a single full-width line.
			if (txtWineDetails.MaxLength > 25)
			{
				txtWineDetails.Size = new Size(193,40);
				txtWineDetails.ScrollBars = ScrollBars.Vertical;
			}
			else
			{
				txtWineDetails.Size = new Size(233,20);
				txtWineDetails.ScrollBars = ScrollBars.None;
			}

			cboWineDetails.ObjPtr = oSelectedItem;
			txtWineDetails.ObjPtr = oSelectedItem;
			dtWineDetails.ObjPtr = oSelectedItem;
			txtCboWineDetails.Visible = bTxtField;
			cboWineDetails.Visible = bTxtField;
			txtWineDetails.Visible = bTxtAreaField;
			dtWineDetails.Visible = bDateField;

			// An empty label is prefilled with the brand and variety names plus the vintage,
			// unless the vintage is "0". The TextChanged handler ignores this because the flag is
			// still set, but UpdateWineDetail still sees a change against the empty Tag.
			if (bTxtAreaField && oSelectedItem.Tag == "label" && txtWineDetails.Text.Trim() == "")
			{
				txtWineDetails.Text = this.GetWineDetailText("id_brand") + " " + this.GetWineDetailText("id_variety").Trim();
				string sVintage = this.GetWineDetailText("vintage");
				if (sVintage != "0")
					txtWineDetails.Text += " " + sVintage;
			}
			m_bLoadingDetails = false;
		}
		

		/// <summary>
		/// Returns 2000000000 when the table is empty or its largest id is below that, and
		/// otherwise the largest id plus 1. For example, 1500 gives 2000000000 and 2000000004 gives
		/// 2000000005.
		/// </summary>
		private int GetNextUserId(string sTableName)
		{
			SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
			oCommand.CommandText = "SELECT MAX(id) FROM " + sTableName;
			object oResult = oCommand.ExecuteScalar();
			int iUserId = 2000000000;
			if (!(oResult is DBNull))
			{
				// MAX(id) over an INT column may come back as an int or a long, so it is
				// converted rather than cast.
				long lUserId = Convert.ToInt64(oResult);
				if (lUserId >= 2000000000)
					iUserId = (int)lUserId + 1;
			}
			return iUserId;
		}

		/// <summary>
		/// Inserts the wine from the Details rows. Each row with a non-empty value becomes a column
		/// written as a quoted literal. Lookups take their id from Data, BIT turns "Yes" into 1 and
		/// anything else into 0, and text has its quotes doubled. Returns an item with the label
		/// text and new id for cboWines, or null when no row had a value or the insert failed.
		/// </summary>
		private FENMERO.FENMEROComboBoxItem AddNewWine()
		{
			FENMERO.FENMEROComboBoxItem oComboItem = null;
			string sWineName="";
			string sFieldNames="";
			string sFieldValues="";
			string sFieldDelim="";

			Hashtable oTableSchema = GetTableSchema("Wine");

			foreach (FENMERO.FENMEROListViewItem oItem in this.lstWineDetails.Items)
			{
				FieldSchema oFS = (FieldSchema)oTableSchema[oItem.Tag];
				string sValue;
				if (this.IsLookupField(oItem.Tag))
					sValue = Convert.ToString(oItem.Data);
				else if (oFS.ProviderType.ToUpper() == "BIT")
				{
					if (oItem.SubItems[1].Text == "Yes")
						sValue = "1";
					else
						sValue = "0";
				}
				else
				{
					sValue = oItem.SubItems[1].Text.Replace("'","''");
				}

				if (sValue != "")
				{
					sFieldNames += sFieldDelim + oItem.Tag;	
					sFieldValues += sFieldDelim + "'" + sValue + "'";
					sFieldDelim = ",";
				}
				
				if (oItem.Tag == "label")
					sWineName = sValue;
			}
			if (sFieldNames != "")
			{
				SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
				int iId = GetNextUserId("wine");
				string sSQL = 
					string.Format("INSERT INTO wine(id, {1}, p_updated) VALUES({0},{2},'{3:dd MMM yyyy HH:mm:ss}')",
					iId, sFieldNames, sFieldValues, DateTime.Now);
				try
				{
					oCommand.CommandText = sSQL;
					oCommand.ExecuteNonQuery();
					oComboItem = new FENMERO.FENMEROComboBoxItem(sWineName,iId);
				}
				catch (Exception e)
				{
					DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
				}
				oCommand.Dispose();
			}
			return oComboItem;
		}

		/// <summary>
		/// Updates every Details column of m_iWineId. Empty values become '' for text types and
		/// NULL otherwise, so clearing a field blanks it in the database.
		/// </summary>
		private void UpdateWine()
		{
			// Save
			string sFieldValues="";
			string sFieldDelim="";
			string sSQL="";

			Hashtable oTableSchema = GetTableSchema("Wine");

			foreach (FENMERO.FENMEROListViewItem oItem in this.lstWineDetails.Items)
			{
				FieldSchema oFS = (FieldSchema)oTableSchema[oItem.Tag];
				string sValue = "";
				if (this.IsLookupField(oItem.Tag))
					sValue = Convert.ToString(oItem.Data);
				else if (oFS.ProviderType.ToUpper() == "BIT")
				{
					if (oItem.SubItems[1].Text == "Yes")
						sValue = "1";
					else
						sValue = "0";
				}
				else
				{
					sValue = oItem.SubItems[1].Text.Replace("'","''");
				}

				if (sValue == "")
					switch (oFS.ProviderType.ToUpper())
					{
						case "NVARCHAR":
						case "NTEXT":
							sFieldValues += sFieldDelim + oItem.Tag + "=''";
							break;

						default:
							sFieldValues += sFieldDelim + oItem.Tag + "=NULL";
							break;
					}
				else
					sFieldValues += sFieldDelim + oItem.Tag + "='" + sValue + "'";

				sFieldDelim = ",";
				// A changed label is also written into cboWines at the remembered index, so the
				// list shows the new name without a reload.
				if (oItem.Tag == "label" && this.cboWines[this.m_iCboWinesIndex] != sValue)
					this.cboWines[this.m_iCboWinesIndex] = sValue;
			}
			if (sFieldValues != "")
			{
				SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
				sSQL = string.Format("UPDATE wine SET {0}, p_updated='{2:dd MMM yyyy HH:mm:ss}' WHERE id = {1}",
					sFieldValues, m_iWineId, DateTime.Now);
				try
				{
					oCommand.CommandText = sSQL;
					oCommand.ExecuteNonQuery();
				}
				catch (SqlCeException e)
				{
					DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
				}
				catch (Exception e)
				{
					DebugMessage(oCommand.CommandText + " : " + e.Message + " : " + e.ToString());
				}
				oCommand.Dispose();
			}
		}

		/// <summary>
		/// Offers to save only when a wine was selected and Save is enabled in "Save" mode, not
		/// "Del". Either answer disables the button, so the prompt does not repeat.
		/// </summary>
		private void PromptSaveDetails()
		{
			if (m_iCboWinesIndex >= 0 && btnSaveDetails.Enabled && this.btnSaveDetails.Text == "Save")
			{
				if (MessageBox.Show("Save wine detail changes?","Save Changes",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					this.btnSaveDetails_Click(this.btnSaveDetails,null);
				}
				btnSaveDetails.Enabled = false;
			}
		}

		/// <summary>
		/// Works like PromptSaveDetails, except that a review marked with m_sReviewNoWine is never
		/// prompted for. Switching wines therefore does not assign it to the wine being left.
		/// </summary>
		private void PromptSaveReview()
		{
			string sWineReviewText = "";
			if (m_iCboWineReviewsIndex >= 0)
				sWineReviewText = this.cboWineReviews[m_iCboWineReviewsIndex];
			if (m_iCboWinesIndex >= 0 && btnReviewAddSave.Enabled && sWineReviewText.IndexOf(this.m_sReviewNoWine) < 0)
			{
				if (MessageBox.Show("Save wine review changes?","Save Changes",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					this.btnReviewAddSave_Click(this.btnReviewAddSave,null);
				}
				this.btnReviewAddSave.Enabled = false;
			}
		}

		/// <summary>
		/// Same pattern for the cellar editor: one prompt, then Save is disabled whatever the
		/// answer.
		/// </summary>
		private void PromptSaveCellar()
		{
			if (m_iCboWinesIndex >= 0 && btnCellarSave.Enabled)
			{
				if (MessageBox.Show("Save cellar changes?","Save Changes",MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					this.btnCellarSave_Click(this.btnCellarSave,null);
				}
				this.btnCellarSave.Enabled = false;
			}
		}

		/// <summary>
		/// Checks the UPC/EAN check digit; an empty string passes, and any length other than 12 or
		/// 13 fails. For "036000291452", the first eleven digits weighted 3,1,3,… sum to 58, and
		/// (10 - 8) % 10 = 2 matches the last digit. An error is shown in a message box and the
		/// method returns false.
		/// </summary>
		private bool ValidateBarcode(string sBarcode)
		{
			bool bValid = true;
			string sError = "";
			int iLen = sBarcode.Length;
			if (iLen > 0 && iLen != 12 && iLen != 13)
				sError = "Invalid barcode length";
			else if (iLen == 12 || iLen == 13)
			{
				int iMultiplication = 0;
				int iSumCalc = 0;
				// A 12-digit code starts with weight 3 and a 13-digit code with weight 1, so in
				// both the digit beside the check digit is tripled.
				if (iLen == 12)
					iMultiplication = 1;
				for (int i = 0; i < iLen - 1; i++)
				{
					int iDigit = sBarcode[i] - '0';
					if (iMultiplication % 2 != 0)
						iDigit = iDigit * 3;
					iSumCalc += iDigit;
					iMultiplication++;
				}
				// The outer % 10 turns a sum ending in 0 into check digit 0 rather than 10.
				int iCheckDigitCalc = (10 - iSumCalc % 10) % 10;

				if (iCheckDigitCalc != (sBarcode[iLen-1] - '0'))
					sError = string.Format("Check digit error, found {0}, should be {1}",sBarcode[iLen-1] - '0',iCheckDigitCalc);
			}
			
			if (sError != "")
			{
				MessageBox.Show(sError,"Barcode Error");
				bValid = false;
			}

			return bValid;
		}
	}
}
