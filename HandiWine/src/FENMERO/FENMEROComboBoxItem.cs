using System;

namespace FENMERO
{
	/// <summary>
	/// An item of the FENMERO combo boxes: the shown text and the data behind it, such as a row id.
	/// </summary>
	public class FENMEROComboBoxItem
	{
		private string m_sItem;
		private object m_oData;

		public FENMEROComboBoxItem(string sItem) : this(sItem, null)
		{
		}

		public FENMEROComboBoxItem(string sItem, object oData)
		{
			m_sItem = sItem;
			m_oData = oData;
		}

		public string Item
		{
			get	{	return m_sItem;	}
			set	{	m_sItem = value;	}
		}

		public object Data
		{
			get	{	return m_oData;	}
			set	{	m_oData = value;	}
		}

		public override string ToString()
		{
			return m_sItem;
		}
	}
}
