using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

namespace FENMERO
{
	/// <summary>
	/// A list view that can be filled from any thread: added items wait in a queue until a call
	/// with bInsertNow, which puts them in on the owner thread in one step.
	/// </summary>
	public class FENMEROListView : ListView
	{
		private Queue m_oItemQueue = new Queue();
		private Thread m_oOwnerThread;
		private bool m_bClearItemsBeforeLoad = false;

		public FENMEROListView()
		{
			m_oOwnerThread = Thread.CurrentThread;
		}

		public bool EnableSorting
		{
			get	{	return Sorting != SortOrder.None;	}
			set	{	Sorting = value ? SortOrder.Ascending : SortOrder.None;	}
		}

		/// <summary>
		/// When set, the next flush empties the list before it adds the queued items.
		/// </summary>
		public bool ClearItemsBeforeLoad
		{
			get	{	return m_bClearItemsBeforeLoad;	}
			set	{	m_bClearItemsBeforeLoad = value;	}
		}

		public void AddViewItem(ListViewItem oItem, bool bInsertNow)
		{
			AddViewItem(oItem, bInsertNow, false);
		}

		/// <summary>
		/// A null item only flushes the queue. bSetInsertTimer is not acted on: queued items wait
		/// for a call with bInsertNow.
		/// </summary>
		public void AddViewItem(ListViewItem oItem, bool bInsertNow, bool bSetInsertTimer)
		{
			if (oItem != null)
			{
				lock (m_oItemQueue)
				{
					m_oItemQueue.Enqueue(oItem);
				}
			}
			if (bInsertNow)
			{
				InvokeOnOwner(new EventHandler(int_ListInsert));
			}
		}

		/// <summary>
		/// Empties both the queue and the list.
		/// </summary>
		public void ClearItems()
		{
			lock (m_oItemQueue)
			{
				m_oItemQueue.Clear();
			}
			InvokeOnOwner(new EventHandler(int_ClearItems));
		}

		private void InvokeOnOwner(EventHandler oHandler)
		{
			if (Thread.CurrentThread == m_oOwnerThread)
			{
				oHandler(this, null);
			}
			else
			{
				Invoke(oHandler);
			}
		}

		private void int_ListInsert(object sender, EventArgs e)
		{
			BeginUpdate();
			if (m_bClearItemsBeforeLoad)
			{
				Items.Clear();
				m_bClearItemsBeforeLoad = false;
			}
			lock (m_oItemQueue)
			{
				while (m_oItemQueue.Count > 0)
				{
					Items.Add((ListViewItem)m_oItemQueue.Dequeue());
				}
			}
			EndUpdate();
		}

		private void int_ClearItems(object sender, EventArgs e)
		{
			Items.Clear();
		}
	}

	/// <summary>
	/// A list view item whose Tag is a string (a field name) and whose Data is an object.
	/// </summary>
	public class FENMEROListViewItem : ListViewItem
	{
		private string m_sTag = "";
		private object m_oData = null;

		public FENMEROListViewItem(string sText) : base(sText)
		{
		}

		public new string Tag
		{
			get	{	return m_sTag;	}
			set	{	m_sTag = value;	}
		}

		public object Data
		{
			get	{	return m_oData;	}
			set	{	m_oData = value;	}
		}
	}
}
