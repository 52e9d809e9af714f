using System;
using System.Windows.Forms;

namespace FENMERO
{
	/// <summary>
	/// Check box whose Tag is a string, the Config key that it edits.
	/// </summary>
	public class FENMEROCheckBox : CheckBox
	{
		private string m_sTag = "";

		public new string Tag
		{
			get	{	return m_sTag;	}
			set	{	m_sTag = value;	}
		}
	}

	/// <summary>
	/// Date picker whose Tag is a string, with ObjPtr for the item it edits, as FENMEROTextBox.
	/// </summary>
	public class FENMERODateTime : DateTimePicker
	{
		private string m_sTag = "";
		private object m_oPtr = null;

		public new string Tag
		{
			get	{	return m_sTag;	}
			set	{	m_sTag = value;	}
		}

		public object ObjPtr
		{
			get	{	return m_oPtr;	}
			set	{	m_oPtr = value;	}
		}
	}
}
