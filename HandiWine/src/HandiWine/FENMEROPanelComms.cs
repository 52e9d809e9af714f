/*
 * Runs a sync session for the wine database from a panel. A button press optionally dials a RAS
 * connection, prepares a web-service proxy and sends an XML document of local rows whose p_updated
 * is at or after the last saved upload time. The service's reply is applied to the local SQL CE
 * database: tables may be dropped and rebuilt, rows inserted or updated, and ids deleted or
 * remapped. Each non-empty reply starts another round until the service returns an empty string.
 * Replies arrive on the async callback thread, so status text goes through setters that marshal
 * onto the panel's owner thread with Invoke.
 */
using System;
using System.Xml;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Data.SqlServerCe;

namespace HandiWine
{
	/// <summary>
	/// Panel holding a read-only log box, a status label and a start button; the communications
	/// state lives in the fields below and persists across button presses.
	/// </summary>
	public class FENMEROPanelComms : FENMERO.FENMEROPanel
	{
		// local variables that don't need to be reinstantiated
		private System.Windows.Forms.Label lblCommStatus;
		private System.Windows.Forms.TextBox txtMessage;
		private FENMERO.CButton btnStart;
		private Config m_oConfig;

		// local variables that will only be instantiated when they are needed
		private HandiWine.WSWebComm.GenComm m_oComm = null;
		/// <summary>
		/// Created the first time a RAS connection name is configured and kept afterwards, so a
		/// later press can see the link is already up and skip dialing.
		/// </summary>
		private System.RAS.RAS m_oRas = null;

		/// <summary>
		/// sCommStatusText and sMessageText carry a value from the property setters to the UI
		/// handlers, which may run on another thread via Invoke.
		/// </summary>
		private string sCommStatusText = "";
		private string sMessageText = "";
		/// <summary>
		/// Timestamp taken when the outgoing document is built; it is written to the WST setting
		/// only after the service call succeeds, and is emptied if any table fails to read.
		/// </summary>
		private string sLastUploadTime = "";
		/// <summary>
		/// myCommStatusText and myMessageText are the delegates handed to Invoke so that the same
		/// handler reruns on the owner thread.
		/// </summary>
		protected EventHandler myCommStatusText;
		protected EventHandler myMessageText;

		// used to indicate whether cellar is uploaded and comm is repeated
		private bool m_bFirstStartComms = false;

		/******************************
		 *
		 * Constructor
		 *
		 ******************************/

		public FENMEROPanelComms(Config oConfig, SqlCeConnection oConnection)
			: base(oConnection)
		{
			// pass on parameters
			m_oConfig = oConfig;

			// add handlers
			this.myCommStatusText = new EventHandler(this.int_CommStatusText);
			this.myMessageText = new EventHandler(this.int_MessageText);

			// initialize gui
			InitializeComponent();
		} //FENMEROPanelComms

		/******************************
		 *
		 * Controls
		 *
		 ******************************/

		protected void InitializeComponent()
		{
			// instantiate controls
			this.lblCommStatus = new System.Windows.Forms.Label();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.btnStart = new FENMERO.CButton();

			// 
			// txtMessage
			// 
			this.txtMessage.Location = new System.Drawing.Point(7, 7);
			this.txtMessage.Multiline = true;
			this.txtMessage.ReadOnly = true;
			this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtMessage.Size = new System.Drawing.Size(226, 212);
			// 
			// lblCommStatus
			// 
			this.lblCommStatus.Location = new System.Drawing.Point(7, 226);
			this.lblCommStatus.Size = new System.Drawing.Size(225, 16);
			this.lblCommStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// btnStart
			// 
			this.btnStart.BitmapName = "comm.bmp";
			// Bounds, unlike Location and Size, moves the button's picture with it.
			this.btnStart.Bounds = new System.Drawing.Rectangle(93, 244, 50, 20);
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);

			// add controls to screen
			this.Controls.Add(this.lblCommStatus);
			this.Controls.Add(this.txtMessage);
			this.Controls.Add(this.btnStart);
		} //InitializeComponent

