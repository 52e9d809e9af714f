/*
 * Keeps application options as id/value pairs, cached in a Hashtable and mirrored in a Config
 * table of a SQL Server Compact database. Setting Connection replaces the cache with the table's
 * rows. Option(id) and the indexer getter read only the cache, while Option(id, value) and the
 * indexer setter write both the cache and the table. Connection must be set before any write,
 * since writes use it. AppPath gives the folder of the running module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Data.SqlServerCe;

namespace HandiWine
{
    public class Config
    {
        public Config()
        {
            m_oOptions = new Hashtable();

            Module module = Assembly.GetExecutingAssembly().GetModules()[0];
            // TrimEnd removes trailing characters found anywhere in the module name, not the name
            // as a whole; it stops at the path separator, so "\App\Prog.exe" trimmed by the
            // characters of "Prog.exe" leaves "\App\".
            m_sAppPath = module.FullyQualifiedName.TrimEnd(module.Name.ToCharArray());
        }
        public Hashtable Options
        {
            get { return m_oOptions; }
         }

        public string AppPath
        {
            get { return m_sAppPath; }
        }

        public SqlCeConnection Connection
        {
            set
            {
                m_oConnection = value;
                // Cleared first so options from a previous connection do not remain.
                m_oOptions.Clear();
                SqlCeCommand oCmd = m_oConnection.CreateCommand();
                oCmd.CommandText = "SELECT id, value FROM Config";
                SqlCeDataReader dr = oCmd.ExecuteReader();
                while (dr.Read())
                {
                    m_oOptions.Add(dr[0], dr[1]);
                }
                dr.Close();
                dr.Dispose();
                oCmd.Dispose();
            }
        }

        public string Option(string sId)
        {
            // Missing ids read as an empty string.
            string ret = "";
            if (m_oOptions[sId] != null)
            {
                ret = Convert.ToString(m_oOptions[sId]);
            }
            return ret;
        }

        public void Option(string sId, string sValue)
        {
            // A null value deletes the option from both the cache and the table.
            if (sValue == null)
            {
                if (m_oOptions[sId] != null)
                {
                    m_oOptions.Remove(sId);
                }
                SqlCeCommand oCmd2 = m_oConnection.CreateCommand();
                oCmd2.CommandText = "DELETE FROM Config WHERE Id = @id";
                oCmd2.Parameters.AddWithValue("@id", sId);
                oCmd2.ExecuteNonQuery();
                oCmd2.Dispose();
                return;
            }

            string sSql = "";
            // Values are cut to 200 characters before being cached and stored.
            if (sValue.Length > 200)
            {
                sValue = sValue.Substring(0, 200);
            }
            // Update or insert is chosen from the cache, so it depends on the cache matching the
            // table.
            if (m_oOptions[sId] != null)
            {
                m_oOptions[sId] = sValue;
                sSql = "UPDATE Config SET value = @value WHERE Id = @id";
            }
            else
            {
                m_oOptions.Add(sId, sValue);
                sSql = "INSERT INTO Config(id, value) VALUES(@id, @value)";
            }
            SqlCeCommand oCmd = m_oConnection.CreateCommand();
            oCmd.CommandText = sSql;
            oCmd.Parameters.AddWithValue("@id", sId);
            oCmd.Parameters.AddWithValue("@value", sValue);
            oCmd.ExecuteNonQuery();
            oCmd.Dispose();
        }

        public string this[string sItem]
        {
            get
            {
                return Option(sItem);
            }
            // Assigning null through the indexer deletes the option.
            set
            {
                Option(sItem, value);
            }
        }


        private Hashtable m_oOptions;
        private string m_sAppPath;
        private SqlCeConnection m_oConnection = null;
   }
}
