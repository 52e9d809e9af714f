/*
 * Wraps a WinForms ComboBox so that worker threads can fill it and change its selection. Items
 * added on the owner thread go straight into Items. Items added from other threads are queued and
 * later moved across by int_ListInsert through Invoke, either at once when bInsertNow is set or
 * from a timer that first fires after 200 ms and then every 100 ms. Selecting by text, by data or
 * by index stores the target in a single field and runs the matching handler on the owner thread.
 * Typed keys build up a case-insensitive prefix search. The control also hooks its focus events to
 * the nearest FENMEROPanel.
 */
using System;
using System.Collections;
using System.Threading;

using System.Windows.Forms;

namespace FENMERO
{
	/// <summary>
	/// A combo box that can be filled and selected from any thread
	/// </summary>
    public class FENMEROComboBox : System.Windows.Forms.ComboBox
	{
		/// <summary>
		/// Shared with subclasses, which lock it while they fill; every enqueue and dequeue takes
		/// the lock.
		/// </summary>
		protected Queue m_oItemQueue = new Queue();
        /// <summary>
        /// Captured in the constructor, so the control must be created on the UI thread; every
        /// thread check compares against it.
        /// </summary>
        protected Thread m_oOwnerThread;
		private System.Threading.Timer m_oInsertTimer = null;
		/// <summary>
		/// True after a flush made while the insert timer runs, so that later timer flushes do not
		/// clear the items already added. It is reset when the timer stops.
		/// </summary>
		private bool m_bTimerBatch = false;

		private EventHandler myListInsert    = null;
        private EventHandler myClearItems    = null;

		/// <summary>
		/// Only the caller that raises this to 1 performs the flush. For example, while thread A is
		/// flushing (count 1), thread B raises it to 2, skips its own flush and lowers it back to
		/// 1, relying on A's loop to drain the queue.
		/// </summary>
		private int int_ListInsertCount = 0;
		/// <summary>
		/// Each of these slots holds one pending target that the Invoke-run handler reads on the
		/// owner thread.
		/// </summary>
		private int int_iSelectedIndex = 0;

		private string int_sItem = "";
		private object int_oData = null;

		/// <summary>
		/// Grows with each printable key, loses its last character on Backspace and is emptied when
		/// the control gains focus.
		/// </summary>
		private string m_sTypedText = "";

		public event EventHandler OnEnterKey;

        private FENMEROPanel m_oParentPanel = null;

        private Label m_oLabel = null;

        private object m_oObjPtr = null;

        private string m_sTag = "";
		/// <summary>
		/// The constructor
		/// </summary>
		public FENMEROComboBox()
		{
			this.m_oOwnerThread = Thread.CurrentThread;
            this.myListInsert = new EventHandler(this.int_ListInsert);
            this.myClearItems = new EventHandler(this.int_ClearItems);
		}

		/// <summary>
		/// The queue is emptied first so that no pending item is flushed after the clear. Invoke
		/// blocks until the owner thread has cleared Items.
		/// </summary>
		public void Clear()
		{
			lock(this.m_oItemQueue)
			{
				this.m_oItemQueue.Clear();
			}
			if (this.Items.Count > 0)
			{
				if (Thread.CurrentThread == this.m_oOwnerThread)
				{
					this.int_ClearItems(this, null);
				}
				else
				{
					this.Invoke(this.myClearItems);
				}
			}
		}

		public void AddItem(object oItem, bool bInsertNow)
		{
			this.AddItem(oItem, bInsertNow, false);
		}

