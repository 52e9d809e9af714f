/*
 * Fills the combo box from a CachedTable, turning each row that passes the filters into a
 * FENMEROComboBoxItem whose text comes from ListField and whose data comes from DataField.
 * Changing Table, DataField or ListField, or changing the filters, marks a reload as needed. Load
 * runs a fill only when a reload is needed; otherwise it just reselects. A fill runs either on the
 * calling thread or on a thread-pool thread. Every real load takes a new query id, so an older
 * fill that is still running stops adding rows and skips the final selection. The fill ends with
 * AddItem(null, true), which flushes queued items onto the owner thread before the previous
 * selection is restored.
 */
using System;
using System.Collections;
using System.Threading;

using System.Windows.Forms;

namespace FENMERO
{
	/// <summary>
	/// A combo box that fills itself from a cached table
	/// </summary>
    public class FENMEROCachedTableComboBox : FENMEROComboBox
	{
		internal class FilterDefinition
		{
			public string Field;
			public string Value;
		}

		private CachedTable m_oTable = null;
		private ArrayList m_oFilters = null;
		private string m_sDataField = "";
		private string m_sListField = "";
		/// <summary>
		/// Raised once per real load; a running fill compares its own id against this and stops
		/// adding rows once the two differ.
		/// </summary>
		private int m_iQueryId = 0;

		private bool m_bAddBlank = false;
		private bool m_bAddNew = false;

		private bool m_bLoading = false;
		/// <summary>
		/// Set by any change that affects the row set; Load clears it before it starts a fill, so
		/// only one fill is started per change.
		/// </summary>
		private bool m_bLoadRequired = false;

		/// <summary>
		/// The value to reselect after the fill: either a string to match against item text or a
		/// data value matched by ToString.
		/// </summary>
		private object m_oDataToSelect = null;
		/// <summary>
		/// The constructor
		/// </summary>
		public FENMEROCachedTableComboBox()
		{
		}


		public CachedTable Table
		{   get
			{
				return this.m_oTable;
			}
			set
			{
				if (this.m_oTable != value)
				{
					this.m_oTable = value;
					this.m_bLoadRequired = true;
				}
			}
		}

		public string DataField
		{   get
			{
				return this.m_sDataField;
			}
			set
			{
				if (this.m_sDataField != value)
				{
					this.m_sDataField = value;
					this.m_bLoadRequired = true;
				}
			}
		}

		public string ListField
		{   get
			{
				return this.m_sListField;
			}
			set
			{
				if (this.m_sListField != value)
				{
					this.m_sListField = value;
					this.m_bLoadRequired = true;
				}
			}
		}

		public bool AddBlank
		{   get
			{
				return this.m_bAddBlank;
			}
			set
			{
				this.m_bAddBlank = value;
			}

		}
		public bool AddNew
		{   get
			{
				return this.m_bAddNew;
			}
			set
			{
				this.m_bAddNew = value;
			}
		}

		public bool Loading
		{   get
			{
				return this.m_bLoading;
			}
		}

		/// <summary>
		/// Write-only: setting true makes the next Load fill again even when nothing has changed;
		/// setting false suppresses the pending fill.
		/// </summary>
		public bool ForceReload
		{   set
			{
				this.m_bLoadRequired = value;
			}
		}

		public void ClearFilter()
		{
			if (this.m_oFilters != null)
			{
				this.m_oFilters.Clear();
			}
			this.m_bLoadRequired = true;
		}

		public void AddFilter(string sFieldName, object oValue)
		{
			FilterDefinition oFilter = new FilterDefinition();
			oFilter.Field = sFieldName;
			// The value is stored as text, so filters later compare row values by ToString; a null
			// oValue throws here.
			oFilter.Value = oValue.ToString();
			if (this.m_oFilters == null)
			{
				this.m_oFilters = new ArrayList();
			}
			this.m_oFilters.Add(oFilter);
			this.m_bLoadRequired = true;
		}

