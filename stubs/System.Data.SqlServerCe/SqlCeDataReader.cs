// Stand-in for SQL Server CE: the data reader of System.Data.SqlServerCe over Mono.Data.Sqlite.
// Values come back as the declared column type gives them; the translated INT IDENTITY column
// (declared INTEGER) comes back Int32 like the program's other INT columns.
using System;
using System.Data;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public class SqlCeDataReader : IDisposable
	{
		private SqlCeConnection		m_oConnection;
		private SqliteCommand		m_oCommand;
		private SqliteDataReader	m_oReader;

		internal SqlCeDataReader(SqlCeConnection oConnection, SqliteCommand oCommand, SqliteDataReader oReader)
		{
			m_oConnection = oConnection;
			m_oCommand = oCommand;
			m_oReader = oReader;
		}

		public int FieldCount
		{
			get { return m_oConnection.Run(delegate { return m_oReader.FieldCount; }); }
		}

		public object this[int iField]
		{
			get { return GetValue(iField); }
		}

		public object this[string sName]
		{
			get { return GetValue(m_oConnection.Run(delegate { return m_oReader.GetOrdinal(sName); })); }
		}

		public bool Read()
		{
			return m_oConnection.Run(delegate { return m_oReader.Read(); });
		}

		public string GetName(int iField)
		{
			return m_oConnection.Run(delegate { return m_oReader.GetName(iField); });
		}

		public bool IsDBNull(int iField)
		{
			return m_oConnection.Run(delegate { return m_oReader.IsDBNull(iField); });
		}

		public object GetValue(int iField)
		{
			return m_oConnection.Run(delegate
			{
				if (m_oReader.IsDBNull(iField))
				{
					return DBNull.Value;
				}
				switch (DeclaredType(iField))
				{
					case "INT":
						return (object)Convert.ToInt32(m_oReader.GetValue(iField));
					case "BIT":
						return Bit(iField);
				}
				return m_oReader.GetValue(iField);
			});
		}

		public string GetString(int iField)
		{
			return m_oConnection.Run(delegate { return m_oReader.GetString(iField); });
		}

		public int GetInt32(int iField)
		{
			return m_oConnection.Run(delegate { return m_oReader.GetInt32(iField); });
		}

		public long GetInt64(int iField)
		{
			return m_oConnection.Run(delegate { return m_oReader.GetInt64(iField); });
		}

		public DateTime GetDateTime(int iField)
		{
			return m_oConnection.Run(delegate { return m_oReader.GetDateTime(iField); });
		}

		/// <summary>
		/// One row per column; ProviderType is the declared type's name as text (NVARCHAR, NTEXT,
		/// NUMERIC, INT, DATETIME, BIT) instead of Mono's number.
		/// </summary>
		public DataTable GetSchemaTable()
		{
			return m_oConnection.Run(delegate
			{
				DataTable oTable = m_oReader.GetSchemaTable();
				oTable.Columns.Remove("ProviderType");
				oTable.Columns.Add("ProviderType", typeof(string));
				foreach (DataRow oRow in oTable.Rows)
				{
					string sType = DeclaredType((int)oRow["ColumnOrdinal"]);
					if (sType == "INT")
					{
						oRow["DataType"] = typeof(int);
						oRow["ColumnSize"] = 4;
					}
					oRow["ProviderType"] = sType;
				}
				return oTable;
			});
		}

		public void Close()
		{
			m_oConnection.Run(delegate
			{
				if (m_oReader != null)
				{
					m_oReader.Close();
					m_oCommand.Dispose();
					m_oReader = null;
				}
				return 0;
			});
		}

		public void Dispose()
		{
			Close();
		}

		// The declared type's name without size ("NUMERIC" for NUMERIC(10,2)); "" for an
		// expression. The translated INT IDENTITY (INTEGER) gives "INT".
		private string DeclaredType(int iField)
		{
			string sType = (m_oReader.GetDataTypeName(iField) ?? "").ToUpper(CultureInfo.InvariantCulture);
			int iSize = sType.IndexOf('(');
			if (iSize >= 0)
			{
				sType = sType.Substring(0, iSize);
			}
			sType = sType.Trim();
			if (sType == "INTEGER")
			{
				sType = "INT";
			}
			return sType;
		}

		// Mono reads a BIT stored as the text "True" or "False" (as bound from the web service)
		// as false, so text is converted here; numbers go through Mono.
		private object Bit(int iField)
		{
			string sText;
			try
			{
				sText = m_oReader.GetString(iField);
			}
			catch (InvalidCastException)
			{
				return m_oReader.GetValue(iField);
			}
			int iValue;
			if (Int32.TryParse(sText, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue))
			{
				return iValue != 0;
			}
			return Convert.ToBoolean(sText, CultureInfo.InvariantCulture);
		}
	}
}
