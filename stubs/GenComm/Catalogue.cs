// Stand-in for the GenComm web service: the wine catalogue behind PerformComm (merge of uploaded
// rows, new ids for rows created on the handheld, tables newer than the client's versions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace GenCommStub
{
	/// <summary>
	/// The data file: a &lt;Catalogue&gt; with one &lt;Table name number version schema_version&gt; per
	/// table (its &lt;col name type&gt; schema, id first, then its &lt;row&gt; elements) and one
	/// &lt;Cellar user&gt; per user that uploaded a cellar.
	/// </summary>
	public class Catalogue
	{
		// ids from here up are created on the handheld and replaced by the service
		private const long iFirstUserId = 2000000000;
		private const string sDateFormat = "dd MMM yyyy HH:mm:ss";

		private XmlDocument m_oDoc;
		private string m_sPath;

		public Catalogue(string sPath)
		{
			m_sPath = sPath;
			m_oDoc = new XmlDocument();
			m_oDoc.Load(sPath);
		} //Catalogue

		public string PerformComm(string sUserId, XmlElement oRequest, out string sLog)
		{
			StringBuilder oLog = new StringBuilder("in:");
			XmlDocument oAnswer = new XmlDocument();
			XmlElement oRoot = oAnswer.CreateElement("HandiWine");
			oAnswer.AppendChild(oRoot);

			// collect the uploaded tables, uncompressing those marked zip on the root
			List<XmlElement> oUploads = new List<XmlElement>();
			foreach (XmlNode oNode in oRequest.ChildNodes)
			{
				XmlElement oUpload = oNode as XmlElement;
				if (oUpload == null)
					continue;
				if (oRequest.GetAttribute(oUpload.LocalName).IndexOf("zip") >= 0)
					ZipControl.XmlZip.UncompressNode(oUpload);
				oUploads.Add(oUpload);
				oLog.Append(" " + oUpload.LocalName + "(" + Rows(oUpload).Count + ")");
			}
			if (oUploads.Count == 0)
				oLog.Append(" nothing");

			// give rows created on the handheld new ids, grouped by table for DeleteTableIds
			Dictionary<string, Dictionary<string, string>> oNewIds = new Dictionary<string, Dictionary<string, string>>();
			XmlElement oIdUpdates = oAnswer.CreateElement("IdUpdates");
			foreach (XmlElement oUpload in oUploads)
			{
				XmlElement oTable = FindTable(oUpload.LocalName);
				if (oTable == null)
					continue;
				long iNext = NextId(oTable);
				foreach (XmlElement oRow in Rows(oUpload))
				{
					long iId;
					string sOldId = oRow.GetAttribute("id");
					if (!Int64.TryParse(sOldId, NumberStyles.Integer, CultureInfo.InvariantCulture, out iId) || iId < iFirstUserId)
						continue;
					string sNewId = (iNext++).ToString(CultureInfo.InvariantCulture);
					if (!oNewIds.ContainsKey(oTable.GetAttribute("name")))
						oNewIds[oTable.GetAttribute("name")] = new Dictionary<string, string>();
					oNewIds[oTable.GetAttribute("name")][iId.ToString(CultureInfo.InvariantCulture)] = sNewId;
					oRow.SetAttribute("id", sNewId);

					XmlElement oUpdate = oAnswer.CreateElement("row");
					oUpdate.SetAttribute("id", sOldId);
					oUpdate.SetAttribute("table", oTable.GetAttribute("name"));
					oUpdate.SetAttribute("new_id", sNewId);
					oIdUpdates.AppendChild(oUpdate);
				}
			}

			// rewrite references to those rows ("id_" + lower-case table name) in all uploaded rows
			foreach (XmlElement oUpload in oUploads)
			{
				foreach (XmlElement oRow in Rows(oUpload))
				{
					foreach (KeyValuePair<string, Dictionary<string, string>> oPair in oNewIds)
					{
						XmlAttribute oRef = oRow.GetAttributeNode("id_" + oPair.Key.ToLower());
						long iRef;
						if (oRef != null && Int64.TryParse(oRef.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out iRef)
							&& oPair.Value.ContainsKey(iRef.ToString(CultureInfo.InvariantCulture)))
						{
							oRef.Value = oPair.Value[iRef.ToString(CultureInfo.InvariantCulture)];
						}
					}
				}
			}

			// merge; a table's version rises only when its rows really change
			foreach (XmlElement oUpload in oUploads)
			{
				if (oUpload.LocalName == "Cellar")
				{
					MergeCellar(sUserId, oUpload);
					continue;
				}
				XmlElement oTable = FindTable(oUpload.LocalName);
				if (oTable == null)
					continue;
				bool bChanged = false;
				foreach (XmlElement oRow in Rows(oUpload))
				{
					if (MergeRow(oTable, oRow))
						bChanged = true;
				}
				if (bChanged)
					oTable.SetAttribute("version", (Int32.Parse(oTable.GetAttribute("version")) + 1).ToString());
			}

			// id updates come first: the client moves cellar, reviews and bookmarks to the new
			// wine ids and deletes the old rows, then the tables below bring the rows back
			oLog.Append(" | out:");
			if (oIdUpdates.HasChildNodes)
			{
				oRoot.AppendChild(oIdUpdates);
				oLog.Append(" IdUpdates(" + oIdUpdates.ChildNodes.Count + ")");
			}

			// each table whose version differs from the one the client stored
			foreach (XmlElement oTable in m_oDoc.DocumentElement.SelectNodes("Table"))
			{
				string sName = oTable.GetAttribute("name");
				string sNumber = oTable.GetAttribute("number");
				string sVersion = oTable.GetAttribute("version");
				string sSchemaVersion = oTable.GetAttribute("schema_version");
				if (oRequest.GetAttribute("TB" + sNumber) == sVersion)
					continue;

				XmlElement oSend = oAnswer.CreateElement(sName);
				// attributes on the table element are the schema: the client drops and creates it
				bool bSchema = oRequest.GetAttribute("TS" + sNumber) != sSchemaVersion;
				if (bSchema)
				{
					foreach (XmlElement oCol in oTable.SelectNodes("col"))
						oSend.SetAttribute(oCol.GetAttribute("name"), oCol.GetAttribute("type"));
				}
				foreach (XmlElement oRow in Rows(oTable))
					oSend.AppendChild(oAnswer.ImportNode(oRow, true));
				ZipControl.XmlZip.CompressNode(oSend);
				oRoot.AppendChild(oSend);

				oRoot.SetAttribute("TB" + sNumber, sVersion);
				oRoot.SetAttribute("TS" + sNumber, sSchemaVersion);
				oRoot.SetAttribute(sName, "zip");
				oLog.Append(" " + sName + "(v" + sVersion + (bSchema ? ", schema" : "") + ")");
			}

			// save the store after each call, indented with tabs like the file it came from
			XmlWriterSettings oSettings = new XmlWriterSettings();
			oSettings.Indent = true;
			oSettings.IndentChars = "\t";
			oSettings.OmitXmlDeclaration = true;
			oSettings.Encoding = new UTF8Encoding(false);
			using (XmlWriter oWriter = XmlWriter.Create(m_sPath, oSettings))
			{
				m_oDoc.Save(oWriter);
			}

			// nothing newer and no id updates: an empty string, the client reports "Complete"
			if (!oRoot.HasChildNodes)
			{
				oLog.Append(" nothing (Complete)");
				sLog = oLog.ToString();
				return "";
			}
			sLog = oLog.ToString();
			return oRoot.OuterXml;
		} //PerformComm

		private XmlElement FindTable(string sName)
		{
			foreach (XmlElement oTable in m_oDoc.DocumentElement.SelectNodes("Table"))
			{
				if (oTable.GetAttribute("name") == sName)
					return oTable;
			}
			return null;
		} //FindTable

		private static List<XmlElement> Rows(XmlElement oParent)
		{
			List<XmlElement> oRows = new List<XmlElement>();
			foreach (XmlNode oNode in oParent.ChildNodes)
			{
				if (oNode is XmlElement && oNode.LocalName == "row")
					oRows.Add((XmlElement) oNode);
			}
			return oRows;
		} //Rows

		private static XmlElement FindRow(XmlElement oParent, string sId)
		{
			foreach (XmlElement oRow in Rows(oParent))
			{
				if (oRow.GetAttribute("id") == sId)
					return oRow;
			}
			return null;
		} //FindRow

		private static long NextId(XmlElement oTable)
		{
			long iMax = 0;
			foreach (XmlElement oRow in Rows(oTable))
			{
				long iId;
				if (Int64.TryParse(oRow.GetAttribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iId)
					&& iId < iFirstUserId && iId > iMax)
				{
					iMax = iId;
				}
			}
			return iMax + 1;
		} //NextId

		private bool MergeRow(XmlElement oTable, XmlElement oUpload)
		{
			// the row as the store keeps it: the schema's columns, values in one text form
			XmlElement oNew = m_oDoc.CreateElement("row");
			foreach (XmlElement oCol in oTable.SelectNodes("col"))
			{
				string sName = oCol.GetAttribute("name");
				XmlAttribute oValue = oUpload.GetAttributeNode(sName);
				if (oValue == null)
					continue;
				string sValue = NormalValue(oCol.GetAttribute("type"), oValue.Value);
				if (sValue != null)
					oNew.SetAttribute(sName, sValue);
			}
			string sId = oNew.GetAttribute("id");
			if (sId == "")
				return false;

			// a new row, or one that differs in some value, changes the table
			XmlElement oOld = FindRow(oTable, sId);
			if (oOld == null)
			{
				oTable.AppendChild(oNew);
				return true;
			}
			bool bSame = oOld.Attributes.Count == oNew.Attributes.Count;
			foreach (XmlAttribute oAtt in oNew.Attributes)
			{
				if (!oOld.HasAttribute(oAtt.Name) || oOld.GetAttribute(oAtt.Name) != oAtt.Value)
					bSame = false;
			}
			if (bSame)
				return false;
			oTable.ReplaceChild(oNew, oOld);
			return true;
		} //MergeRow

		private void MergeCellar(string sUserId, XmlElement oUpload)
		{
			// one cellar per user, kept by id and never sent back
			XmlElement oCellar = null;
			foreach (XmlElement oFound in m_oDoc.DocumentElement.SelectNodes("Cellar"))
			{
				if (oFound.GetAttribute("user") == sUserId)
					oCellar = oFound;
			}
			if (oCellar == null)
			{
				oCellar = m_oDoc.CreateElement("Cellar");
				oCellar.SetAttribute("user", sUserId);
				m_oDoc.DocumentElement.AppendChild(oCellar);
			}
			foreach (XmlElement oRow in Rows(oUpload))
			{
				string sId = oRow.GetAttribute("id");
				if (sId == "")
					continue;
				XmlElement oNew = (XmlElement) m_oDoc.ImportNode(oRow, false);
				XmlElement oOld = FindRow(oCellar, sId);
				if (oOld == null)
					oCellar.AppendChild(oNew);
				else
					oCellar.ReplaceChild(oNew, oOld);
			}
		} //MergeCellar

		private static string NormalValue(string sType, string sValue)
		{
			// an empty value is a NULL, which the client leaves out
			if (sValue == "")
				return null;

			int iPos = sType.IndexOf("(");
			if (iPos >= 0)
				sType = sType.Substring(0, iPos);

			// values that do not parse are kept as they came
			CultureInfo oInvariant = CultureInfo.InvariantCulture;
			switch (sType)
			{
				case "System.Int32":
				case "System.Int64":
					long iValue;
					if (Int64.TryParse(sValue, NumberStyles.Integer, oInvariant, out iValue))
						return iValue.ToString(oInvariant);
					break;
				case "System.Decimal":
				case "System.Double":
					decimal dValue;
					if (Decimal.TryParse(sValue, NumberStyles.Float, oInvariant, out dValue)
						|| Decimal.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out dValue))
					{
						return dValue.ToString("0.00", oInvariant);
					}
					break;
				case "System.DateTime":
					DateTime oDate;
					if (DateTime.TryParseExact(sValue, sDateFormat, oInvariant, DateTimeStyles.None, out oDate)
						|| DateTime.TryParse(sValue, oInvariant, DateTimeStyles.None, out oDate)
						|| DateTime.TryParse(sValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out oDate))
					{
						return oDate.ToString(sDateFormat, oInvariant);
					}
					break;
				case "System.Boolean":
					if (sValue == "1" || String.Compare(sValue, "true", true) == 0)
						return "True";
					if (sValue == "0" || String.Compare(sValue, "false", true) == 0)
						return "False";
					break;
			}
			return sValue;
		} //NormalValue
	} //Catalogue
} //namespace GenCommStub