		public void AddItem(object oItem, bool bInsertNow, bool bSetInsertTimer)
		{
			if (this.m_oItemQueue == null)
			{
				this.m_oItemQueue = new Queue();
			}

			// On the owner thread the item is added directly, and bInsertNow and bSetInsertTimer
			// are ignored; a null item is dropped.
			if (Thread.CurrentThread == this.m_oOwnerThread)
			{
				if (oItem != null)
				{
					this.Items.Add(oItem);
				}
				return;
			}

			// A null item is allowed so that a caller can trigger a flush without adding anything.
			if (oItem != null)
			{
				lock(m_oItemQueue)
				{
					this.m_oItemQueue.Enqueue(oItem);		
				}
			}
			
			if (bInsertNow == true)
			{
				// Any pending timer is dropped first so the flush is not duplicated.
				// The timer's own callback may take it at the same time, so it is taken once.
				System.Threading.Timer oTimer = Interlocked.Exchange(ref this.m_oInsertTimer, null);
				if (oTimer != null)
				{
					oTimer.Dispose();
				}

				MyListInsertInvoke();

				return;
			}
			else if (this.m_oInsertTimer == null)
			{
				// A timer is started only if none is running and the caller asks for one: the
				// first flush comes after 200 ms, then one every 100 ms until the queue is found
				// empty.
				if (bSetInsertTimer == true)
				{
					this.m_oInsertTimer = new System.Threading.Timer(new TimerCallback(this.int_TimerListInsert), null, 200, 100);
				}
			}
		}

		public void SelectItem(string sItem)
		{
			this.int_sItem = sItem;
			if (Thread.CurrentThread == this.m_oOwnerThread)
			{
				this.int_SelectItem(this, null);
			}
			else
			{
				this.Invoke(new EventHandler(this.int_SelectItem));
			}
		}

		/// <summary>
		/// A null target is ignored. Matching compares Data.ToString(), so an int 7 matches a
		/// string "7".
		/// </summary>
		public void SelectData(object oData)
		{
			if (oData != null)
			{
				this.int_oData = oData;
				if (Thread.CurrentThread == this.m_oOwnerThread)
				{
					this.int_SelectData(this, null);
				}
				else
				{
					this.Invoke(new EventHandler(this.int_SelectData));
				}
			}
		}

        /// <summary>
        /// Returns whether a match was found. It selects the first item whose text starts with
        /// sToFind, ignoring case; for example "ab" selects "Abbey" even if "ABC" comes later. An
        /// empty string matches nothing.
        /// </summary>
        public bool FindString(string sToFind)
		{
			bool bFound = false;
			if (sToFind.Length > 0)
			{
				for (int iLoop = 0; iLoop < this.Items.Count; iLoop++)
				{
					string sItem = this.Items[iLoop].ToString();
					if (sItem.Length >= sToFind.Length && sItem.Substring(0, sToFind.Length).ToUpper() == sToFind.ToUpper())
					{
						this.SelectedIndex = iLoop;
						bFound = true;
						break;
					}
				}
			}
			return bFound;
		}

		public void DoEnterKey()
		{
			if(this.OnEnterKey != null) 
			{
				this.OnEnterKey(this, null);
			}
		}

		public void KeyInput(char cKey)
		{
			// Accepts only characters 32 through 122, which leaves out '{', '|', '}', '~' and
			// every non-ASCII character.
			if (cKey >= ' ' && cKey <= 'z')
			{
				this.m_sTypedText += cKey;
				this.FindString(this.m_sTypedText);
			}
		}


        public object ObjPtr
        {
            get
            {
                return this.m_oObjPtr;
            }
            set
            {
                this.m_oObjPtr = value;
            }
        }

        /// <summary>
        /// Hides the inherited object-typed Tag with its own string storage, so Control.Tag is left
        /// untouched.
        /// </summary>
        public string Tag
        {
            get
            {
                return this.m_sTag;
            }
            set
            {
                this.m_sTag = value;
            }
        }



		public override int SelectedIndex
		{
			get
			{
				return base.SelectedIndex;
			}
			set
			{
				// From another thread the index is stored and applied through Invoke;
				// int_SelectedIndex drops any index not below the item count.
				if (Thread.CurrentThread == this.m_oOwnerThread)
				{
					base.SelectedIndex = value;
				}
				else
				{
					this.int_iSelectedIndex = value;
					this.Invoke(new EventHandler(this.int_SelectedIndex));
				}
			}
		}

