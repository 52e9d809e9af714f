/*
 * Provides a base panel for a handheld forms UI backed by a SQL Server CE connection. Panels
 * report completion through OnPanelFinished and remember which direct child had focus between
 * Deactivate and Activate. All instances share one on-screen keyboard, one barcode scanner, a log
 * writer and caches of table schemas and whole tables. ShowKeyboard moves an input control onto
 * the shared keyboard panel, taps on its key picture become key ids and then characters, and
 * HideKeyboard or the control's Enter key puts the control back. Scanned barcodes go to the last
 * tracked FENMEROTextBox, marshalled to the panel's creating thread when needed. CachedTable keeps
 * a whole table as CachedRecord hashtables keyed by column name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;
using System.Threading;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

//This module contains generic classes for FENMERO user interface handling.
namespace FENMERO
{
	//Class for handling panel.
	public class FENMEROPanel : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Child remembered by Deactivate so that Activate can focus it again; it stays null until
		/// a deactivation finds a focused direct child.
		/// </summary>
		protected Control			m_oFocusControl = null;
		protected String			m_sName = "";
		protected MenuItem			m_oMenu = null;
		protected MenuItem			m_mnuToolskeyboard = null;
		private FENMEROPanel			m_oPrevPanel = null;
		private String				m_sNextPanel = "";
		/// <summary>
		/// Static, so it is shared by every panel: the last control reported to KbControlGotFocus,
		/// which is the target for both the keyboard menu and scanned barcodes.
		/// </summary>
		protected static Control	m_oInputControl = null;
		/// <summary>
		/// Control currently moved onto the keyboard panel, or null when none is; RestoreKBControl
		/// uses it with the saved bounds and parent to put it back.
		/// </summary>
		protected Control			m_oKBControl = null;
		protected Control			m_oKBControlPrevParent = null;
		protected EventHandler		m_oKBOnEnterKey = null;			//I know this looks weird but m_oKBOnEnterKey must be stored
		protected bool				m_bSIPState;					//so that the GC keeps it alive!


		//Delegates
		public delegate void PanelFinished(FENMEROPanel oPanel,FENMEROPanelResult oResult);

		//Events
		public event PanelFinished OnPanelFinished;

		//Enumerations
		public enum FENMEROPanelResult {eCancel,eOK,eNextPanel,ePrevPanel,eCustom}

		//Properties
		public bool Activated
		{
			get
			{
				return m_bActivated;
			}
			// Setting the property runs the virtual Activate or Deactivate, so overrides in
			// derived panels run too.
			set
			{
				if (value)
				{
					Activate();
				}
				else
				{
					Deactivate();
				}
			}
		}
		public FENMEROPanel PrevPanel
		{
			get
			{
				return m_oPrevPanel; 
			}
			set
			{
				m_oPrevPanel = value; 
			}
		}
		public String NextPanel
		{
			get
			{
				return m_sNextPanel; 
			}
			set
			{
				m_sNextPanel = value; 
			}
		}
		public String Name
		{
			get
			{
				return m_sName; 
			}
			set
			{
				m_sName = value; 
			}
		}
		public MenuItem Menu
		{
			get
			{
				return m_oMenu; 
			}
			set
			{
				m_oMenu = value; 
			}
		}
		public bool SIPState
		{
			get
			{
				return m_bSIPState;
			}
			set
			{
				// Only a real change is passed on, so setting the same value twice calls
				// OnSIPStateChanged once.
				if (m_bSIPState != value)
				{
					m_bSIPState = value;
					OnSIPStateChanged(value);
				}
			}
		}
		public MenuItem KeyboardMenu
		{
			get
			{
				return m_mnuToolskeyboard;
			}
			set
			{
				m_mnuToolskeyboard = value;
				// Each assignment adds another Click handler, so assigning the same item twice
				// makes one click call mnuToolskeyboard_Click twice.
				m_mnuToolskeyboard.Click += new EventHandler(mnuToolskeyboard_Click);
			}
		}
		public MenuItem ScannerMenu
		{
			get
			{
				return m_mnuToolsScanner;
			}
			set
			{
				// The static scanner menu is taken only while none is set; after that a non-null
				// value is ignored, and null closes and drops the shared scanner but keeps the
				// menu item.
				if ( m_mnuToolsScanner == null )
				{
					m_mnuToolsScanner = value;
					m_mnuToolsScanner.Click +=new EventHandler(m_mnuToolsScanner_Click);
				}
				else
				{
					if ( value == null )
					{
						if ( m_oScanner != null )
						{
							m_oScanner.Close();
							m_oScanner = null;
						}
					}
				}
			}
		}
		/// <summary>
		/// Write-only and static; the class type is the lock, shared with the finalizer, so lines
		/// from several threads are written one at a time.
		/// </summary>
		public static String Log
		{
			set
			{
				// Each message is a line of the log file beside the program, opened on first use.
				lock (typeof(FENMEROPanel))
				{
					if (m_oLogWriter == null)
					{
						// ChangeExtension swaps the assembly's extension, so a program at
						// \Program\App.exe logs to \Program\App.log; true appends to an existing
						// file and AutoFlush writes each line at once.
						m_oLogWriter = new StreamWriter(Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".log"), true);
						m_oLogWriter.AutoFlush = true;
					}
					m_oLogWriter.WriteLine(value);
				}
			}
		}
		//Event Handlers
		public void KbControlGotFocus(Object sender,EventArgs e)
		{
			// Only panels given a keyboard menu track input controls; the sender becomes the
			// shared target, and the menu stays enabled while it has focus.
			if (m_mnuToolskeyboard != null)
			{
				if ( sender is Control )
				{
					m_oInputControl = (Control)sender;
					
					m_mnuToolskeyboard.Enabled = true;
				}
			}
	
		}
		public void KbControlLostFocus(Object sender,EventArgs e)
		{
			// Any focus loss disables the menu until the next KbControlGotFocus enables it again.
			if (m_mnuToolskeyboard != null)
			{
				m_mnuToolskeyboard.Enabled = false;
			}
		}
		/// <summary>
		/// Calling it again for the control already on the keyboard does nothing.
		/// </summary>
		public void ShowKeyboard(Control oControl)
		{
			if (m_oKBControl != oControl)
			{
				// A keyboard still up for another panel is first hidden by that panel, which
				// removes its handler and hands its control back.
				if (m_oKBPanel != null && m_oKBPanel.Visible && m_oKBOwner != this)
				{
					m_oKBOwner.HideKeyboard(DialogResult.Cancel);
				}
				m_oKBOwner = this;
				// The shared keyboard panel is built once, sized to the bounds of the first panel
				// that shows it, and starts with shift on and the upper-case letter picture.
				if (m_oKBPanel == null)
				{
					m_oKBPanel  = new Panel();
					m_oKBPanel.Bounds = Bounds;
					m_oKBLabel = new Label();
					m_oKBPicture = new PictureBox();
					m_oKBPicture.Bounds = new Rectangle(5,20,230,252);
					m_oKBPicture.SizeMode = PictureBoxSizeMode.Zoom;
					m_oKBPanel.BackColor = Color.LightGray;
					m_oKBPanel.Controls.Add(m_oKBLabel);
					m_oKBPanel.Controls.Add(m_oKBPicture);
					m_bKBShiftState = true;
					LoadBitmap(m_oKBPicture,"KeyABCu.bmp");
				}
				// Kept in a field so that the handler added here is the one RestoreKBControl
				// removes.
				if (m_oKBOnEnterKey == null)
				{
					m_oKBOnEnterKey = new EventHandler(FENMEROPanel_KBOnEnterKey);
				}
				// This is balanced by the removal in HideKeyboard. A show for another control
				// without a hide in between first removes the handler, so it is attached once.
				m_oKBPicture.MouseUp -=new MouseEventHandler(m_oKBPicture_MouseUp);
				m_oKBPicture.MouseUp +=new MouseEventHandler(m_oKBPicture_MouseUp);
				m_oKBPanel.Parent = this;
				// Any control still on the keyboard is returned to its place before the new one is
				// taken, so one control at most sits on the keyboard.
				RestoreKBControl();
				m_oKBControl = oControl;
				// Bounds and parent are saved before the control is reparented, so
				// RestoreKBControl can undo the move.
				m_oKBControlPrevBounds = m_oKBControl.Bounds;
				m_oKBControlPrevParent = m_oKBControl.Parent;
				m_oKBControl.Parent = m_oKBPanel;
				Label					lLabel = null;
				int						iPos = 5;
				if (m_oKBControl is FENMEROTextBox)
				{
					FENMEROTextBox tb = (FENMEROTextBox)m_oKBControl;
					{
						lLabel = tb.Label;
						tb.OnEnterKey +=m_oKBOnEnterKey;
						// The text box's own keyboard button is turned off while it sits on the
						// keyboard, and its previous setting is saved for RestoreKBControl.
						m_bKBPrevKeyboardButton = tb.KeyboardButton;
						tb.KeyboardButton = false;
					}
				}
				else if (m_oKBControl is FENMEROComboBox)
				{
					FENMEROComboBox cb = (FENMEROComboBox)m_oKBControl;
					{
						lLabel = cb.Label;
						cb.OnEnterKey +=m_oKBOnEnterKey;
					}
				}
				// The source label's text is copied beside the control, and its width plus 5 sets
				// where the control starts; when the control would pass 230 and that start is over
				// 110, the start is pulled back to 110. E.g. label 150 and control 100 give iPos
				// 155, 255 > 230, so iPos becomes 110 and the label is cut to 105 wide.
				if ( lLabel != null)
				{
					iPos = lLabel.Width + 5;
					if (iPos + m_oKBControl.Width > 230 && iPos > 110)
					{
						iPos = 110;
					}
					m_oKBLabel.Bounds = new Rectangle(5,0,iPos-5,16);
					m_oKBLabel.Text = lLabel.Text;
					m_oKBLabel.Visible = true;
				}
				else
				{
					m_oKBLabel.Visible = false;
				}
				// Width is clipped so the control ends by 235: with iPos 110 a width of 100 stays
				// 100, but a width of 150 becomes 125; height is fixed at 20.
				m_oKBControl.Bounds = new Rectangle(iPos,0,(m_oKBControl.Width + iPos) > 235 ? 235-iPos : m_oKBControl.Width,20);
				m_oKBPanel.Parent = Parent;
				m_oKBPanel.Visible = true;
				m_oKBPanel.BringToFront();
				// Focus goes to the moved control, and derived panels are told through
				// KeyboardStateChanged with DialogResult.None.
				m_oKBControl.Focus();
				m_bKBUp = true;
				KeyboardStateChanged(DialogResult.None);
			}
		}
		/// <summary>
		/// Called with OK from the Enter and hide keys and with Cancel when another panel takes the
		/// keyboard over; it needs the shared panel that ShowKeyboard builds.
		/// </summary>
		public void HideKeyboard(DialogResult eResult)
		{
			m_oKBPicture.MouseUp -= new MouseEventHandler(m_oKBPicture_MouseUp);
			RestoreKBControl();
			m_oKBPanel.Visible = false;
			m_bKBUp = false;
			KeyboardStateChanged(eResult);
		}
		//Methods
		public virtual void Activate()
		{
			// Without a remembered child, the first edit or list control found gets focus,
			// searching inside the selected page of a TabControl.
			m_bActivated = true;
			if (m_oFocusControl != null)
			{
				m_oFocusControl.Focus();
			}
			else
			{
				FocusChildControl(this);
			}
		}
		public virtual void Deactivate()
		{
			m_bActivated = false;
			// Only direct children are checked, so focus inside a nested container is not
			// remembered and any earlier choice is kept.
			foreach(Control c in Controls)
			{
				if (c.Focused)
				{
					m_oFocusControl = c;
					break;
				}
			}
		}
		//Raises panel finished event
		protected virtual void RaisePanelFinished(FENMEROPanelResult oResult)
		{
			// Nothing happens when no handler is attached.
			if (OnPanelFinished != null )
			{
				OnPanelFinished(this,oResult);
			}
		}
		/// <summary>
		/// Empty hook for derived panels, called from SIPState only when the value changes.
		/// </summary>
		protected virtual void OnSIPStateChanged(bool bSIPState)
		{
		}
		//Barcode related functions---------------------
		protected virtual void int_SetFocusText(Object sender, EventArgs e)
		{
			// Runs on the UI thread; it writes the barcode saved in int_sFocusText into the text
			// box and then acts as if Enter had been pressed there.
			if (m_oInputControl != null)
			{
				if (m_oInputControl is FENMEROTextBox)
				{
					FENMEROTextBox tb = (FENMEROTextBox)m_oInputControl;
					tb.Text = int_sFocusText;
					tb.DoEnterKey();					
				}
			}
		}
		/// <summary>
		/// Empty hook; ShowKeyboard passes None and HideKeyboard passes the result that closed the
		/// keyboard.
		/// </summary>
		protected virtual void KeyboardStateChanged(DialogResult eResult)
		{
		}
		//---------------end barcode
		protected void ShowWait(bool bWait)
		{
			if (bWait)
			{
				Cursor.Current = Cursors.WaitCursor;
			}
			else
			{
				Cursor.Current = Cursors.Default;
			}
		}
		protected void mnuToolskeyboard_Click(Object sender, EventArgs e)
		{
			//	If active panel and input control not null.
			if ( ( m_bActivated ) && ( m_oInputControl != null ) )
			{
				ShowKeyboard(m_oInputControl);
			}
		}

		/// <summary>
		/// Schemas are cached in a static table under the upper-cased name, so "wines" and "WINES"
		/// share one entry. The lock is taken separately for lookup and insert, with the query
		/// outside it; if two threads both read a schema, the second finds the first's entry and
		/// returns that. On a query error the message is logged and null is returned.
		/// </summary>
		protected Hashtable GetTableSchema(string sTableName)
		{
			if (m_oSchemas == null)
			{
				m_oSchemas = new Hashtable();
			}
			String sKey = sTableName.ToUpper();
			Monitor.Enter(m_oSchemas);
			Object obj = m_oSchemas[sKey];
			Monitor.Exit(m_oSchemas);
			if ( obj == null )
			{
				SqlCeCommand cmd = null;
				SqlCeDataReader reader = null;

				try
				{
					cmd = m_oConnection.CreateCommand();
					// The select is run to get the reader's schema table, which has one row per
					// column; each row becomes a FieldSchema keyed by column name.
					cmd.CommandText = "select * from " + sTableName;
					reader = cmd.ExecuteReader();
					Hashtable tbSchema = new Hashtable();
					foreach(System.Data.DataRow row in reader.GetSchemaTable().Rows)
					{
						FieldSchema field = new FieldSchema(row);
						tbSchema.Add(field.ColumnName,field);
					}
					Monitor.Enter(m_oSchemas);
					obj = m_oSchemas[sKey];
					if ( obj == null )
					{
						m_oSchemas.Add(sKey,tbSchema);
						obj = tbSchema;
					}
					Monitor.Exit(m_oSchemas);
				}
				catch(Exception e)
				{
					DebugMessage(cmd.CommandText + " : " + e.Message + " : " + e.ToString() );
				}
				// Reader and command are closed whether or not the query succeeded.
				if ( reader != null )
				{
					reader.Close();
				}
				if ( cmd != null )
				{
					cmd.Dispose();
				}

			}
			return (Hashtable)obj;
		}
		/// <summary>
		/// Drops the cached schema so the next GetTableSchema reads it again; the name is
		/// upper-cased to match the cache key.
		/// </summary>
		protected void UpdateTableSchema(string sTableName)
		{
			if ( m_oSchemas == null )
			{
				m_oSchemas = new Hashtable();
			}
			else
			{
				Monitor.Enter(m_oSchemas);
				m_oSchemas.Remove(sTableName.ToUpper());
				Monitor.Exit(m_oSchemas);
			}
		}
		/// <summary>
		/// The static cache is keyed by the upper-cased name, and the table is loaded under that
		/// name; a cached table keeps the sort order it was loaded with until RefreshTable drops
		/// it.
		/// </summary>
		protected CachedTable GetCachedTable(string sTableName)
		{
			CachedTable	t;
			String		sKey = sTableName.ToUpper();

			if (m_oTableCache[sKey] == null)
			{
				t = new CachedTable(m_oConnection,sKey);
				// A table whose load failed is not kept, so the next call reads it again.
				if (t.Loaded)
				{
					m_oTableCache.Add(sKey,t);
				}
			}
			else
			{
				t = (CachedTable)m_oTableCache[sKey];
			}
			return t;
		}
		/// <summary>
		/// Anything other than a String is ignored.
		/// </summary>
		protected void UpdateCachedTable(Object oTableName)
		{
			if (oTableName is String)
			{
				String sTableName = (String)oTableName;
				RefreshTable(sTableName);
			}
		}
		/// <summary>
		/// Dropping the entry is enough; the next GetCachedTable reloads the table.
		/// </summary>
		protected void RefreshTable(String sTableName)
		{
			String		sKey = sTableName.ToUpper();
			m_oTableCache.Remove(sKey);
		}
		protected void DebugMessage(String sMsg)
		{
			Log = sMsg;
		}
		/// <summary>
		/// The barcode is stored in a field before the call so int_SetFocusText can read it on the
		/// UI thread, and Invoke waits until that has run. Only a FENMEROTextBox target receives
		/// scans.
		/// </summary>
		protected void m_oScanner_OnScan(Object sender, String sBarcode, uint uiBarcodeType)
		{
			if (m_oInputControl != null)
			{
				if (m_oInputControl is FENMEROTextBox)
				{
					int_sFocusText = sBarcode;
					if ( Thread.CurrentThread != m_oOwnerThread )
					{
						m_oInputControl.Invoke(new EventHandler(int_SetFocusText));
					} 
					else
					{
						int_SetFocusText(m_oInputControl,null);
					}
				}
			}
		}
		/// <summary>
		/// Resource names are CButton.SourceModule, a dot and the file name; a missing resource or
		/// any error leaves the picture unchanged and returns false.
		/// </summary>
		protected bool LoadBitmap(System.Windows.Forms.PictureBox oPictureControl,String sName)
		{
			bool bRet = false;
			Stream oBitmapStream = null;
			try
			{
				String s = String.Format("{0}.{1}",CButton.SourceModule,sName);
				oBitmapStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
				if (oBitmapStream != null )
				{
					//	We have a valid stream for the picture
						Bitmap bmp = new Bitmap(oBitmapStream);
					if ( bmp != null )
					{
						// The picture it replaces is freed.
						Image oOldImage = oPictureControl.Image;
						oPictureControl.Image = bmp;
						if (oOldImage != null)
						{
							oOldImage.Dispose();
						}
						bRet = true;
					}
				}
			}
			catch
			{
			}
			finally
			{
				if (oBitmapStream != null)
				{
					oBitmapStream.Close();
				}
			}
			return bRet;
		}
		//Event handlers
		private void m_mnuToolsScanner_Click(object sender, EventArgs e)
		{
			// The shared scanner is created when none exists, and its OnScan is bound to the panel
			// that created it.
			if ( m_oScanner == null )
			{
				m_oScanner = new BarcodeScanner();
				m_oScanner.OnScan +=new BarcodeScanner.ScannerEvent(m_oScanner_OnScan);
			}
			// The menu check mark is toggled before opening, and cleared again if the scanner
			// cannot be opened.
			bool bChecked = !m_mnuToolsScanner.Checked;
			m_mnuToolsScanner.Checked = bChecked;
			if (bChecked)
			{
				try
				{
					// If the first Open fails, the scanner is closed and opened once more.
					if ( !m_oScanner.Open() )
					{
						m_oScanner.Close();
						m_mnuToolsScanner.Checked = m_oScanner.Open();
					}
				}
				catch
				{
					m_mnuToolsScanner.Checked = false;
				}
			}
			else
			{
				try
				{
					if ( m_oScanner != null )
					{
						m_oScanner.Close();
					}
				}
				catch
				{
				}
			}
		}
		//Helper methods

		//Focuses on the first edit or list control
		private bool FocusChildControl(Control oParent)
		{
			// Walks Controls in order, and the first TextBox, ListControl or ListView wins; a
			// TabControl is searched only on its selected page, and other containers are not
			// entered.
			bool bRet = false;

			foreach (Control c in oParent.Controls)
			{
				if ( (c is TextBox) || (c is ListControl) || (c is ListView) )
				{
					c.Focus();
					bRet = true;
					break;
				}
				else if ( c is TabControl)
				{
					TabPage t = ((TabControl)c).TabPages[((TabControl)c).SelectedIndex];
					bRet = FocusChildControl(t);
					if ( bRet )
					{
						break;
					}
				}
			}
			return bRet;
		}
		//Keyboard related functions
		private void m_oKBPicture_MouseUp(object sender, MouseEventArgs e)
		{
			// Ids 29 and 30 change the layout and 32 hides the keyboard with OK; every other id is
			// turned into a character and typed into the control.
			int iKeyId = GetKeyId(e);

			if ( iKeyId == 29 || iKeyId == 30 )
			{
				ChangeKBState(iKeyId);
			}
			else if ( iKeyId == 32 )
			{
				HideKeyboard(DialogResult.OK);
			}
			else
			{
				char c = GetKeyCode(iKeyId);
				if (m_oKBControl is FENMEROTextBox)
				{
					((FENMEROTextBox)m_oKBControl).KeyInput(c);
				}
				else if (m_oKBControl is FENMEROComboBox)
				{
					((FENMEROComboBox)m_oKBControl).KeyInput(c);
				}
			}

		}
		private void FENMEROPanel_KBOnEnterKey(object sender, EventArgs e)
		{
			HideKeyboard(DialogResult.OK);
		}
		/// <summary>
		/// Undoes ShowKeyboard's move: it restores bounds and parent, removes the Enter handler,
		/// restores the text box's keyboard button and refocuses the control before forgetting it.
		/// With no control moved it does nothing.
		/// </summary>
		private void RestoreKBControl()
		{
			if (m_oKBControl != null)
			{
				m_oKBControl.Bounds = m_oKBControlPrevBounds;
				m_oKBControl.Parent = m_oKBControlPrevParent;
				if (m_oKBControl is FENMEROTextBox)
				{
					FENMEROTextBox tb = (FENMEROTextBox)m_oKBControl;
					tb.OnEnterKey -= m_oKBOnEnterKey;
					tb.KeyboardButton = m_bKBPrevKeyboardButton;
				}
				else if (m_oKBControl is FENMEROComboBox)
				{
					((FENMEROComboBox)m_oKBControl).OnEnterKey -= m_oKBOnEnterKey;
				}
				m_oKBControl.Focus();
				m_oKBControl = null;
			}
		}
		/// <summary>
		/// The picture is read as a grid of cells 57 pixels wide and 31 high, with ids counted from
		/// 1 in fours across each row. E.g. a tap at x 120, y 70 is row 2, column 3, giving 2*4+3 =
		/// 11.
		/// </summary>
		private int GetKeyId(MouseEventArgs e)
		{
			int iRow = e.Y / 31;
			int iCol = e.X / 57 + 1;
			return iRow * 4 + iCol;
		}
		/// <summary>
		/// In letter mode, 29 toggles shift and 30 switches to digits; in digit mode only 30
		/// returns to letters, using the picture for the kept shift state, and 29 does nothing.
		/// </summary>
		private void ChangeKBState(int iKeyId)
		{
			String sFileName = "";
			switch(m_eKBState)
			{
				case FENMEROPanelKeyboardState.e123:
					if ( iKeyId == 30 )
					{
						m_eKBState = FENMEROPanelKeyboardState.eAbc;
						if ( m_bKBShiftState )
						{
							sFileName = "KeyABCu.bmp";
						}
						else
						{
							sFileName = "KeyABCl.bmp";
						}
					}
					break;
				case FENMEROPanelKeyboardState.eAbc:
					if ( iKeyId == 29 )
					{
						//	Toggle shift.
						if ( m_bKBShiftState )
						{
							m_bKBShiftState = false;
							sFileName = "KeyABCl.bmp";
						}
						else
						{
							m_bKBShiftState = true;
							sFileName = "KeyABCu.bmp";
						}
					}
					else
					{
						sFileName = "Key123.bmp";
						m_eKBState = FENMEROPanelKeyboardState.e123;
					}
					break;
			}
			//	Change image to new state.
			if (sFileName != "")
			{
				LoadBitmap(m_oKBPicture,sFileName);
			}
		}
		/// <summary>
		/// Id 31 is backspace in both modes; other ids map by mode, and an id with no mapping
		/// yields '\0'.
		/// </summary>
		private char GetKeyCode(int iKeyId)
		{
			char c = '\0';
			if (iKeyId == 31)
			{
				c = '\b';
			}
			else
			{
				switch(m_eKBState)
				{
					case FENMEROPanelKeyboardState.e123:
						// Each row's three keys form a run: id 2 + 47 gives code 49, '1', so ids
						// 2..4 are '1'..'3', 6..8 are '4'..'6', 10..12 are '7'..'9', and 15, 23
						// and 24 give '0', '+' and '-'.
						if ( iKeyId >= 2 && iKeyId <= 4 )
						{
							c = (char)(iKeyId+47);
						}
						else if ( iKeyId >= 6 && iKeyId <= 8 )
						{
							c = (char)(iKeyId+46);
						}
						else if ( iKeyId >= 10 && iKeyId <= 12 )
						{
							c = (char)(iKeyId+45);
						}
						else if ( iKeyId == 15)
						{
							c = '0';
						}
						else if ( iKeyId == 23)
						{
							c = '+';
						}
						else if ( iKeyId == 24)
						{
							c = '-';
						}
						break;
					case FENMEROPanelKeyboardState.eAbc:
						// Ids 1..26 are letters, e.g. id 3 + 64 = 'C' with shift, or 3 + 96 = 'c'
						// without.
						if ( iKeyId >= 1 && iKeyId <= 26 )
						{
							if ( m_bKBShiftState )
							{
								c = (char)(iKeyId+64);
							}
							else
							{
								c = (char)(iKeyId+96);
							}
						}
						else if ( iKeyId == 27 )
						{
							c = '.';
						}
						else if ( iKeyId == 28 )
						{
							c = ' ';
						}
						break;
				}
			}
			return c;
		}
		[DllImport("coredll",SetLastError=true)]
		private static extern void keybd_event(int iVirtualKey,
			int bScan, //this needs to be a byte but doesnt work apparently
			int dwFlags,
			int dwExtraInfo
			);
		/// <summary>
		/// Static caches shared by every panel: schemas created on first use, and loaded tables,
		/// both keyed by upper-cased table name.
		/// </summary>
		private static Hashtable			m_oSchemas = null;
		private static Hashtable			m_oTableCache = new Hashtable();
		/// <summary>
		/// Single scanner shared by all panels; created by the scanner menu and closed when
		/// ScannerMenu is set to null.
		/// </summary>
		public  static BarcodeScanner		m_oScanner = null;
		protected static MenuItem			m_mnuToolsScanner = null;
		
	//PInvoke declarations for using mkeyboard
		private const int VK_SHIFT = 16;
		private const int KEYEVENTF_KEYUP = 2;
		private const int KEYEVENTF_SILENT = 4;
		//
		protected static FENMEROEventSync	m_oEventSync = new FENMEROEventSync();
		static protected StreamWriter	m_oLogWriter = null;
		//Keyboard enums
		private enum FENMEROPanelKeyboardState {eAbc,e123};
		//Keyboard members
		protected bool					m_bActivated;
		protected Thread				m_oOwnerThread;
		protected SqlCeConnection		m_oConnection;
		/// <summary>
		/// True between ShowKeyboard and HideKeyboard; static, like the keyboard it describes.
		/// </summary>
		protected static bool			m_bKBUp;
		protected static bool			m_bKBShiftState;
		protected Rectangle				m_oKBControlPrevBounds;
		protected bool					m_bKBPrevKeyboardButton;
		/// <summary>
		/// Layout and shift state are static, so any panel that shows the keyboard gets the layout
		/// it was last left in.
		/// </summary>
		static private FENMEROPanelKeyboardState	m_eKBState = FENMEROPanelKeyboardState.eAbc;
		static protected Panel			m_oKBPanel = null;
		static protected PictureBox		m_oKBPicture = null;
		/// <summary>
		/// Panel that last showed the shared keyboard; ShowKeyboard asks it to hide first when
		/// another panel takes over.
		/// </summary>
		static private FENMEROPanel		m_oKBOwner = null;
		static protected Label			m_oKBLabel = null;
		//Barcode members
		private String					int_sFocusText = "";		//Must be member...or GC gets it
		/// <summary>
		/// The creating thread is recorded so that scans arriving on another thread are marshalled
		/// back with Invoke.
		/// </summary>
		public FENMEROPanel(SqlCeConnection oConnection)
		{
			m_oConnection = oConnection;
			m_oOwnerThread = Thread.CurrentThread;
			BackColor = Color.LightGray;
		}
		/// <summary>
		/// Closes the static log writer when any panel is finalized; the next Log write reopens the
		/// file in append mode.
		/// </summary>
		~FENMEROPanel()
		{
			lock (typeof(FENMEROPanel))
			{
				if (m_oLogWriter != null)
				{
					m_oLogWriter.Close();
					m_oLogWriter = null;
				}
			}
		}
	}
	//Class to obtain field schemas for a table using DataReader object 
	public class FieldSchema 
	{
		//Must be public for fast access
		public String ColumnName;
		public int ColumnOrdinal;
		public int ColumnSize;
		public int NumericPrecision;
		public int NumericScale;
		public bool IsUnique;
		public bool IsKey;
		public String BaseColumnName;
		public String BaseTableName;
		public String DataType;
		public bool AllowDBNull;
		public String ProviderType;
		public bool IsAutoIncrement;
		public bool IsRowVersion;
		public bool IsLong;
		public bool IsReadOnly;

		/// <summary>
		/// Each value goes through a helper that returns a default (empty string, 0 or false) when
		/// the column is missing or cannot be converted, so one odd value does not stop the row
		/// from being read.
		/// </summary>
		public FieldSchema(DataRow oRow)
		{
			//All columns are not assumed to be Strings!
		
			
			ColumnName = GetString(oRow,"ColumnName");
			ColumnOrdinal = GetInt(oRow,"ColumnOrdinal");
			ColumnSize = GetInt(oRow,"ColumnSize");	
			NumericPrecision = GetInt(oRow,"NumericPrecision");
			NumericScale = GetInt(oRow,"NumericScale");
			IsUnique = GetBool(oRow,"IsUnique");
			IsKey = GetBool(oRow,"IsKey");
			BaseColumnName = GetString(oRow,"BaseColumnName");
			BaseTableName = GetString(oRow,"BaseTableName");
			DataType = GetString(oRow,"DataType");
			AllowDBNull = GetBool(oRow,"AllowDBNull");
			ProviderType = GetString(oRow,"ProviderType");
			IsAutoIncrement = GetBool(oRow,"IsAutoIncrement");
			IsRowVersion = GetBool(oRow,"IsRowVersion");
			IsLong = GetBool(oRow,"IsLong");
			IsReadOnly = GetBool(oRow,"IsReadOnly");
		}
		private String GetString(DataRow oRow,String sColumnName)
		{
			//Column values can be returned as null, so must use Convert
			try 
			{
				// DBNull becomes an empty string here.
				return Convert.ToString(oRow[sColumnName]);
			} 
			catch {}
			return "";
		}
		private int GetInt(DataRow oRow,String sColumnName)
		{
			try 
			{
				// DBNull cannot be converted to an int, so a null numeric value, such as the
				// precision of a text column, comes back as 0.
				return Convert.ToInt32(oRow[sColumnName]);
			} 
			catch {}
			return 0;
		}
		private bool GetBool(DataRow oRow,String sColumnName)
		{
			try 
			{
				return Convert.ToBoolean(oRow[sColumnName]);
			} 
			catch {}
			return false;
		}
	}

	//Class to enable simple table caching
	//Sits over database and a table object implements caching
	//without shared ADO Recordset object i.e. just a list of hashtables.
	public class CachedTable
	{
		//Private members
		private int					m_iRow;
		private String				m_sTableName;
		//Using list of hashtables, they provide field access to column name
		// which is handy
		private ArrayList			m_oRecords = null;
		//Shared connection
		private SqlCeConnection		m_oConnection;
		//Public static sorting to avoid rewriting all field names to append sort
		public static String		CachedTableSortField = "";
		//Set once every row has been read
		public bool					Loaded = false;
		//Constructor
		public CachedTable(SqlCeConnection oConnection, String sTableName)
		{
			m_oRecords = new ArrayList();
			m_oConnection = oConnection;
			m_iRow = 0;
			m_sTableName = sTableName;
			LoadTable();
		}
		//Properties
		//Easily get name for debugging
		public string Name
		{
			get
			{
				return m_sTableName;
			}
		}
		//Count records
		public int RecordCount
		{
			get
			{
				return m_oRecords.Count;
			}
		}
		//Return record based on row
		public CachedRecord this[int iRow]
		{
			get
			{
				//If in range we can set the current row
				if (iRow < RecordCount && iRow >= 0)
				{
					m_iRow = iRow;
					return (CachedRecord)(m_oRecords[m_iRow]);
				}
				return null;
			}
		}
		//Centrally manage navigation
		public int Row
		{
			get
			{
				return m_iRow;
			}
			// Out-of-range values are ignored; with an empty table no value is accepted.
			set
			{
				if (value < RecordCount && value >= 0)
				{
					m_iRow = value;
				}
			}
		}
		//Methods
		public CachedRecord Find(String sField, Object oValue)
		{
			return Find(sField,oValue,-1);
		}
		/// <summary>
		/// Searches forward from the row after iStartRow, comparing each record's field by ToString
		/// with the text of oValue; a null oValue matches values whose text is empty, and a null
		/// sField matches the first row searched. E.g. Find("Id", 7, 2) checks rows 3 onward for an
		/// Id whose text is "7" and makes the match current.
		/// </summary>
		public CachedRecord Find(String sField, Object oValue, int iStartRow)
		{
			String sValue = "";
			if (oValue != null)
			{
				sValue = oValue.ToString();
			}

			// Anything below -1 is treated as -1, so the search starts at row 0; a start at or
			// past the last row finds nothing and leaves Row unchanged.
			if (iStartRow < -1)
			{
				iStartRow = -1;
			}
			for(int i=iStartRow+1;i<m_oRecords.Count;i++)
			{
				CachedRecord t = (CachedRecord)m_oRecords[i];
				if (sField == null || t[sField].ToString() == sValue)
				{
					m_iRow = i;
					return t;
				}
			}
			return null;
		}
		private void LoadTable()
		{
			SqlCeCommand oCmd = m_oConnection.CreateCommand();
			oCmd.CommandText = "SELECT * FROM " + m_sTableName;
			// The sort field is static and read only here, so it applies to whichever table loads
			// next; when empty, no ORDER BY is added.
			if (CachedTableSortField != "")
			{
				oCmd.CommandText = oCmd.CommandText + " ORDER BY " + CachedTableSortField;
			}
			SqlCeDataReader oReader = null;
			// Any load error is swallowed and leaves the table with the rows read so far, possibly
			// none, and not Loaded.
			try
			{
				oReader = oCmd.ExecuteReader();
				while(oReader.Read())
				{
					m_oRecords.Add(new CachedRecord(oReader));
				}
				Loaded = true;
			}
			catch (SqlCeException)
			{
			}
			catch(Exception)
			{
			}
			finally
			{
				if (oReader != null)
				{
					oReader.Close();
				}
				oCmd.Dispose();
			}
		}
	}
	/// <summary>
	/// One row copied from a reader into a hashtable keyed by column name, with a flag that is set
	/// when a value changes.
	/// </summary>
	public class CachedRecord
	{
		//Must be hashtable to receive null values and still have field names
		//However inefficient compared to array
		private Hashtable	m_oFields = null;
		//Track fields changed
		private bool		m_bModified;

		public CachedRecord(SqlCeDataReader oReader)
		{
			m_oFields = new Hashtable();
			for (int i = 0;i<oReader.FieldCount;i++)
			{
				// Values are stored as read, so database nulls are kept as DBNull; string keys are
				// case-sensitive, and a repeated column name makes Hashtable.Add throw.
				m_oFields.Add(oReader.GetName(i),oReader.GetValue(i));
			}
		}
		public Object this[String sFieldName]
		{
			get
			{
				// An unknown field name returns null instead of throwing.
				return m_oFields[sFieldName];
			}
			// Values are compared by text, so setting 5 over "5" counts as no change and keeps the
			// old object; only a different text replaces the value and marks the record Modified.
			set
			{
				//Not very efficient but on newer version Hashtable has comparator
				if (m_oFields[sFieldName].ToString() != value.ToString())
				{
				m_oFields[sFieldName] = value;
				m_bModified = true;
				}
			}
		}
		/// <summary>
		/// Once set, the flag stays true; no member here clears it.
		/// </summary>
		public bool Modified
		{
			get
			{
				return m_bModified;
			}
		}
	}
}