		/// <summary>
		/// Rearranges the three controls to fit above the input panel: when bSIPState is true the
		/// log box shrinks from 207 to 125 pixels high, and the label and button move up with it.
		/// </summary>
		protected override void OnSIPStateChanged(bool bSIPState)
		{
			if (bSIPState)
			{
				this.txtMessage.Bounds = new System.Drawing.Rectangle(7, 7, 226, 125);
				this.lblCommStatus.Bounds = new System.Drawing.Rectangle(7, 132, 225, 16);
				this.btnStart.Bounds = new System.Drawing.Rectangle(91, 150, 50, 31);
			}
			else
			{
				this.txtMessage.Bounds = new System.Drawing.Rectangle(7, 7, 226, 207);
				this.lblCommStatus.Bounds = new System.Drawing.Rectangle(7, 214, 225, 16);
				this.btnStart.Bounds = new System.Drawing.Rectangle(91, 232, 50, 31);
			}
		} //OnSIPStateChange

		/******************************
		 *
		 * Communications starter
		 *
		 ******************************/

		private void btnStart_Click(object sender, System.EventArgs e)
		{
			// clear text in window
			txtMessage.Text = "";
			// Disabled here and re-enabled only when a round ends, a start fails or the setup
			// fails, so a second session cannot overlap this one.
			btnStart.Enabled = false;
			// Marks the first round of this session so the cellar upload, if enabled, happens
			// once; StartComms clears it.
			m_bFirstStartComms = true;

			// open web services object & start communications
			if(GetWebComm())
				StartComms();
			else
				btnStart.Enabled = true;
		} //btnStart_Click

		/// <summary>
		/// Returns true when the web-service proxy is ready; on any failure it logs the reason and
		/// returns false, so the caller re-enables the button.
		/// </summary>
		private bool GetWebComm()
		{
			bool gotit = false;

			try
			{
				// The WSS setting is the service URL; it and WSU, which is passed on every call,
				// must both be non-empty or nothing is attempted.
				string sURL = m_oConfig["WSS"];

				// check everything is setup
				if(sURL == "" || m_oConfig["WSU"] == "")
				{
					MessageText = "Invalid communications setup. Please use 'Options' 'Subscription Settings' to change settings or contact support@vendor.example for help.";
					return gotit;
				} //if

				// connect remotely
				string connName = m_oConfig["RAN"];
				// Dialing happens only when RAN names a connection; an empty value or "None" goes
				// straight to the web service.
				if (connName != "" && connName != "None")
				{
					MessageText = "Starting RAS " + connName;

					if (m_oRas == null)
					{
						m_oRas = new System.RAS.RAS();
					}

					System.RAS.RAS.RASCONNSTATE status = m_oRas.Status();

					// An already connected RAS link is reused without dialing again.
					if (status != System.RAS.RAS.RASCONNSTATE.RASCS_Connected)
					{
						CommStatusText = "Connecting";

						if (!m_oRas.Open(connName, m_oConfig["RAU"], m_oConfig["RAP"], m_oConfig["RAH"], 30000))
						{
							CommStatusText = "";
							MessageText = m_oRas.LastError;
							m_oRas.Close();
							return gotit;
						}

						// The status is checked again after Open; any state other than connected
						// closes the link and is reported through StatusMessage.
						status = m_oRas.Status();

						if (status != System.RAS.RAS.RASCONNSTATE.RASCS_Connected)
						{
							m_oRas.Close();
							CommStatusText = "";
							MessageText = m_oRas.StatusMessage(status);
							return gotit;
						}
					}
				}

				// create
				if(m_oComm == null)
					m_oComm = new HandiWine.WSWebComm.GenComm();
				else //on reconnect we need to recheck profile for any change in proxy settings
					m_oComm.Proxy = System.Net.WebProxy.GetDefaultProxy();

				// create url & timeout
				MessageText = "Starting comms to " + sURL;
				// The proxy is reused across presses, so the URL is reassigned only when the
				// setting has changed.
				if(m_oComm.Url != sURL)
					m_oComm.Url = sURL;

				m_oComm.Timeout = 30000;

				gotit = true;
			} //try
			catch(Exception err)
			{
				CommStatusText = "";
				MessageText = err.Message;
				// Clearing the field makes the next press construct a new proxy rather than reuse
				// this instance.
				m_oComm = null;
			}
			return gotit;
		} //GetWebComm