		new public string this[int iIndex]
		{
			get
			{
				try
				{
					// Any failure, such as an index out of range, yields an empty string instead
					// of an exception.
					return Convert.ToString(this.Items[iIndex]);
				}
				catch
				{
				}
				return "";
			}
			set
			{
				// Only string items and FENMEROComboBoxItem items are replaced; an item of any
				// other type is left unchanged. SetItemCore makes the list show the new text.
				object oItem = this.Items[iIndex];
				if (oItem is String)
				{
					base.SetItemCore(iIndex, value);
				}
				else if (oItem is FENMEROComboBoxItem)
				{
					((FENMEROComboBoxItem) oItem).Item = value;
					base.SetItemCore(iIndex, oItem);
				}
			}
		}

		
		protected bool m_bClearOnReload;
		public bool ClearOnReload
		{
			get
			{
				return this.m_bClearOnReload;
			}
			set
			{
				this.m_bClearOnReload = value;
			}
		}
		
        public Label Label
        {   get
            {
                return this.m_oLabel;
            }
            set
            {
                this.m_oLabel = value;
            }
        }

		private void MyListInsertInvoke()
		{
			// Every caller decrements afterwards, whether or not it ran the flush, so the counter
			// returns to 0 when all callers have finished.
			if (Interlocked.Increment(ref this.int_ListInsertCount) == 1)
			{
				if (Thread.CurrentThread == this.m_oOwnerThread)
				{
					this.int_ListInsert(this, null);
				}
				else
				{
					this.Invoke(this.myListInsert);
				}
			}
			Interlocked.Decrement(ref this.int_ListInsertCount);
		}

		private void int_ListInsert(object sender, EventArgs e)
		{
			if (this.m_oItemQueue != null && this.m_oItemQueue.Count > 0)
			{
				// The control is hidden while items are added and shown again only if it was
				// visible before.
				bool bVisible = this.Visible;
				if (bVisible == true)
				{
					this.Visible = false;
				}

				// A fill flushed by the timer clears the list only before its first batch.
				if (this.m_bClearOnReload == true && !this.m_bTimerBatch)
				{
					this.Items.Clear();
				}
				// Recorded after the clear check, so only the first flush of a timer-driven fill
				// clears the list.
				this.m_bTimerBatch = this.m_oInsertTimer != null;

				// The queue is locked per item, so producers can keep adding while this drains.
				// A Clear on another thread may empty it between the count and the lock.
				while (this.m_oItemQueue.Count > 0)
				{
                    object oItem;
					lock(this.m_oItemQueue)
					{
						oItem = this.m_oItemQueue.Count > 0 ? this.m_oItemQueue.Dequeue() : null;
					}
					if (oItem != null)
						this.Items.Add(oItem);
				}

				if (bVisible == true)
				{
					this.Visible = true;
				}
			}
		}


		private void int_TimerListInsert(object obj)
		{
			// Runs on a thread-pool thread. An empty queue ends timer mode: the timer is taken
			// once through Exchange and disposed.
			if (this.m_oItemQueue.Count == 0)
			{
				System.Threading.Timer oTimer = Interlocked.Exchange(ref this.m_oInsertTimer, null);
				if (oTimer != null)
				{
					oTimer.Dispose();
				}
				this.m_bTimerBatch = false;
				return;
			}
			MyListInsertInvoke();
		}

		private void int_ClearItems(object sender, EventArgs e)
		{
			this.Items.Clear();
		}

		private void int_SelectedIndex(object sender, EventArgs e)
		{
			// An index at or past the item count is ignored; -1 still passes this check and clears
			// the selection.
			if (this.Items.Count > this.int_iSelectedIndex)
			{
				base.SelectedIndex = this.int_iSelectedIndex;
			}
		}

