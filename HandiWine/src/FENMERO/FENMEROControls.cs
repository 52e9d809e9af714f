/*
 * Provides custom Windows Forms controls for Windows CE: a text box that fits typed input into a
 * mask or a fixed-point number, a combo box that fills itself from a SQL Server CE query, and a
 * container that adds scroll bars when its children outgrow it. In the text box, backspace and any
 * key typed while a format is set go through ProcessChar. ProcessChar deletes any selection,
 * inserts the character and reformats the whole text, then returns where the caret belongs.
 * FENMEROValue converts between the shown text and a stored value through ScaleFactor. The combo
 * box stamps each load with a query id, so a newer load makes older ones stop adding rows. A
 * static InputPanel and a static text clipboard are shared by all text boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Data.SqlServerCe;
using Microsoft.WindowsCE.Forms;

namespace FENMERO
{
	/// <summary>
	/// FENMEROTextBox (custom textbox)
	/// </summary>
	public class FENMEROTextBox : System.Windows.Forms.TextBox
	{
		/// <summary>
		/// Each entry becomes a context menu item, and oItem_Click chooses its action by comparing
		/// the item text with these same strings, so renaming one here breaks its case; the "-"
		/// entry has no case.
		/// </summary>
		private static string[] sMenuItems = {"Copy","Cut","Paste","-","Keyboard"}; // context menu
		/// <summary>
		/// Static, so text cut or copied in one FENMEROTextBox can be pasted into any other; it is
		/// separate from the system clipboard.
		/// </summary>
		private static string sClipboard;

		/// <summary>
		/// Set by IsNumeric whenever FENMEROFormat is assigned; true only for a non-empty format
		/// made solely of '0' and '.'.
		/// </summary>
		private bool bNumeric = false;
		/// <summary>
		/// Ten to the number of format characters after the last '.', e.g. 100 for "000.00"; stored
		/// text digits are divided by it to place the decimal point.
		/// </summary>
		private long lDecimalMultiplier = 1;
		private string sFormat = "";			// need to use decimal format because ...
		private string sNumericFormat = ""; // ... the numeric format is different
		private char cDecimal = '.';
		private char cNumber = '0';
		private char cAlpha = 'X';
		/// <summary>
		/// Zero means no scaling, so FENMEROValue passes the text through unchanged.
		/// </summary>
		private long lScaleFactor = 0;
		private bool bPadNumeric = false;
		private bool bSelectallOnFocus = true;
		private bool bUpperCase = false;
		/// <summary>
		/// Above zero it caps MaxLength and restricts unformatted typing to digits and '.'.
		/// </summary>
		private int iSimpleNumeric = 0;
		private string sTag = "";
		private object m_oPtr = null;
		private FENMEROPanel m_oParentPanel = null;
		private CButton m_oKeyboardButton = null;
		/// <summary>
		/// When true, focusing an editable box enables the shared InputPanel and losing focus
		/// disables it.
		/// </summary>
		public static bool AutoInputPanel = false;
		private static InputPanel m_oInputPanel = null;
		private Label m_oLabel = null;

		/// <summary>
		/// Each context menu item routes its click to oItem_Click.
		/// </summary>
		public FENMEROTextBox()
			: base()
		{
			// create context menu
			this.ContextMenu = new ContextMenu();
			for (int i=0; i<sMenuItems.Length; i++)
			{
				MenuItem menuItem = new MenuItem();
				menuItem.Text = sMenuItems[i];
				menuItem.Click +=new EventHandler(oItem_Click);
				this.ContextMenu.MenuItems.Add(menuItem);
			}

			 this.AcceptsReturn = true;
		}

		// static properties
		public static InputPanel InputPanel
		{
			get { return FENMEROTextBox.m_oInputPanel; }
			set	{	FENMEROTextBox.m_oInputPanel = value; }
		}

		// instance properties
		public string FENMEROFormat
		{
			get	{	return sFormat;	}
			// The current text is read back with the old format before the new one is stored, then
			// reformatted with the new one. The format is upper-cased, so 'x' acts as an alpha
			// slot. An empty format leaves Text and MaxLength as they were.
			set	
			{
				string sText = GetText();
				sFormat = value.ToUpper();
				bNumeric = IsNumeric();
				if (sFormat != "")
				{
					SetText(sText);
					this.MaxLength = sFormat.Length;
				}
			}
		}

		/// <summary>
		/// A round trip depends on both directions using the same lScaleFactor and
		/// lDecimalMultiplier, which come from ScaleFactor and FENMEROFormat.
		/// </summary>
		public string FENMEROValue
		{
			get
			{
				string str = GetText();
				if (bNumeric && lScaleFactor != 0)
				{
					// The shown number is multiplied by ScaleFactor divided by the decimal
					// multiplier, in floating point so a factor below one is kept.
					double d = System.Convert.ToDouble(str) * lScaleFactor / lDecimalMultiplier;
					str = System.Convert.ToString(d);
				}
				return str;
			}
			set
			{
				string str = value;
				// Integer arithmetic: with format "0.00" (multiplier 100) and ScaleFactor 1,
				// setting "5" gives 5*100/1 = 500, which SetText shows as "5.00". A string that is
				// not a whole number makes ToInt64 throw; the exception is swallowed and the
				// string is formatted unchanged.
				if (bNumeric && lScaleFactor != 0)
				{
					try
					{
						long l = System.Convert.ToInt64(str) * lDecimalMultiplier / lScaleFactor;
						str = System.Convert.ToString(l);
					}
					catch {}
				}
				SetText(str);
				// SetText moves the caret, so a focused box reselects everything to match
				// select-on-focus behaviour.
				if (this.Focused)
				{
					this.SelectAll();
				}
			}
		}

		/// <summary>
		/// Values of zero or below leave MaxLength and Text untouched.
		/// </summary>
		public int SimpleNumeric
		{
			get	{	return iSimpleNumeric;	}
			set	
			{
				iSimpleNumeric = value;
				if (iSimpleNumeric > 0)
				{
					this.MaxLength = value;
					// E.g. Text "0012345678" with SimpleNumeric 4 becomes "5678".
					if (iSimpleNumeric < Text.Length)
					{	// keep only the last characters (e.g. from a barcode)
						Text = Text.Substring(Text.Length-iSimpleNumeric);
					}
				}
			}
		}

		public bool UpperCase
		{
			get	{	return bUpperCase;	}
			set	{	bUpperCase = value;	}
		}

		public bool SelectallOnFocus
		{
			get	{	return bSelectallOnFocus;	}
			set	{	bSelectallOnFocus = value;	}
		}

		public string Tag
		{
			get	{	return sTag;	}
			set	{	sTag = value;	}
		}

		public Label Label
		{
			get	{	return m_oLabel;	}
			set	{	m_oLabel = value;	}
		}

		public object ObjPtr
		{
			get	{	return m_oPtr;	}
			set	{	m_oPtr = value;	}
		}

		/// <summary>
		/// Write-only; read by FENMEROValue in both directions.
		/// </summary>
		public long ScaleFactor
		{	set {	lScaleFactor = value;	}	}

		/// <summary>
		/// Only read inside IsNumeric, so it must be set before FENMEROFormat to affect a
		/// whole-number format.
		/// </summary>
		public bool PadNumeric
		{
			get	{	return bPadNumeric;	}
			set	{	bPadNumeric = value;	}
		}

		// instance methods
		public void KeyInput(char cKey) // for devices with a built-in keyboard
		{
			// Unlike OnKeyPress, every non-Enter character goes through ProcessChar even with no
			// format, so the text is rebuilt here rather than by the base control.
			this.Modified = true;
			int iPos = this.SelectionStart;
			if (cKey == '\r')	// <Enter>
			{
				DoEnterKey();
			}
			else
			{
				iPos = ProcessChar(cKey);
				this.SelectionStart = iPos;
				this.SelectionLength = 0;
				this.OnTextChanged(null);
			}
		}

		/// <summary>
		/// Asks the enclosing FENMEROPanel found in OnParentChanged to show its keyboard for this
		/// box; focus is taken even when the box is read-only or has no panel.
		/// </summary>
		public void GetKeyboardInput()
		{
			if (!this.ReadOnly && m_oParentPanel != null)
			{
				m_oParentPanel.ShowKeyboard(this);
			}
			this.Focus();
		}
		
		/// <summary>
		/// Setting true creates the button once; setting false detaches and disposes it, so a later
		/// true makes a new one.
		/// </summary>
		public bool KeyboardButton
		{
			get
			{
				bool b = true;
				if (m_oKeyboardButton == null)
				{
					b = false;
				}
				return b;
			}
			set
			{
				if (value)
				{
					if (m_oKeyboardButton == null)
					{
						InitKeyboardButton();
					}
				}
				else
				{
					if (m_oKeyboardButton != null)
					{
						m_oKeyboardButton.Parent = null;
						m_oKeyboardButton.Dispose();
						m_oKeyboardButton = null;
					}
				}
			}
		}

		public event System.EventHandler OnEnterKey;
		/// <summary>
		/// Raised with null event args both from OnKeyPress and from KeyInput when '\r' arrives.
		/// </summary>
		public void DoEnterKey()
		{
			if (this.OnEnterKey != null)
			{
				this.OnEnterKey(this, null);
			}
		}
		/// <summary>
		/// Keeps the keyboard button shown or hidden together with the text box.
		/// </summary>
		public virtual bool Visible
		{
			get { return base.Visible; }
			set
			{ 
				base.Visible = value;
				if (m_oKeyboardButton != null)
				{
					m_oKeyboardButton.Visible = value;
				}
			}
		}
		/// <summary>
		/// The button is given the same rectangle as the text box here, whereas OnResize places it
		/// just to the right.
		/// </summary>
		public virtual Rectangle Bounds
		{
			get { return base.Bounds;	}
			set	
			{
				base.Bounds = value;
				if (m_oKeyboardButton != null)
				{
					m_oKeyboardButton.Bounds = value;
				}
			}
		}
		// protected
		protected int FormatText(ref string sText, bool bFormatted)
		{
			return FormatText(ref sText, bFormatted, 0);
		}

		/// <summary>
		/// Returns the caret position after formatting. With no format the caret just moves one
		/// past iStartPos, capped at the text length; otherwise the numeric or alpha formatter
		/// decides.
		/// </summary>
		protected int FormatText(ref string sText, bool bFormatted, int iStartPos)
		{
			int iPos = 0;

			if (sFormat.Equals(""))  // simple
			{
				iPos = iStartPos + 1;
				if (iPos > sText.Length)
				{
					iPos = sText.Length;
				}
			}
			else  // formatted
			{
				if (bNumeric)
				{
					iPos = FormatNumericText(ref sText, bFormatted, iStartPos);
				}
				else
				{
					iPos = FormatAlphaText(ref sText, bFormatted, iStartPos);
				}
			}

			return iPos;
		}

		/// <summary>
		/// Enter fires OnEnterKey. Backspace, and every key while a format is set, is handled by
		/// ProcessChar and marked Handled so the base control does not insert it again. The caret
		/// is then placed where ProcessChar says.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			this.Modified = true;
			int iPos = this.SelectionStart;
			if (e.KeyChar == '\r')	// <Enter>
			{
				DoEnterKey();
				e.Handled = true;
			}
			else if (e.KeyChar == '\b' || sFormat.Length > 0)
			{
				iPos = ProcessChar(e.KeyChar);
				e.Handled = true;
				OnTextChanged(null);
			}
			if (e.Handled)
			{
				this.SelectionStart = iPos;
				this.SelectionLength = 0;
			}
			else
			{
				// With no format and SimpleNumeric above zero, only digits and '.' reach the base
				// control; anything else is swallowed.
				if (iSimpleNumeric == 0 || e.KeyChar == '.' || (e.KeyChar >= '0' && e.KeyChar <= '9'))
				{
					base.OnKeyPress(e);
				}
				else
				{
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Upper-casing rewrites the whole Text, which moves the caret, so the saved SelectionStart
		/// is restored afterwards.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);
			if (bUpperCase)
			{
				int i = SelectionStart;
				this.Text = this.Text.ToUpper();
				this.SelectionStart = i;
			}
		}
		
		/// <summary>
		/// The InputPanel is static and created on first use, so all text boxes share one panel.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			if (AutoInputPanel && !this.ReadOnly)
			{
				if (m_oInputPanel == null)
				{
					m_oInputPanel = new InputPanel();
					m_oInputPanel.Enabled = false;
				}
				if (m_oInputPanel != null)
				{
					m_oInputPanel.Enabled = true;
				}
			}

			base.OnGotFocus(e);
			if (bSelectallOnFocus)
			{
				this.SelectAll();
			}
		}

		/// <summary>
		/// Disables the shared panel only under the same conditions that enabled it in OnGotFocus.
		/// </summary>
		protected override void OnLostFocus(EventArgs e)
		{
			if (m_oInputPanel != null && AutoInputPanel && !this.ReadOnly)
			{
				m_oInputPanel.Enabled = false;
			}
			base.OnLostFocus(e);
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged (e);
			Control oControl = Parent;
			// The nearest FENMEROPanel ancestor gets the focus events; handlers on an earlier
			// panel are removed first so they are not attached twice.
			while (oControl != null)
			{
				if (oControl is FENMEROPanel)
				{
					if (m_oParentPanel != null)
					{
						this.GotFocus -= new EventHandler(m_oParentPanel.KbControlGotFocus);
						this.LostFocus -= new EventHandler(m_oParentPanel.KbControlLostFocus);
					}
					m_oParentPanel = (FENMEROPanel)oControl;
					this.GotFocus += new EventHandler(m_oParentPanel.KbControlGotFocus);
					this.LostFocus += new EventHandler(m_oParentPanel.KbControlLostFocus);
					break;
				}
				oControl = oControl.Parent;
			}
			// keyboard button
			if (m_oKeyboardButton != null)
			{
				// The button is positioned in parent coordinates next to the box, so it has to
				// live in the same parent.
				m_oKeyboardButton.Parent = Parent;
			}
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);
			if (m_oKeyboardButton != null)
			{
				m_oKeyboardButton.Enabled = Enabled;
			}
		}

		/// <summary>
		/// Places the button 12 pixels wide against the box's right edge, matching its height.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			if (m_oKeyboardButton != null)
			{
				m_oKeyboardButton.Bounds = new Rectangle(Left + Width, Top, 12, Height);
			}
		}

		// private
		private int ProcessChar(char cKey)
		{							
			// Works on a copy of Text and assigns it back, so each key yields one Text change; the
			// return value is the new caret position.
			string sText = this.Text;
			int iPos = SelectionStart;
			int iLastLength = sText.Length;

			if (cKey == '\b') // backspace
			{
				if (!this.ReadOnly)
				{
					// Formatting an empty string gives the blank form of the mask, e.g. "0.00" for
					// "000.00". If the text already equals it, backspace clears the box
					// completely.
					string sEmptyString = "";
					FormatText(ref sEmptyString, false);
					if (sText == sEmptyString)
					{
						Text = "";
						iPos = 0;
					}
					else
					{
						if (SelectionLength > 0)
						{
							// backspace on selection just deletes the selection
							iPos = DeleteSelection(ref sText, false);
						}
						else
							// do normal backspace on single character
							iPos = DeleteSingleChar(ref sText, iPos, sText.Length, true); 
						this.Text = sText;
					}
				}
			}
			else // handle numbers(all types) and alphas(7bit ascii)
			{
				// Typing over a selection first removes it, so the new character replaces it.
				iPos = DeleteSelection(ref sText, true);

				// A numeric text of just "0" still accepts input even at MaxLength, because
				// reformatting drops the leading zero.
				if (sText.Length < this.MaxLength || this.MaxLength <= 0 || (bNumeric && (sText == "0")))
				{
					if (bNumeric || iSimpleNumeric > 0)
					{
						if (cKey >= '0' && cKey <= '9')
						{
							sText = sText.Insert(iPos, System.Convert.ToString(cKey)); // add the new char
							iPos = FormatText(ref sText, false, iPos); // format text to insure proper alignment
							Text = sText;
							// In numeric mode the text fills from the right; when formatting adds
							// a character, such as a new leading digit, the caret moves one
							// further so it stays after the typed digit.
							if (sText.Length > iLastLength)
							{
								iPos++;
							}
						}
					}
					else // alpha
					{
						sText = sText.Insert(iPos, System.Convert.ToString(cKey)); // add the new char
						iPos = FormatText(ref sText, false, iPos); // format text to insure proper alignment
						Text = sText;
					}
				}
			}

			return iPos;
		}
		
		/// <summary>
		/// Removes the selected part of sText and returns the caret position; it clears
		/// SelectionLength but never assigns Text, so callers must do that.
		/// </summary>
		private int DeleteSelection(ref string sText, bool bBumpPos)
		{
			int iPos = SelectionStart;
			if (SelectionLength > 0)
			{
				if (sFormat.Equals(""))  // simple
				{
					sText = sText.Remove(iPos, SelectionLength);
				}
				else  // formatted
				{
					if (bNumeric)
					{
						bool bClear = false;
						int iLastLength = sText.Length;
						// Numeric example, format "000.00": selecting only the '.' in "12.34"
						// leaves "1234". Reformatting gives "12.34" again at the same length, so
						// with bBumpPos the caret steps past the restored point.
						sText = sText.Remove(iPos, SelectionLength); // strip out the selected text
						if (sText.Equals(""))
						{
							bClear = true;
						}
						FormatNumericText(ref sText, true, iPos);
						if (bClear)
						{
							iPos = sText.Length;
						}
						else
						{
							if (bBumpPos && iPos < sText.Length && iLastLength == sText.Length)
							{
								iPos++;
							}
						}
					}
					else
					{
						// Alpha masks are edited on raw data: iStart counts data slots before the
						// selection and iCount those inside it. E.g. with format "XXX-000",
						// selecting "C-1" in "ABC-123" gives iStart 2 and iCount 2. The raw data
						// "ABC123" becomes "AB23", which formats back to "AB2-3".
						int iLength = SelectionLength;
						int iStart = 0;
						int iCount = 0;
						for (int i = 0; i < iPos + iLength; i++)
						{
							if (sFormat[i] == cAlpha || sFormat[i] == cNumber)
							{
								if (i < iPos)
								{
									iStart ++;
								}
								else
								{
									iCount ++;
								}
							}
						}
						sText = GetAlphaText(sText, 0);
						if (iCount > sText.Length - iStart)
						{
							iCount = sText.Length - iStart;
						}
						sText = sText.Remove(iStart, iCount);
						FormatAlphaText(ref sText, false, 0);
					}
				}
				SelectionLength = 0;
			}
			return iPos;
		}

		/// <summary>
		/// Turns a backspace or delete at the caret into a one-character selection and removes it
		/// through DeleteSelection. Backspace selects the character before the caret and delete the
		/// one at it.
		/// </summary>
		private int DeleteSingleChar(ref string sText, int iPos, int iLen, bool bBackSpace)
		{
			if (iLen > 0)
			{
				// Backspace at the start becomes a forward delete, and delete at the end becomes a
				// backspace, so there is always a character to remove.
				if (iPos == 0)
				{
					if (bBackSpace)
					{
						return DeleteSingleChar(ref sText, iPos, iLen, false);
					}
				}
				if (iPos == iLen && !bBackSpace)
				{
					return DeleteSingleChar(ref sText, iPos, iLen, true);
				}
				if (SelectionLength == 0)
				{
					if (bBackSpace)
					{
						SelectionStart = iPos - 1;
						SelectionLength = 1;
					}
					else
					{
						SelectionLength = 1;
					}
				}
				else
				{
					SelectionLength = 1;
				}
				iPos = DeleteSelection(ref sText, true);
				SelectionLength = 0;
			}
			return iPos;
		}

		/// <summary>
		/// Formatted text gets the caret position chosen by the formatter; plain text puts the
		/// caret at the start.
		/// </summary>
		private void SetText(string sText)
		{
			if (sFormat.Equals(""))  // simple
			{
				this.Text = sText;
				this.SelectionStart = 0;
			}
			else  // formatted
			{
				int iPos = FormatText(ref sText, false);
				this.Text = sText;
				this.SelectionStart = iPos;
			}
			this.SelectionLength = 0;
		}

		private string GetText()
		{
			return GetText(this.Text, 0);
		}

		/// <summary>
		/// With no format this returns the control's current Text and ignores the sText argument.
		/// </summary>
		private string GetText(string sText, int iStartPos)
		{
			string str;
			if (sFormat != "")
			{
				if (bNumeric)
				{
					str = GetNumericText(sText);
				}
				else
				{
					str = GetAlphaText(sText, iStartPos);
				}
			}
			else  // simple
			{
				str = this.Text;
			}
			return str;
		}

		/// <summary>
		/// Numeric text is returned as shown, decimal point included.
		/// </summary>
		private string GetNumericText(string sText)
		{
			return sText;
		}

		/// <summary>
		/// Keeps the first iStartPos characters as they are, then only characters under 'X' or '0'
		/// slots. E.g. "AB2-3" with format "XXX-000" gives "AB23"; trailing blanks are trimmed.
		/// </summary>
		private string GetAlphaText(string sText, int iStartPos)
		{
			string sValue = sText.Substring(0, iStartPos);
			for (int i = iStartPos; i < sFormat.Length && i < sText.Length; i++)
			{
				if (sFormat[i] == cAlpha || sFormat[i] == cNumber)
				{
					sValue += sText[i];
				}
			}
			return sValue.TrimEnd();
		}

		/// <summary>
		/// Drops the decimal point, reads the remaining digits as one number and divides by
		/// lDecimalMultiplier. With format "000.00", "12.345" becomes 12345/100 and is shown as
		/// "123.45", so digits shift left as they are typed. Unparsable digits show as zero. The
		/// caret argument is returned unchanged unless the text was empty, in which case it moves
		/// to the end.
		/// </summary>
		private int FormatNumericText(ref string sText, bool bFormatted, int iPos)
		{
			string sTemp = sText.Replace(System.Convert.ToString(cDecimal), "");
			if (sTemp.Equals(""))
			{
				sText = string.Format(sNumericFormat, 0);
			}
			else
			{
				double d = 0;
				try
				{
					d = Convert.ToDouble(sTemp);
				}
				catch {}
				sText = string.Format(sNumericFormat, d / lDecimalMultiplier);
			}
			if (sTemp.Equals(""))
			{
				iPos = sText.Length;
			}

			return iPos;
		}

		/// <summary>
		/// Builds the masked text: characters before iStartPos are kept, then each 'X' slot takes a
		/// letter, digit or space and each '0' slot takes a digit. Literal format characters are
		/// copied in. When bFormatted is true, the input already contains the literals, so each
		/// literal also consumes one input character.
		/// </summary>
		private int FormatAlphaText(ref string sText, bool bFormatted, int iStartPos)
		{
			string sValue = sText.Substring(0, iStartPos);
			int iDataPos = iStartPos;
			int iCurrentPos = iStartPos;
			int iLastValid = iStartPos;

			for (;iCurrentPos<sFormat.Length; iCurrentPos++)
			{
				// A character that does not fit its slot is neither copied nor skipped, so later
				// slots keep meeting it and receive nothing.
				if (sFormat[iCurrentPos] == cAlpha)
				{
					// alphanumeric
					if (iDataPos >= sText.Length)
					{
						sValue += ' ';
					}
					else if (sText[iDataPos] == ' '
						|| ((sText[iDataPos] >= 'A' && sText[iDataPos] <= 'z')
						|| (sText[iDataPos] >= '0' && sText[iDataPos] <= '9')))
					{
						sValue += sText[iDataPos];
						iDataPos ++;
					}
				}
				else if (sFormat[iCurrentPos] == cNumber)
				{
					// numeric
					if (iDataPos >= sText.Length)
					{
						sValue += ' ';
					}
					else if (sText[iDataPos] >= '0' && sText[iDataPos] <= '9')
					{
						sValue += sText[iDataPos];
						iDataPos ++;
					}
				}
				else
				{
					// formatting
					if (iDataPos <= iLastValid)
					{
						iLastValid ++;
					}
					sValue += sFormat[iCurrentPos];
					if (bFormatted)
					{
						iDataPos ++;
					}
				}
			}
			// Trace with format "XXX-000", text "ABC", start 2: 'C' fills slot 2. The literal '-'
			// is appended, the empty '0' slots add spaces, and trimming leaves "ABC-". iLastValid
			// goes from 2 to 3 here.
			if (!bFormatted && sText.Length > 0)
			{
				iLastValid ++;
			}
			sText = sValue.TrimEnd();
			// Continuing the trace, position 3 is the literal '-', so the caret moves to 4, just
			// after it.
			while (iLastValid < sText.Length && sFormat[iLastValid] != cAlpha && sFormat[iLastValid] != cNumber)
			{
				iLastValid ++;
			}

			return iLastValid;
		}

		/// <summary>
		/// Also sets lDecimalMultiplier and sNumericFormat as a side effect, which is why assigning
		/// FENMEROFormat refreshes them.
		/// </summary>
		private bool IsNumeric()
		{
			bool bIsNumeric = true;

			if (sFormat.Length == 0)
			{
				bIsNumeric = false;
			}
			else
			{
				for (int i = 0; i < sFormat.Length; i++)
				{
					if (sFormat[i] != cDecimal
						&& sFormat[i] != cNumber)
					{
						bIsNumeric = false;
						break;
					}
				}
			}
			if (bIsNumeric)
			{
				int iDecimalPos = sFormat.LastIndexOf(cDecimal);
				if (iDecimalPos >= 0)
				{
					// "000.00" has its last '.' at 3, giving 10^(6-3-1) = 100 and the pattern
					// "{0:0.00}", built from one digit before the point onward.
					lDecimalMultiplier = (long)System.Math.Pow(10, sFormat.Length - iDecimalPos - 1);
					if (iDecimalPos > 0)
					{
						sNumericFormat = "{0:" + sFormat.Substring(iDecimalPos - 1).Replace(cNumber, '0') + "}";
					}
					else // decimal point first
					{
						sNumericFormat = "{0:" + sFormat.Replace(cNumber, '0') + "}";
					}
				}
				else // no decimal
				{
					lDecimalMultiplier = 1;
					if (bPadNumeric)
					{
						// E.g. "0000" with PadNumeric gives "{0:0000}", which shows 7 as "0007";
						// without it "{0:0}" shows "7".
						string s = "0".PadRight(sFormat.Length, '0');
						sNumericFormat = "{0:" + s + "}";
					}
					else
					{
						sNumericFormat = "{0:0}";
					}
				}
			}
			return bIsNumeric;
		}

		/// <summary>
		/// The button is only created if absent; its click requests the keyboard just as the
		/// "Keyboard" menu item does.
		/// </summary>
		private void InitKeyboardButton()
		{
			if (m_oKeyboardButton == null)
			{
				m_oKeyboardButton = new CButton();
				m_oKeyboardButton.Text = "...";
				m_oKeyboardButton.Bounds = new Rectangle(Left+Width, Top, 12, Height);
				m_oKeyboardButton.Click +=new EventHandler(m_oKeyboardButton_Click);
				m_oKeyboardButton.Parent = Parent;
			}
		}

		// events
		private void oItem_Click(object sender, EventArgs e)
		{
			string sTemp = "";

			MenuItem oItem = (MenuItem)sender;
			// Chooses the action by the menu item's Text, so it must match sMenuItems exactly.
			switch (oItem.Text)
			{
				case "Cut":
				{
					if (!this.ReadOnly)
					{
						// The remaining text is put back through FENMEROValue, so formatting and
						// any ScaleFactor apply to it.
						sClipboard = this.SelectedText;
						sTemp = this.Text;
						DeleteSelection(ref sTemp, false);
						this.FENMEROValue = sTemp;
					}
					break;
				}
				case "Copy":
				{
					// Copy works even on a read-only box.
					sClipboard = this.SelectedText;
					break;
				}
				case "Paste":
				{
					if (!this.ReadOnly)
					{
						sTemp = this.Text;
						DeleteSelection(ref sTemp, false);
						int iPos = this.SelectionStart;
						// Pasted text goes in at the caret after the selection is removed and is
						// set through FENMEROValue, so format and scaling apply.
						this.FENMEROValue = sTemp.Substring(0, iPos) + sClipboard + sTemp.Substring(iPos);
					}
					break;
				}
				case "Keyboard":
				{
					GetKeyboardInput();
					break;
				}
			}
		}
		/// <summary>
		/// Same action as the "Keyboard" context menu item.
		/// </summary>
		private void m_oKeyboardButton_Click(object sender, System.EventArgs e)
		{
			GetKeyboardInput();
		}
	}

	/// <summary>
	/// WTSSQLComboBox (custom combobox)
	/// </summary>
	public class WTSSQLComboBox : FENMEROComboBox
	{
		// fields
		private bool m_bAddBlank;
		/// <summary>
		/// Tells int_Load to put an item with text "New" and data 0 after the query rows.
		/// </summary>
		private bool m_bAddNew;
		private bool m_bLoading;
		/// <summary>
		/// Makes the next Load query again even when the SQL parts have not changed; Load resets it
		/// once used.
		/// </summary>
		private bool m_bForceReload;

		/// <summary>
		/// Shared by all loads of this box, including those run on thread-pool threads.
		/// </summary>
		private SqlCeConnection m_oConnection = null;

		private string m_sSqlSelect = ""; // ex.: SELECT name, id FROM table_name
		private string m_sSqlCurrSelect = "";
		private string m_sSqlWhere = "";  // ex.: name LIKE 'sea%'
		private string m_sSqlCurrWhere = " "; // do not initialize to "", must not match m_sSqlWhere
		private string m_sSqlSuffix = ""; // ex.: ORDER BY date_created DESC
		private string m_sSqlCurrSuffix = "";

		/// <summary>
		/// Incremented for each new query; a load whose id no longer matches stops adding rows and
		/// does not change the selection.
		/// </summary>
		private int m_iQueryId = 0;

		/// <summary>
		/// What to select once items are in place: a string is matched with SelectItem, anything
		/// else with SelectData.
		/// </summary>
		private object m_oDataToSelect = null;

		// constructor
		public WTSSQLComboBox(SqlCeConnection oConnection)
			: base()
		{
			m_oConnection = oConnection;
		}

		// properties (instance)
		public string SQLSelect
		{
			get	{	return m_sSqlSelect;	}
			set	{	m_sSqlSelect = value;	}
		}
		public string SQLWhere
		{
			get	{	return m_sSqlWhere;	}
			set	{	m_sSqlWhere = value;	}
		}
		public string SQLSuffix
		{
			get	{	return m_sSqlSuffix;	}
			set	{	m_sSqlSuffix = value;	}
		}

		public bool AddBlank
		{
			get	{	return m_bAddBlank;	}
			set	{	m_bAddBlank = value;	}
		}

		public bool AddNew
		{
			get	{	return m_bAddNew;	}
			set	{	m_bAddNew = value;	}
		}

		public bool Loading
		{
			get	{	return m_bLoading;	}
		}

		public bool ForceReload
		{
			set	{	m_bForceReload = value;	}
		}

		// public methods
		public void Load()
		{
			// On the owner thread the query is queued to the thread pool; from any other thread it
			// runs right here.
			if (Thread.CurrentThread == m_oOwnerThread)
			{
				Load(false);
			}
			else
			{
				Load(true);
			}
		}

		public void Load(bool bUseCurrentThread)
		{
			Load(bUseCurrentThread, null);
		}

		/// <summary>
		/// Without an explicit target, the data of the current FENMEROComboBoxItem selection is
		/// kept, so a reload tries to reselect it.
		/// </summary>
		public void Load(bool bUseCurrentThread, object oDataToSelect)
		{
			m_oDataToSelect = oDataToSelect;
			if (m_oDataToSelect == null && this.SelectedItem != null && this.SelectedItem is FENMEROComboBoxItem)
			{
				m_oDataToSelect = ((FENMEROComboBoxItem)this.SelectedItem).Data;
			}

			// Queries only when forced or when the select, where or suffix text differs from what
			// was last loaded; otherwise only the selection is updated.
			if (m_bForceReload
				|| m_sSqlSelect != m_sSqlCurrSelect
				|| m_sSqlWhere != m_sSqlCurrWhere
				|| m_sSqlSuffix != m_sSqlCurrSuffix)
			{
				// The new id makes any load still running see a mismatch and stop.
				Interlocked.Increment(ref m_iQueryId);
				m_bForceReload = false;
				m_sSqlCurrSelect = m_sSqlSelect;
				m_sSqlCurrWhere = m_sSqlWhere;
				m_sSqlCurrSuffix = m_sSqlSuffix;
				if (bUseCurrentThread)
				{
					int_Load(m_iQueryId);
				}
				else
				{
					// Clears at once on the owner thread so old items are not shown while the
					// background load runs.
					if (Thread.CurrentThread == m_oOwnerThread)
					{
						Clear();
					}
					ThreadPool.QueueUserWorkItem(new WaitCallback(int_Load), m_iQueryId);
				}
			}
			else
			{
				if (m_oDataToSelect is string)
				{
					SelectItem((string)m_oDataToSelect);
				}
				else
				{
					SelectData(m_oDataToSelect);
				}
				// If a target was given but not found, the first item is selected instead.
				if (this.SelectedItem == null
					&& m_oDataToSelect != null
					&& this.Items.Count > 0)
				{
					this.SelectedIndex = 0;
				}
			}
		}

		// private
		private void int_Load(object oId)
		{
			// Runs either directly or as a thread-pool callback with the query id boxed in oId.
			// The command is built as select + " WHERE " + where + " " + suffix, leaving out empty
			// parts.
			int iQueryId = Convert.ToInt32(oId);
			if (iQueryId == m_iQueryId)
			{
				m_bLoading = true;
				try
				{
					Clear();
					// Rechecks the id after Clear, since a newer Load may have started meanwhile.
					if(iQueryId == m_iQueryId)
					{
						// Rows are queued while holding the lock on m_oItemQueue.
						Monitor.Enter(m_oItemQueue);

						string sCommand = m_sSqlCurrSelect;
						if (m_sSqlCurrWhere != "")
						{
							sCommand += " WHERE " + m_sSqlCurrWhere;
						}
						if (m_sSqlCurrSuffix != "")
						{
							sCommand += " " + m_sSqlCurrSuffix;
						}
						SqlCeCommand cmd = m_oConnection.CreateCommand();
						cmd.CommandText = sCommand;
						SqlCeDataReader reader = null;
						try
						{
							if (m_bAddBlank)
							{
								// The blank item comes before any query rows and carries data 0.
								AddItem(new FENMEROComboBoxItem("", 0), false, false);
							}
							reader = cmd.ExecuteReader();
							// The loop also ends early if a newer Load changes m_iQueryId.
							while (iQueryId == m_iQueryId && reader.Read())
							{
								// The first column becomes the item's data and the second its
								// shown text.
								AddItem(new FENMEROComboBoxItem(Convert.ToString(reader.GetValue(1)), reader.GetValue(0)), false, false);
							}
							if (m_bAddNew)
							{
								AddItem(new FENMEROComboBoxItem("New", 0), false, false);
							}
						}
						catch (System.Data.SqlServerCe.SqlCeException ex)
						{
							// Query errors are logged with the full command text; the items added
							// so far are still flushed and the selection is still applied.
							FENMEROPanel.Log = "WTSSQLComboBox.int_Load: " + sCommand + " : " + ex.Message;
						}
						catch(Exception ex)
						{
							FENMEROPanel.Log = "WTSSQLComboBox.int_Load: " + sCommand + " : " + ex.Message;
						}
							
						finally
						{
							if (reader != null)
							{
								reader.Close();
							}
							cmd.Dispose();
						}

						Monitor.Exit(m_oItemQueue);

						// A null item with bInsertNow set flushes the queued rows into the list.
						AddItem(null, true);
					}
				}
				catch (Exception ex)
				{
					FENMEROPanel.Log = "WTSSQLComboBox.int_Load: " + ex.Message;
				}
				// Only the newest load applies the selection, so an outdated load cannot override
				// a newer one.
				if (iQueryId == m_iQueryId)
				{
					if (m_oDataToSelect is string)
					{
						SelectItem((string)m_oDataToSelect);
					}
					else
					{
							SelectData(m_oDataToSelect);
					}
					if (Items.Count > 0 && SelectedItem == null && m_oDataToSelect != null)
					{
						this.SelectedIndex = 0;
					}
				}

				m_bLoading = false;
			}
		}
	}

	/// <summary>
	/// FENMEROScrollableControl (custom scrollable container)
	/// </summary>
	public class FENMEROScrollableControl : Control
	{
		// fields
		//****************************************//
		protected bool m_bAutoScroll;
		/// <summary>
		/// Scroll bars are created on first need and then kept, just hidden when not needed.
		/// </summary>
		protected HScrollBar m_oHScrollBar = null;
		protected VScrollBar m_oVScrollBar = null;

		/// <summary>
		/// The scroll values last applied to the children, in pixels; MoveControls compares them
		/// with the bars' current values.
		/// </summary>
		protected int m_iXOffset;
		protected int m_iYOffset;

		// constructor
		//****************************************//
		public FENMEROScrollableControl()
		{
		}

		// properties
		//****************************************//
		public bool AutoScroll
		{
			get	{	return m_bAutoScroll;	}
			set	
			{
				// Turning scrolling off resets both bars to zero, which moves the children back to
				// their unscrolled places before the bars are hidden.
				if (!value && m_bAutoScroll)
				{
					if (m_oVScrollBar != null)
					{
						m_oVScrollBar.Visible = false;
						m_oVScrollBar.Value = 0;
					}
					if (m_oHScrollBar != null)
					{
						m_oHScrollBar.Visible = false;
						m_oHScrollBar.Value = 0;
					}
				}
				m_bAutoScroll = value;
				if (value)
				{
					SetupScrollBars();
				}
			}
		}

		// protected methods
		//****************************************//
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Bars are recomputed on every resize, which also resets them to zero.
			SetupScrollBars();
		}

		// private methods
		//****************************************//
		private void SetupScrollBars()
		{
			if (m_bAutoScroll)
			{
				// Measured in unscrolled coordinates, since VirtualSize adds back the current
				// offsets.
				Size oSize = VirtualSize();	// size of all the actual controls
				if (oSize.Height > this.Height)
				{
					if (m_oVScrollBar == null)
					{
						m_oVScrollBar = new VScrollBar();
						m_oVScrollBar.ValueChanged += new EventHandler(m_oVScrollBar_ValueChanged);
						m_oVScrollBar.Left = this.Width - m_oVScrollBar.Width;
					}
					m_oVScrollBar.Visible = true;
					m_oVScrollBar.Height = this.Height ;
					if (!this.Controls.Contains(m_oVScrollBar))
					{
						this.Controls.Add(m_oVScrollBar);
					}
					// Resetting Value to zero raises ValueChanged when it was nonzero, which moves
					// the children back before the new Maximum is set.
					m_oVScrollBar.Value = 0;
					// E.g. content 500 pixels high in a 300-pixel control gives Maximum 500 - (300
					// - 16) = 216.
					m_oVScrollBar.Maximum = oSize.Height - (Height - 16);
				}
				else
				{
					if (this.m_oVScrollBar != null)
					{
						m_oVScrollBar.Value = 0;
						m_oVScrollBar.Visible = false;
					}
				}
				if (oSize.Width > this.Width)
				{
					if (m_oHScrollBar == null)
					{
						m_oHScrollBar = new HScrollBar();
						m_oHScrollBar.ValueChanged += new EventHandler(m_oHScrollBar_ValueChanged);
						m_oHScrollBar.Top = this.Height - m_oHScrollBar.Height;
					}
					m_oHScrollBar.Visible = true;
					m_oHScrollBar.Width = this.Width;
					if (!this.Controls.Contains(m_oHScrollBar))
					{
						this.Controls.Add(m_oHScrollBar);
					}
					m_oHScrollBar.Value = 0;
					m_oHScrollBar.Maximum = oSize.Width - (Width - 16 );
				}
				else
				{
					if (this.m_oHScrollBar != null)
					{
						m_oHScrollBar.Value = 0;
						m_oHScrollBar.Visible = false;
					}
				}
			}
		}

		// find size of virtual control containing all visible children
		private Size VirtualSize()
		{
			// Scroll bars and hidden children are left out, so only visible content sets the size.
			Size oSize = new Size(0,0);
			foreach (Control oControl in Controls)
			{
				if (oControl.Visible
					&& oControl != m_oVScrollBar
					&& oControl != m_oHScrollBar)
				{
					if (oControl.Left + oControl.Width + m_iXOffset > oSize.Width)
					{
						oSize.Width = oControl.Left + oControl.Width + m_iXOffset;
					}
					if (oControl.Top + oControl.Height + m_iYOffset > oSize.Height)
					{
						oSize.Height = oControl.Top + oControl.Height + m_iYOffset;
					}
				}
			}
			return oSize;
		}

		// move the child controls by the change in scroll position
		private void MoveControls()
		{
			// The control stays hidden while its children move and is shown again afterwards.
			this.Visible = false;

			int iXOffset = 0;
			int iYOffset = 0;

			if (m_oHScrollBar != null)
			{
				// E.g. moving the bar from 0 to 40 gives an offset of -40, so every child's Left
				// moves 40 pixels left.
				iXOffset = m_iXOffset - m_oHScrollBar.Value; // old minus new
			}
			if (m_oVScrollBar != null)
			{
				iYOffset = m_iYOffset - m_oVScrollBar.Value;
			}

			foreach (Control oControl in this.Controls)
			{
				if (oControl != m_oVScrollBar
					&& oControl != m_oHScrollBar) // does not move the scrollbar
				{
					oControl.Left += iXOffset;
					oControl.Top += iYOffset;
				}
			}

			// Records the values just applied, so the next change moves the children only by the
			// difference.
			if (m_oHScrollBar != null)
			{
				m_iXOffset = m_oHScrollBar.Value;
			}
			if (m_oVScrollBar != null)
			{
				m_iYOffset = m_oVScrollBar.Value;
			}

			this.Visible = true;
		}

		// events
		//****************************************//
		private void m_oVScrollBar_ValueChanged(object sender, EventArgs e)
		{
			// Both bars share MoveControls, which applies the horizontal and vertical changes
			// together.
			MoveControls();
		}

		private void m_oHScrollBar_ValueChanged(object sender, EventArgs e)
		{
			MoveControls();
		}
	}

	/// <summary>
	/// callback delegate definitions
	/// </summary>
	//****************************************//
	public delegate void FENMEROEvent(object sender, object data);
}