		/// <summary>
		/// Builds the request and starts one asynchronous call; GetDataEnd receives the reply and
		/// may call this again for the next round.
		/// </summary>
		private void StartComms()
		{
			// get comms document
			XmlDocument doc = GetCommsDocument();

			// GetCommsDocument has already read the first-round flag by this point; clearing it
			// after the document is built keeps later rounds from uploading the cellar again.
			if( m_bFirstStartComms && m_oConfig["ULC"] == "1" )
				MessageText = "Uploading Cellar & Requesting Updates";
			else
				MessageText = "Requesting Updates";
			m_bFirstStartComms = false;

			// change line text
			CommStatusText = "Communications Active";

			// start comms
			AsyncCallback cb = new AsyncCallback(this.GetDataEnd);
			try 
			{
				 // The proxy is passed as the async state object, while GetDataEnd ends the call
				 // through the m_oComm field itself.
				 m_oComm.BeginPerformComm("HandiWine", "YOUR_APP_ID", m_oConfig["WSU"], doc, cb, m_oComm);
			}
			catch(Exception err)
			{
				// A failure to start means no callback will come, so the button is re-enabled
				// here.
				CommStatusText = "";
				MessageText = err.Message;
				btnStart.Enabled = true;
			}
		} //StartComms

		/// <summary>
		/// Callback for BeginPerformComm, running on whatever thread the proxy completes on. A true
		/// result saves the upload time and applies the reply. A non-empty reply that applies
		/// without error starts another round and leaves the button disabled.
		/// </summary>
		private void GetDataEnd(IAsyncResult ar)
		{
			bool bEnd = true;
			string sResult = null;
			
			CommStatusText = "";

			try
			{
				object objResult;

				// get the result
				if(m_oComm.EndPerformComm(ar, out objResult))
				{
					// The time is saved as soon as the call succeeds, before the reply is applied;
					// an empty value, set when a table read failed, leaves WST as it was.
					if(sLastUploadTime != "")
						m_oConfig["WST"] = sLastUploadTime;

					sResult = Convert.ToString(objResult);

					// An empty reply ends the session with "Complete"; any other reply is parsed
					// as XML by ProcessHostData, and any exception there is logged below and ends
					// the session.
					if(sResult != "")
					{
						// process returned data
						if(ProcessHostData(sResult))
						{
							// start comms again
							StartComms();
							bEnd = false;
						}
					}
					else
					{
						MessageText = "Complete";
					}
				}
				else
				{
					// On a false result the out value is shown as the error text.
					MessageText = Convert.ToString(objResult);
				}
			}
			catch(Exception err)
			{
				MessageText = err.Message;
			}

			// reset commbutton; a round that failed to start has already reset it
			if(bEnd)
				btnStart.Enabled = true;
		} //GetDataEnd

