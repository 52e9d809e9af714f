using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Data.SqlServerCe;

namespace HandiWine
{
	/// <summary>
	/// Start of the program: verifies the database behind a splash, then runs the main form.
	/// </summary>
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Config oConfig = new Config();
			frmSplash oSplash = new frmSplash();
			oSplash.Show();
			Application.DoEvents();

			SqlCeConnection oConnection = OpenDatabase(oConfig.AppPath + "HandiWine.sdf");
			oConfig.Connection = oConnection;
			SeedSettings(oConfig);

			oSplash.Close();
			Application.Run(new frmMain(oConfig, oConnection));
			oConnection.Close();
		}

		/// <summary>
		/// Opens the database, created when missing, and creates each table of the shipped schema
		/// that it lacks.
		/// </summary>
		public static SqlCeConnection OpenDatabase(string sFileName)
		{
			SqlCeConnection oConnection = new SqlCeConnection("Data Source=" + sFileName);
			oConnection.Open();

			StreamReader oSchema = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("HandiWine.sql"));
			string[] sStatements = oSchema.ReadToEnd().Split(';');
			oSchema.Close();
			SqlCeCommand oCommand = oConnection.CreateCommand();
			foreach (string sStatement in sStatements)
			{
				if (sStatement.Trim() != "")
				{
					oCommand.CommandText = sStatement;
					try
					{
						oCommand.ExecuteNonQuery();
					}
					catch (SqlCeException)
					{
						// The table is already there.
					}
				}
			}
			oCommand.Dispose();
			return oConnection;
		}

		/// <summary>
		/// BKST is the ORDER BY of the bookmark list.
		/// </summary>
		public static void SeedSettings(Config oConfig)
		{
			if (oConfig["BKST"] == "")
			{
				oConfig["BKST"] = "Wine.label";
			}
		}
	}
}
