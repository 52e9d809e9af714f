using System;
using System.Collections;

namespace FENMERO
{
	/// <summary>
	/// Named events shared by the panels. RaiseEvent calls the handlers on the raising thread;
	/// each handler marshals to its own thread itself.
	/// </summary>
	public class FENMEROEventSync
	{
		private Hashtable m_oHandlers = new Hashtable();

		public void RegisterEventHandler(string sName, FENMEROEvent oHandler)
		{
			lock (m_oHandlers)
			{
				m_oHandlers[sName] = (FENMEROEvent)m_oHandlers[sName] + oHandler;
			}
		}

		public void RaiseEvent(string sName, object oSender, object oData)
		{
			FENMEROEvent oHandlers;
			lock (m_oHandlers)
			{
				oHandlers = (FENMEROEvent)m_oHandlers[sName];
			}
			if (oHandlers != null)
			{
				oHandlers(oSender, oData);
			}
		}
	}
}