		/// <summary>
		/// Builds the request: a HandiWine root whose attributes carry the stored table versions,
		/// followed by one child element per table that has matching rows.
		/// </summary>
		private XmlDocument GetCommsDocument()
		{
			// create a document
			XmlDocument oDoc = new XmlDocument();
			XmlElement oRootNode = oDoc.CreateElement("HandiWine");
			oDoc.AppendChild(oRootNode);

			// set upload date
			sLastUploadTime = String.Format("{0:dd MMM yyyy HH:mm:ss}", DateTime.Now);
			string sUploadDate = m_oConfig["WST"];

			// write versions into document
			string tableVersion;
			// Version keys are probed as TB0..TB99 and TS0..TS99, and only those with a non-empty
			// setting become root attributes; for example, a stored TB3 of "12" gives TB3="12".
			for (int i = 0; i < 100; i++) 
			{
				tableVersion = m_oConfig["TB" + i.ToString()];
				if (tableVersion != "") 
				{
					XmlAttribute oNodeAtt = oDoc.CreateAttribute("TB" + i.ToString());
					oNodeAtt.InnerText = tableVersion;
					oRootNode.Attributes.Append(oNodeAtt);
				}
				tableVersion = m_oConfig["TS" + i.ToString()];
				if (tableVersion != "") 
				{
					XmlAttribute oNodeAtt = oDoc.CreateAttribute("TS" + i.ToString());
					oNodeAtt.InnerText = tableVersion;
					oRootNode.Attributes.Append(oNodeAtt);
				}
			}

			// write each table
			GetTableData(oDoc, "Wine", sUploadDate);
			GetTableData(oDoc, "Reviews", sUploadDate);
			GetTableData(oDoc, "Winery", sUploadDate);
			GetTableData(oDoc, "Brand", sUploadDate);
			GetTableData(oDoc, "Country", sUploadDate);
			GetTableData(oDoc, "Region", sUploadDate);
			GetTableData(oDoc, "Variety", sUploadDate);

			// check for upload of cellar
			if( m_bFirstStartComms && m_oConfig["ULC"] == "1" )
			{
				MessageText = "Preparing Cellar";
 				// An empty date makes GetTableData fall back to its fixed date, so the cellar is
 				// sent without the upload-time filter.
 				GetTableData(oDoc, "Cellar", "");
			}

			return oDoc;
		} //GetCommsDocument

		/// <summary>
		/// Appends sTableName's rows with p_updated on or after sUploadDate as "row" elements, one
		/// attribute per non-null column. It then compresses the table element and marks it on the
		/// root.
		/// </summary>
		private void GetTableData(XmlDocument oDoc, string sTableName, string sUploadDate)
		{
			XmlElement oTableNode = oDoc.CreateElement(sTableName);

			// build sql
			string sSQL = "SELECT * FROM " + sTableName + " WHERE p_updated >= '";
			// Without a saved date the filter uses the literal 1 Jan 2004.
			if(sUploadDate != "")
				sSQL += sUploadDate;
			else
				sSQL += "1 Jan 2004";
			sSQL += "'";

			// create command
			SqlCeCommand oCommand = this.m_oConnection.CreateCommand();
			oCommand.CommandText = sSQL;

			// create reader
			SqlCeDataReader oReader = null;
			try
			{
				oReader = oCommand.ExecuteReader();
				while(oReader.Read())
				{
					// create a row element for the record
					XmlElement oRecordNode = oDoc.CreateElement("row");

					// treat each field as an attribute
					for (int i = 0; i < oReader.FieldCount; i++)
					{
						// Null columns are left out rather than sent as empty attributes.
						if (oReader.IsDBNull(i) == false)
						{
							XmlAttribute oNodeAtt = oDoc.CreateAttribute(oReader.GetName(i));
							object oVal = oReader.GetValue(i);
							if (oVal is DateTime)
							{
								// Dates use the same dd MMM yyyy HH:mm:ss pattern as the upload
								// time.
								oNodeAtt.InnerText = String.Format(@"{0:dd MMM yyyy HH:mm:ss}", oVal);
							}
							else
							{
								oNodeAtt.InnerText = Convert.ToString(oVal);
							}
							oRecordNode.Attributes.Append(oNodeAtt);
						}
					}

					// append record to result set
					if (oRecordNode.Attributes.Count > 0)
					{
						// Only rows with at least one non-null column are added.
						oTableNode.AppendChild(oRecordNode);
					}
				}
			}
			catch (Exception) 
			{
				// the table's changes are not sent, so the upload time must not advance
				sLastUploadTime = "";
			}
			finally 
			{
				// The reader and command are released even when the read fails.
				if (oReader != null) 
				{
					oReader.Close();
					oReader.Dispose();
				}
				oCommand.Dispose();
			}

			// append table to document
			if(oTableNode.ChildNodes.Count > 0)
			{
				// zip up any large nodes
				ZipControl.XmlZip.CompressNode(oTableNode);

				// append to document
				oDoc.DocumentElement.AppendChild(oTableNode);

				// ensure attribute is present on the document
				XmlAttribute oRootNodeAtt = oDoc.DocumentElement.Attributes[oTableNode.Name];
				// The root attribute named after the table is set to "zip" whether or not it
				// existed; this is the same marker UncompressNodes checks on replies.
				if (oRootNodeAtt == null) 
				{
					oRootNodeAtt = oDoc.CreateAttribute(oTableNode.Name);
					oDoc.DocumentElement.Attributes.Append(oRootNodeAtt);
				}
				oRootNodeAtt.InnerText = "zip";
			}
		} //GetTableData