		private void int_SelectItem(object sender, EventArgs e)
		{
			// If the wanted text is already selected, nothing is changed; if no item matches, the
			// selection stays as it was.
			if (this.SelectedItem is FENMEROComboBoxItem && ((FENMEROComboBoxItem) this.SelectedItem).Item == this.int_sItem)
			{
				return;
			}
			else if (this.SelectedItem is String && (String) this.SelectedItem == this.int_sItem)
			{
				return;
			}
			for (int iLoop = 0; iLoop < this.Items.Count; iLoop++)
			{
				object oItem = this.Items[iLoop];
				if (oItem is String)
				{
					if ((String) oItem == this.int_sItem)
					{
						base.SelectedIndex = iLoop;
						return;
					}
				}
				else if (oItem is FENMEROComboBoxItem)
				{
					FENMEROComboBoxItem oComboItem = (FENMEROComboBoxItem) oItem;
					if (oComboItem.Item == this.int_sItem)
					{
						base.SelectedIndex = iLoop;
						return;
					}
				}
			}
		}

		private void int_SelectData(object sender, EventArgs e)
		{
			// Every FENMEROComboBoxItem reached here needs non-null Data, since ToString is called
			// on it.
			if (this.SelectedItem is FENMEROComboBoxItem && ((FENMEROComboBoxItem) this.SelectedItem).Data.ToString() == this.int_oData.ToString())
			{
				return;
			}
			string sDataString = this.int_oData.ToString();
			for (int iLoop = 0; iLoop < this.Items.Count; iLoop++)
			{
				object oItem = this.Items[iLoop];
				if (oItem is FENMEROComboBoxItem)
				{
					FENMEROComboBoxItem oComboItem = (FENMEROComboBoxItem) oItem;
					if (oComboItem.Data.ToString() == sDataString)
					{
						base.SelectedIndex = iLoop;
						return;
					}
				}
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Enter raises OnEnterKey and is marked handled. Printable keys extend the prefix
			// search and are marked handled, so the base combo box does not process them.
			if (e.KeyChar == '\r')
			{
				this.DoEnterKey();
				e.Handled = true;
			}
			else if (e.KeyChar >= ' ' && e.KeyChar <= 'z')
			{
				this.m_sTypedText += e.KeyChar;
				this.FindString(this.m_sTypedText);
				e.Handled = true;
			}
			else
			{
				base.OnKeyPress(e);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Backspace only shortens the prefix; the search is not run again until the next
			// printable key.
			if (e.KeyValue == (int) Keys.Back && this.m_sTypedText.Length > 0)
			{
				this.m_sTypedText = this.m_sTypedText.Substring(0, this.m_sTypedText.Length - 1);
			}
			base.OnKeyDown(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			this.m_sTypedText = "";
			base.OnGotFocus(e);
		}

		/// <summary>
		/// Walks up to the nearest FENMEROPanel and moves the focus hooks to it, detaching from any
		/// previous panel.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged (e);
			Control oParent = base.Parent;
			// The walk ends at the first FENMEROPanel or when Parent is null. If no panel is
			// found, hooks to a previous panel stay attached.
			while (oParent is Control)
			{
				if (oParent is FENMEROPanel)
				{
					if (this.m_oParentPanel != null)
					{
						base.GotFocus -= new EventHandler(this.m_oParentPanel.KbControlGotFocus);
						base.LostFocus -= new EventHandler(this.m_oParentPanel.KbControlLostFocus);
					}
					this.m_oParentPanel = (FENMEROPanel) oParent;
					base.GotFocus += new EventHandler(this.m_oParentPanel.KbControlGotFocus);
					base.LostFocus += new EventHandler(this.m_oParentPanel.KbControlLostFocus);
					break;
				}
				oParent = oParent.Parent;
			}
		}
    }
}
