// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the Windows CE soft input panel (SIP).
// There is no soft keyboard on the desktop: the panel is only a flag that raises EnabledChanged
// when it changes value.
using System;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		private bool m_bEnabled = false;

		public event EventHandler EnabledChanged;

		public bool Enabled
		{
			get
			{
				return m_bEnabled;
			}
			set
			{
				// Setting the value it already has raises nothing.
				if (m_bEnabled != value)
				{
					m_bEnabled = value;
					EventHandler oHandler = EnabledChanged;
					if (oHandler != null)
					{
						oHandler(this, EventArgs.Empty);
					}
				}
			}
		}
	}
}