		/// <summary>
		/// Applies a reply: it decompresses marked tables, handles each root child in document
		/// order raising DBChanged after each, and finally stores root attributes as settings.
		/// Errors are not caught here, so GetDataEnd logs them and the session ends. Without an
		/// exception the result is always true.
		/// </summary>
		private bool ProcessHostData(string sData)
		{
			// create a document
			XmlDocument oDoc = new XmlDocument();
			oDoc.LoadXml(sData);

			// uncompress
			MessageText = "Extracting Updates";
			UncompressNodes(oDoc);

			// update each table in turn
			XmlElement oTableNode;
			for (int i = 0; i < oDoc.DocumentElement.ChildNodes.Count; i++) 
			{
				// Every child of the root is cast to XmlElement and treated as a table.
				oTableNode = (XmlElement) oDoc.DocumentElement.ChildNodes[i];
				// IdUpdates holds deletions and id changes rather than table rows; its DBChanged
				// event carries null instead of a table name.
				if (oTableNode.Name == "IdUpdates") 
				{
					MessageText = "Performing Checks";
					DeleteTableIds(oTableNode);
					FENMERO.FENMEROPanel.m_oEventSync.RaiseEvent("DBChanged", this, null);
				} 
				else 
				{
					MessageText = "Processing " + oTableNode.Name;
					// Attributes on a table element describe its columns, and their presence means
					// the table is rebuilt before its rows are applied.
					if (oTableNode.Attributes.Count > 0)
					{
						UpdateTableSchema(oTableNode);
					}

					UpdateTableData(oTableNode);
					
					FENMERO.FENMEROPanel.m_oEventSync.RaiseEvent("DBChanged", this, oTableNode.Name);
				}
			} //for

			// save the table update times
			foreach (XmlAttribute oAttribute in oDoc.DocumentElement.Attributes) 
			{
				// Every root attribute starting with "T" is saved as a config option,
				// including the "zip" table markers. This runs once all tables are applied, so a
				// table that fails to apply is requested again.
				if (oAttribute.Name.Substring(0, 1) == "T")
				{
					m_oConfig.Option(oAttribute.Name, oAttribute.InnerText);
				}
			} //foreach

			return true;
		}  //ProcessHostData

		/// <summary>
		/// Replaces the table with one built from the element's attributes; each attribute names a
		/// column, and its text is a type string for GetColType.
		/// </summary>
		private void UpdateTableSchema(XmlElement oTable)
		{
			// try and drop the table
			SqlCeCommand oStatement = this.m_oConnection.CreateCommand();
			// Dropping a table that does not exist raises an error, which is only logged through
			// DebugMessage so that creation still runs.
			try
			{
				oStatement.CommandText = "DROP TABLE " + QuoteName(oTable.Name);
				oStatement.ExecuteNonQuery();
			}
			catch (SqlCeException oErr)
			{
				DebugMessage(oStatement.CommandText + " : " + oErr.Message + " : " + oErr.ToString());
			} 
			catch (Exception oErr) 
			{
				DebugMessage(oStatement.CommandText + " : " + oErr.Message + " : " + oErr.ToString());
			}

			// then create it
			try 
			{
				bool bPrimaryIndex = false;
				string sSep = "", sSQL = "CREATE TABLE " + QuoteName(oTable.Name) + "(";
				foreach (XmlNode oCol in oTable.Attributes) 
				{
					sSQL += sSep + QuoteName(oCol.Name) + " " + GetColType(oCol.InnerText);
					// The id column is made NOT NULL and triggers a unique index, so
					// UpdateTableData's lookup by id matches at most one row.
					if (oCol.Name == "id")
					{
						sSQL += " NOT NULL";
						bPrimaryIndex = true;
					}
					sSep = ",";
				}
				sSQL += ")";
				oStatement.CommandText = sSQL;
				oStatement.ExecuteNonQuery();

				// add a unique index
				if (bPrimaryIndex) 
				{
					// The index takes the table's own name.
					sSQL = "CREATE UNIQUE INDEX " + QuoteName(oTable.Name) + " ON " + QuoteName(oTable.Name) + "(id)";
					oStatement.CommandText = sSQL;
					oStatement.ExecuteNonQuery();
				}
			}
			catch (SqlCeException oErr) 
			{
				// A failed create is shown in the log but not rethrown, so ProcessHostData still
				// goes on to apply the rows.
				MessageText = oErr.Message;
			} 
			catch (Exception oErr) 
			{
				MessageText = oErr.Message;
			}

			oStatement.Dispose();
		} //UpdateTableSchema

