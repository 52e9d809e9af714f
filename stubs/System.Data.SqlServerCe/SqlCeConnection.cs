// Stand-in for SQL Server CE: System.Data.SqlServerCe over Mono.Data.Sqlite, with only the members
// HandiWine calls. SQL CE forms that SQLite lacks, and dates written as text, are rewritten before
// they reach SQLite (see SqlCeSql).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Every engine error reaches callers as this type.
	/// </summary>
	public class SqlCeException : DbException
	{
		public SqlCeException(string sMessage, Exception oInner) : base(sMessage, oInner)
		{
		}
	}

	/// <summary>
	/// One SQLite connection shared by every thread. Each engine call holds m_oLock only for the
	/// call itself, so a reader left open on one thread does not block the others.
	/// </summary>
	public class SqlCeConnection : IDisposable
	{
		private SqliteConnection	m_oConnection;
		private object				m_oLock = new object();

		/// <summary>
		/// Takes SQL CE's "Data Source=<path>"; the file is created when missing.
		/// </summary>
		public SqlCeConnection(string sConnectionString)
		{
			DbConnectionStringBuilder oCe = new DbConnectionStringBuilder();
			oCe.ConnectionString = sConnectionString;
			SqliteConnectionStringBuilder oSqlite = new SqliteConnectionStringBuilder();
			oSqlite.DataSource = Convert.ToString(oCe["Data Source"]);
			m_oConnection = new SqliteConnection(oSqlite.ConnectionString);
		}

		internal SqliteConnection Engine
		{
			get { return m_oConnection; }
		}

		public void Open()
		{
			Run(delegate { m_oConnection.Open(); return 0; });
		}

		public void Close()
		{
			Run(delegate { m_oConnection.Close(); return 0; });
		}

		public SqlCeCommand CreateCommand()
		{
			return new SqlCeCommand(this);
		}

		public void Dispose()
		{
			Run(delegate { m_oConnection.Dispose(); return 0; });
		}

		/// <summary>
		/// Runs one engine call under the connection lock and turns engine errors into
		/// SqlCeException.
		/// </summary>
		internal T Run<T>(Func<T> oCall)
		{
			lock (m_oLock)
			{
				try
				{
					return oCall();
				}
				catch (SqliteException e)
				{
					throw new SqlCeException(e.Message, e);
				}
				catch (FormatException e)
				{
					throw new SqlCeException(e.Message, e);
				}
				catch (InvalidCastException e)
				{
					throw new SqlCeException(e.Message, e);
				}
				catch (OverflowException e)
				{
					throw new SqlCeException(e.Message, e);
				}
			}
		}
	}

	public class SqlCeCommand : IDisposable
	{
		private SqlCeConnection				m_oConnection;
		private string						m_sCommandText = "";
		private SqlCeParameterCollection	m_oParameters = new SqlCeParameterCollection();

		internal SqlCeCommand(SqlCeConnection oConnection)
		{
			m_oConnection = oConnection;
		}

		public string CommandText
		{
			get { return m_sCommandText; }
			set { m_sCommandText = value; }
		}

		public SqlCeParameterCollection Parameters
		{
			get { return m_oParameters; }
		}

		public int ExecuteNonQuery()
		{
			return m_oConnection.Run(delegate
			{
				using (SqliteCommand oCommand = MakeCommand())
				{
					return oCommand.ExecuteNonQuery();
				}
			});
		}

		public SqlCeDataReader ExecuteReader()
		{
			return m_oConnection.Run(delegate
			{
				SqliteCommand oCommand = MakeCommand();
				try
				{
					return new SqlCeDataReader(m_oConnection, oCommand, oCommand.ExecuteReader());
				}
				catch
				{
					oCommand.Dispose();
					throw;
				}
			});
		}

		/// <summary>
		/// First column of the first row, with the reader's value rules; null when there is no row.
		/// </summary>
		public object ExecuteScalar()
		{
			SqlCeDataReader oReader = ExecuteReader();
			try
			{
				return oReader.Read() ? oReader.GetValue(0) : null;
			}
			finally
			{
				oReader.Close();
			}
		}

		public void Dispose()
		{
		}

		// A new engine command per execution, so a reader keeps its own even when the caller
		// reuses this command.
		private SqliteCommand MakeCommand()
		{
			SqliteCommand oCommand = m_oConnection.Engine.CreateCommand();
			oCommand.CommandText = SqlCeSql.Translate(m_sCommandText);
			foreach (SqlCeParameter oParameter in m_oParameters.Items)
			{
				object oValue = oParameter.Value;
				if (oValue is string)
				{
					oValue = SqlCeSql.Date((string)oValue);
				}
				oCommand.Parameters.Add(new SqliteParameter(oParameter.ParameterName, oValue ?? DBNull.Value));
			}
			return oCommand;
		}
	}

	public class SqlCeParameter
	{
		private string m_sName;
		private object m_oValue;

		public SqlCeParameter(string sName, object oValue)
		{
			m_sName = sName;
			m_oValue = oValue;
		}

		public string ParameterName
		{
			get { return m_sName; }
		}

		public object Value
		{
			get { return m_oValue; }
		}
	}

	public class SqlCeParameterCollection
	{
		private List<SqlCeParameter> m_oItems = new List<SqlCeParameter>();

		internal List<SqlCeParameter> Items
		{
			get { return m_oItems; }
		}

		public int Count
		{
			get { return m_oItems.Count; }
		}

		public SqlCeParameter Add(SqlCeParameter oParameter)
		{
			m_oItems.Add(oParameter);
			return oParameter;
		}

		public SqlCeParameter AddWithValue(string sName, object oValue)
		{
			return Add(new SqlCeParameter(sName, oValue));
		}

		public void Clear()
		{
			m_oItems.Clear();
		}
	}

	/// <summary>
	/// Rewrites SQL CE text for SQLite. Outside string literals: INT IDENTITY becomes an
	/// auto-numbered key, INFORMATION_SCHEMA.INDEXES a list over sqlite_master, DROP INDEX t.i
	/// drops i, and an index named like its table gets the name "<name>_index". String literals
	/// that are exactly a date in one of the program's forms become ISO text.
	/// </summary>
	internal static class SqlCeSql
	{
		private const string sName = @"(\[(?:[^\]]|\]\])*\]|\w+)";
		private static Regex s_oIdentity = new Regex(@"\bINT\s+IDENTITY\b(\s*\(\s*\d+\s*,\s*\d+\s*\))?", RegexOptions.IgnoreCase);
		private static Regex s_oIndexes = new Regex(@"\bINFORMATION_SCHEMA\s*\.\s*INDEXES\b", RegexOptions.IgnoreCase);
		private static Regex s_oDropIndex = new Regex(@"\bDROP\s+INDEX\s+" + sName + @"\s*\.\s*" + sName, RegexOptions.IgnoreCase);
		private static Regex s_oCreateIndex = new Regex(@"\b(CREATE\s+(?:UNIQUE\s+)?INDEX\s+)" + sName + @"(\s+ON\s+)" + sName, RegexOptions.IgnoreCase);

		public static string Translate(string sSql)
		{
			StringBuilder oOut = new StringBuilder();
			int iCode = 0;
			int i = 0;
			while (i < sSql.Length)
			{
				if (sSql[i] == '[')
				{
					// Skip a bracketed name, so a quote inside it does not start a literal.
					int iEnd = sSql.IndexOf(']', i + 1);
					while (iEnd >= 0 && iEnd + 1 < sSql.Length && sSql[iEnd + 1] == ']')
					{
						iEnd = sSql.IndexOf(']', iEnd + 2);
					}
					i = iEnd < 0 ? sSql.Length : iEnd + 1;
				}
				else if (sSql[i] == '\'')
				{
					int iEnd = i + 1;
					while (iEnd < sSql.Length && (sSql[iEnd] != '\'' || (iEnd + 1 < sSql.Length && sSql[iEnd + 1] == '\'')))
					{
						iEnd += sSql[iEnd] == '\'' ? 2 : 1;
					}
					if (iEnd >= sSql.Length)
					{
						// Unterminated: left for SQLite to report.
						break;
					}
					oOut.Append(Code(sSql.Substring(iCode, i - iCode)));
					string sText = sSql.Substring(i + 1, iEnd - i - 1).Replace("''", "'");
					oOut.Append('\'').Append(Date(sText).Replace("'", "''")).Append('\'');
					i = iEnd + 1;
					iCode = i;
				}
				else
				{
					i++;
				}
			}
			oOut.Append(Code(sSql.Substring(iCode)));
			return oOut.ToString();
		}

		/// <summary>
		/// Text that parses exactly as one of the program's date forms (current culture) becomes
		/// 'yyyy-MM-dd HH:mm:ss'; any other text is returned unchanged.
		/// </summary>
		public static string Date(string sText)
		{
			CultureInfo oCulture = CultureInfo.CurrentCulture;
			// "d" and "H:m:s" also take two digits, so these cover "dd MMM yyyy HH:mm:ss",
			// "dd MMM yyyy H:m:s", "dd MMM yyyy" and "1 Jan 2004".
			string[] sFormats = new string[] { "d MMM yyyy H:m:s", "d MMM yyyy", oCulture.DateTimeFormat.ShortDatePattern };
			DateTime dtValue;
			if (DateTime.TryParseExact(sText, sFormats, oCulture, DateTimeStyles.None, out dtValue))
			{
				return dtValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			}
			return sText;
		}

		private static string Code(string sCode)
		{
			sCode = s_oIdentity.Replace(sCode, "INTEGER PRIMARY KEY AUTOINCREMENT");
			sCode = s_oIndexes.Replace(sCode, "(SELECT name AS INDEX_NAME, tbl_name AS TABLE_NAME FROM sqlite_master WHERE type = 'index' AND sql IS NOT NULL)");
			sCode = s_oDropIndex.Replace(sCode, delegate(Match m)
			{
				return "DROP INDEX " + IndexName(m.Groups[2].Value, m.Groups[1].Value);
			});
			sCode = s_oCreateIndex.Replace(sCode, delegate(Match m)
			{
				return m.Groups[1].Value + IndexName(m.Groups[2].Value, m.Groups[4].Value) + m.Groups[3].Value + m.Groups[4].Value;
			});
			return sCode;
		}

		// SQLite keeps index and table names apart only by name, so an index named like its table
		// is renamed.
		private static string IndexName(string sIndex, string sTable)
		{
			string sBare = sIndex.Trim('[', ']');
			if (String.Compare(sBare, sTable.Trim('[', ']'), true, CultureInfo.InvariantCulture) == 0)
			{
				return "[" + sBare + "_index]";
			}
			return sIndex;
		}
	}
}