		public void Load()
		{
			// On the owner thread the fill is pushed to the thread pool so the UI is not blocked;
			// on any other thread the fill runs right there.
			if (Thread.CurrentThread == this.m_oOwnerThread)
			{
				this.Load(false);
			}
			else
			{
				this.Load(true);
			}
		}
		public void Load(bool bUseCurrentThread)
		{
			this.Load(bUseCurrentThread, null);
		}
		public void Load(bool bUseCurrentThread, object oDataToSelect)
		{
			this.m_oDataToSelect = oDataToSelect;
			// Without an explicit target, the data of the current selection is kept so that it
			// survives the reload.
			if (this.m_oDataToSelect == null && this.SelectedItem != null && this.SelectedItem is FENMEROComboBoxItem)
			{
				this.m_oDataToSelect = ((FENMEROComboBoxItem) this.SelectedItem).Data;
			}
			if (this.m_bLoadRequired == true)
			{
				this.m_bLoadRequired = false;
				Interlocked.Increment(ref this.m_iQueryId);
				if (bUseCurrentThread == true)
				{
					this.int_Load(this.m_iQueryId);
				}
				else
				{
					if(Thread.CurrentThread == this.m_oOwnerThread)
					{
						// The old items are cleared at once only when called from the owner
						// thread.
						this.Clear();
					}
					// The id is passed boxed; int_Load unboxes it and compares it with the live
					// counter.
					ThreadPool.QueueUserWorkItem(new WaitCallback(this.int_Load), this.m_iQueryId);
				}
			}
			else
			{
				if (this.m_oDataToSelect is String)
				{
					this.SelectItem((String) this.m_oDataToSelect);
				}
				else
				{
					this.SelectData(this.m_oDataToSelect);
				}

				// If the target was not found, the first item is selected instead, for example the
				// blank entry when AddBlank is set.
				if (this.Items.Count > 0 && this.SelectedItem == null && this.m_oDataToSelect != null)
				{
					this.SelectedIndex = 0;
				}
			}
		}

		private void int_Load(object oId)
		{
			int iId = (int) oId;
			if (iId == this.m_iQueryId)
			{
				this.m_bLoading = true;
				try
				{
					lock(this.m_oItemQueue)
					{
						if (this.m_bClearOnReload)
						{
							if (Thread.CurrentThread == this.m_oOwnerThread)
							{
								this.Items.Clear();
							}
							this.m_oItemQueue.Clear();
						}
						if (this.m_bAddBlank == true)
						{
							// Both the blank item and the "New" item carry data 0, so
							// SelectData(0) matches the blank item first when both exist.
							this.AddItem(new FENMEROComboBoxItem("", 0), false);
						}
						if (this.m_oTable != null)
						{
							string sField = null;
							object sValue = null;
							if (this.m_oFilters != null && this.m_oFilters.Count > 0)
							{
								// Only the first filter is passed to Find to narrow the scan; the
								// others are checked on each row below. With no filters, Find
								// receives null for both field and value.
								FilterDefinition oFilter = (FilterDefinition) this.m_oFilters[0];
								sField = oFilter.Field;
								sValue = oFilter.Value;
							}

							CachedRecord oRow = this.m_oTable.Find(sField, sValue);
							// The loop also stops as soon as a newer Load has taken a new query
							// id.
							while (oRow != null && iId == this.m_iQueryId)
							{
								bool bAdd = true;
								if (this.m_oFilters != null && this.m_oFilters.Count > 1)
								{
									for (int iLoop = 1; iLoop < this.m_oFilters.Count; iLoop++)
									{
										FilterDefinition oFilter = (FilterDefinition) this.m_oFilters[iLoop];
										// Row values are compared as strings, so a numeric value
										// of 5 matches a filter added with 5 or with "5".
										if (oRow[oFilter.Field].ToString() != oFilter.Value)
										{
											bAdd = false;
											break;
										}
									}
								}

								if (bAdd)
								{
									this.AddItem(new FENMEROComboBoxItem(oRow[this.m_sListField].ToString(), oRow[this.m_sDataField]), false);
								}
								// The search continues from the table's current Row, the position
								// left by the previous Find.
								oRow = this.m_oTable.Find(sField, sValue, this.m_oTable.Row);
							}
						}
						if (this.m_bAddNew == true && iId == this.m_iQueryId)
						{
							this.AddItem(new FENMEROComboBoxItem("New", 0), false);
						}
					}
					if (iId == this.m_iQueryId)
					{
						// A null item adds nothing; it only forces the queued items to be inserted
						// on the owner thread now.
						this.AddItem(null, true);
					}
				}
				finally
				{
					// Only the newest fill restores the selection and clears Loading; a superseded
					// fill leaves both to the newer one.
					if (iId == this.m_iQueryId)
					{
						if (this.m_oDataToSelect is String)
						{
							this.SelectItem((String) this.m_oDataToSelect);
						}
						else
						{
							this.SelectData(this.m_oDataToSelect);
						}

						if (this.Items.Count > 0 && this.SelectedItem == null && this.m_oDataToSelect != null)
						{
							this.SelectedIndex = 0;
						}

						this.m_bLoading = false;
					}
				}
			}
		}

	}

}