		/// <summary>
		/// Upserts each row element: a COUNT query looks up the id, then INSERT runs when no row
		/// exists and UPDATE otherwise.
		/// </summary>
		private void UpdateTableData(XmlElement oTable)
		{
			XmlElement oRecord;

			// insert/update records
			string sTable = QuoteName(oTable.Name);
			SqlCeCommand oStatement = this.m_oConnection.CreateCommand();
			SqlCeCommand oCount = this.m_oConnection.CreateCommand();
			oCount.CommandText = "SELECT COUNT(*) FROM " + sTable + " WHERE id = @id";
			for (int i = 0; i < oTable.ChildNodes.Count; i++) 
			{
				oRecord = (XmlElement) oTable.ChildNodes[i];
				oStatement.Parameters.Clear();
					
				// build sql
				string sSep1 = "", sSep2 = "", sSQL1 = "UPDATE " + sTable + " SET ";
				String sFieldName = "", sFieldValue = "", sKeyValue = "", sKeyParam = "", sSQL2 = "";
				int iParam = 0;
				// One pass builds both statements with shared parameters. For id="5" name="X"
				// note="" it yields INSERT INTO [T]([id],[name],[note]) VALUES(@p0,@p1,NULL) and
				// UPDATE [T] SET [name]=@p1,[note]=NULL WHERE id = @p0. Empty text becomes a
				// literal NULL, and its number, here @p2, goes unused.
				foreach (XmlNode oCol in oRecord.Attributes) 
				{
					string sColName = QuoteName(oCol.Name);
					string sParam = "@p" + iParam.ToString();
					iParam++;
					if (oCol.Name == "id") 
					{
						sKeyValue = oCol.InnerText;
						sKeyParam = sParam;
						oStatement.Parameters.Add(new SqlCeParameter(sParam, sKeyValue));
						sFieldValue = sParam;
					} 
					else 
					{
						if (oCol.InnerText == "") 
						{
							sFieldValue = "NULL";
						} 
						else 
						{
							oStatement.Parameters.Add(new SqlCeParameter(sParam, oCol.InnerText));
							sFieldValue = sParam;
						}
						sSQL1 += sSep2 + sColName + "=" + sFieldValue;
						sSep2 = ",";
					}
					sFieldName += sSep1 + sColName;
					sSQL2 += sSep1 + sFieldValue;
					sSep1 = ",";
				}
				// A row with no id attribute, or an empty one, is skipped.
				if (sKeyValue != "") 
				{
					oCount.Parameters.Clear();
					oCount.Parameters.Add(new SqlCeParameter("@id", sKeyValue));
					int iRecordCount = Convert.ToInt32(oCount.ExecuteScalar());

					if (iRecordCount == 0) 
					{
						oStatement.CommandText ="INSERT INTO " + sTable + "(" + sFieldName + ") VALUES(" + sSQL2 + ")";				
					} 
					else 
					{
						oStatement.CommandText = sSQL1 + " WHERE id = " + sKeyParam;
					}

					// Errors from this statement are not caught here and stop processing of the
					// whole reply.
					oStatement.ExecuteNonQuery();
				}
			}
			oCount.Dispose();
			oStatement.Dispose();
		} //UpdateTableData

		private void DeleteTableIds(XmlElement oTable)
		{
			SqlCeCommand oStatement = this.m_oConnection.CreateCommand();
			SqlCeCommand oDelete = this.m_oConnection.CreateCommand();
			string sBatchTable = "";
			string sSep = "";
			string sIdParams = "";
			// need to update any existing bookmarks where wine is removed
			foreach (XmlElement oRecord in oTable.ChildNodes) 
			{
				String sId = oRecord.Attributes["id"].InnerText;
				String table = oRecord.Attributes["table"].InnerText;
				// Rows for one table that are not adjacent end up in separate batches.
				if (sBatchTable != table) 
				{
					if (sBatchTable != "" && sIdParams != "") 
					{
						sSep = "";
						oDelete.CommandText = "DELETE FROM " + QuoteName(sBatchTable) + " WHERE id IN (" + sIdParams + ")";
						try
						{
							oDelete.ExecuteNonQuery();
						}
						catch(Exception err)
						{
							DebugMessage(oDelete.CommandText + " : " + err.Message + " : " + err.ToString());	
						}
						// Clearing the parameters restarts the numbering at @id0 for the next
						// batch.
						oDelete.Parameters.Clear();
						sIdParams = "";
					}
					sBatchTable = table;
				}
				else
				{
					// The separator stays empty for the first id of a batch and becomes a comma
					// for the rest.
					sSep = ",";
				}
				// a replaced wine moves its cellar, reviews and bookmarks to the new id
				if (sBatchTable.ToUpper() == "WINE" && oRecord.Attributes["new_id"] != null) 
				{
					oStatement.Parameters.Clear();
					oStatement.Parameters.Add(new SqlCeParameter("@new_id", oRecord.Attributes["new_id"].InnerText));
					oStatement.Parameters.Add(new SqlCeParameter("@old_id", sId));
					oStatement.CommandText = "UPDATE Cellar SET id_wine = @new_id WHERE id_wine = @old_id";
					try
					{
						oStatement.ExecuteNonQuery();
					}
					catch(Exception err)
					{
						DebugMessage(oStatement.CommandText + " : " + err.Message + " : " + err.ToString());	
					}
					oStatement.CommandText = "UPDATE Reviews SET id_wine = @new_id WHERE id_wine = @old_id";
					try
					{
						oStatement.ExecuteNonQuery();
					}
					catch(Exception err)
					{
						DebugMessage(oStatement.CommandText + " : " + err.Message + " : " + err.ToString());	
					}
					oStatement.CommandText = "UPDATE Bookmarks SET id = @new_id WHERE id = @old_id";
					try
					{
						oStatement.ExecuteNonQuery();
					}
					catch(Exception err)
					{
						DebugMessage(oStatement.CommandText + " : " + err.Message + " : " + err.ToString());	
					}
				}
				// Names follow the parameter count, so each id in a batch gets a distinct name.
				string sParam = "@id" + oDelete.Parameters.Count.ToString();
				oDelete.Parameters.Add(new SqlCeParameter(sParam, sId));
				sIdParams = sIdParams + sSep + sParam;
			} //for

			// final delete
			if (sBatchTable != "" && sIdParams != "") 
			{
				sSep = "";
				// The last batch is never followed by a change of table, so it is flushed after
				// the loop.
				oDelete.CommandText = "DELETE FROM " + QuoteName(sBatchTable) + " WHERE id IN (" + sIdParams + ")";
				try
				{
					oDelete.ExecuteScalar();
				}
				catch(Exception err)
				{
					DebugMessage(oDelete.CommandText + " : " + err.Message + " : " + err.ToString());	
				}
			}
			oDelete.Dispose();
			oStatement.Dispose();
		} //DeleteTableIds

		/// <summary>
		/// Wraps a name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]".
		/// </summary>
		private static string QuoteName(string sName)
		{
			return "[" + sName.Replace("]", "]]") + "]";
		} //QuoteName

		/// <summary>
		/// Maps a type string of the form System.Type(size) to a SQL CE column type.
		/// "System.String(50)" gives NVARCHAR(50), a string size over 255 gives NTEXT, and
		/// "System.Decimal(10)" gives NUMERIC(10,2). A type outside the cases yields an empty
		/// string.
		/// </summary>
		private string GetColType(string sColDef)
		{
			// split type and size
			int iPos = sColDef.IndexOf("(");
			// The type is the text between the "System." prefix and the opening parenthesis; the
			// size is the text after that parenthesis, minus the final character.
			string sType = sColDef.Substring("System.".Length, iPos - "System.".Length);
			string sSize = sColDef.Substring(iPos + 1, sColDef.Length - iPos - 2);

			// generate a col type
			string sColType = "";
			switch (sType) 
			{
				case "String" :
					if (Convert.ToInt64(sSize) > 255) 
					{
						sColType = "NTEXT";
					} 
					else 
					{
						sColType = "NVARCHAR(" + Convert.ToInt64(sSize).ToString() + ")";
					}
					break;
				case "Int32" :
				case "Int64" :
					sColType = "INT";
					break;
				case "Double" :
				case "Decimal" :
					sColType = "NUMERIC(" + Convert.ToInt64(sSize).ToString() + ",2)";
					break;
				case "DateTime" :
					sColType = "DATETIME";
					break;
				case "Boolean" :
					sColType = "BIT";
					break;
			}
			return sColType;
		} //GetColType

		/// <summary>
		/// Decompresses in place each root child whose same-named root attribute contains "zip",
		/// the marker GetTableData writes; it must run before the tables are read.
		/// </summary>
		private void UncompressNodes(XmlDocument oDoc) 
		{
			for (int i = 0; i < oDoc.DocumentElement.ChildNodes.Count; i++) 
			{
				XmlElement oTable = (XmlElement) oDoc.DocumentElement.ChildNodes[i];
				XmlAttribute oRootNodeAtt = oDoc.DocumentElement.Attributes[oTable.Name];
				if (oRootNodeAtt != null) 
				{
					if (oRootNodeAtt.InnerText.IndexOf("zip") >= 0) 
					{
						ZipControl.XmlZip.UncompressNode(oTable);
					}
				}
			}
		} //UncompressNodes

		/******************************
		 *
		 * Control methods
		 *
		 ******************************/

		private void int_CommStatusText(object sender, System.EventArgs e)
		{
			// Called directly from the setter; off the owner thread, Invoke reruns this handler on
			// the owner thread, where the first branch sets the label.
			if(Thread.CurrentThread == m_oOwnerThread)
				lblCommStatus.Text = sCommStatusText;
			else
				lblCommStatus.Invoke(myCommStatusText);
		} //int_CommStatusText

		/// <summary>
		/// Write-only; each assignment stores the value in sCommStatusText, then updates the label
		/// on the owner thread.
		/// </summary>
		string CommStatusText
		{
			set
			{
				sCommStatusText = value;
				int_CommStatusText(this, null);
			}
		} //CommStatusText

		private void int_MessageText(object sender, System.EventArgs e)
		{
			if(Thread.CurrentThread == m_oOwnerThread)
			{
				// The log is append-only: the old length marks where the new line starts, and the
				// caret is placed there and scrolled into view so the latest message shows.
				int len = this.txtMessage.TextLength;
				this.txtMessage.Text = this.txtMessage.Text + sMessageText + "\r\n";
				this.txtMessage.SelectionStart = len;
				this.txtMessage.ScrollToCaret();
			}
			else
				txtMessage.Invoke(myMessageText);
		} //int_MessageText

		/// <summary>
		/// Write-only; each assignment appends one line to the log, so a repeated value is logged
		/// again.
		/// </summary>
		string MessageText
		{
			set
			{
				sMessageText = value;
				int_MessageText(this, null);
			}
		} //MessageText
	} //FENMEROPanelComms
} //namespace HandiWine
