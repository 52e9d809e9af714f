/*
 * Builds a separate running copy of the program for each test and tears it down again in Dispose.
 * Each copy gets a new database in its own temp folder, seeded settings, and, if asked, the main
 * form. Panels keep state in static fields, so ResetStatics runs both when a copy is built and
 * when it is disposed. The assembly attribute turns off parallel tests, so two copies never share
 * those statics at once. Tests reach private controls and methods through the reflection helpers.
 * Pump and WaitFor run the message loop so that clicks, and work marshalled from other threads,
 * land before anything is asserted.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using FENMERO;
using HandiWine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HandiWine.Tests
{
	/// <summary>
	/// Starts the program as Main does, on a new database in a folder of its own, and reaches into
	/// the panels' controls the way a user's taps would.
	/// </summary>
	public class TestProgram : IDisposable
	{
		/// <summary>
		/// A unique folder under the temp path (a GUID in "N" form), removed again in Dispose.
		/// </summary>
		public string Folder;
		public Config Config;
		public SqlCeConnection Connection;
		/// <summary>
		/// Stays null until Show runs, which Dispose checks before closing it.
		/// </summary>
		public frmMain Form;

		public TestProgram() : this(true)
		{
		}

		/// <summary>
		/// Passing false lets a caller insert rows and set Config values before frmMain is built;
		/// WinePanelTests.Start does this and then calls Show itself.
		/// </summary>
		public TestProgram(bool bShowForm)
		{
			// Runs first, so nothing a previous test left in the panels' statics reaches this
			// program.
			ResetStatics();
			Folder = Path.Combine(Path.GetTempPath(), "hw-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			Connection = Program.OpenDatabase(Path.Combine(Folder, "HandiWine.sdf"));
			Config = new Config();
			Config.Connection = Connection;
			Program.SeedSettings(Config);
			if (bShowForm)
			{
				Show();
			}
		}

		public void Show()
		{
			Form = new frmMain(Config, Connection);
			Form.Show();
			// Lets the form's load and first layout messages run before a test touches its
			// controls.
			Pump();
		}

		/// <summary>
		/// The panels keep their caches, events, menus and scanner in static fields.
		/// </summary>
		public static void ResetStatics()
		{
			SetStatic(typeof(FENMEROPanel), "m_oSchemas", null);
			((Hashtable)GetStatic(typeof(FENMEROPanel), "m_oTableCache")).Clear();
			SetStatic(typeof(FENMEROPanel), "m_oEventSync", new FENMEROEventSync());
			SetStatic(typeof(FENMEROPanel), "m_mnuToolsScanner", null);
			SetStatic(typeof(FENMEROPanel), "m_oInputControl", null);
			SetStatic(typeof(FENMEROPanel), "m_oKBPanel", null);
			// The scanner is closed before the reference is dropped, so it is not left open into
			// the next test.
			if (FENMEROPanel.m_oScanner != null)
			{
				FENMEROPanel.m_oScanner.Close();
				FENMEROPanel.m_oScanner = null;
			}
			FENMEROTextBox.InputPanel = null;
			CachedTable.CachedTableSortField = "";
		}

		public void Exec(string sSql)
		{
			SqlCeCommand oCommand = Connection.CreateCommand();
			oCommand.CommandText = sSql;
			oCommand.ExecuteNonQuery();
			oCommand.Dispose();
		}

		public object Scalar(string sSql)
		{
			SqlCeCommand oCommand = Connection.CreateCommand();
			oCommand.CommandText = sSql;
			object oResult = oCommand.ExecuteScalar();
			oCommand.Dispose();
			return oResult;
		}

		public FENMEROPanel Panel(string sName)
		{
			// The form keeps its panels in a Hashtable keyed by name, so an unknown name gives
			// null rather than an exception.
			return (FENMEROPanel)((Hashtable)Get(Form, "m_oPanels"))[sName];
		}

		public void ShowPanel(string sName)
		{
			Invoke(Form, "ShowPanel", sName);
			Pump();
		}

		/// <summary>
		/// Options > Communications, Start, and the messages once the button is back.
		/// </summary>
		public string RunStart()
		{
			Menu("mnuComms").PerformClick();
			CButton btnStart = (CButton)Get(Panel("Comms"), "btnStart");
			btnStart.PerformClick();
			// Start is treated as finished once its button is enabled again, with up to 60 seconds
			// allowed.
			WaitFor(() => btnStart.Enabled, 60);
			return ((TextBox)Get(Panel("Comms"), "txtMessage")).Text;
		}

		public MenuItem Menu(string sName)
		{
			return (MenuItem)Get(Form, sName);
		}

		public static void Pump()
		{
			// Five rounds of DoEvents with a 10 ms sleep give queued messages, and those they post
			// in turn, about 50 ms to run.
			for (int i = 0; i < 5; i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Pumps messages until the condition holds, as work from other threads is marshalled here.
		/// </summary>
		public static void WaitFor(Func<bool> oCondition, int iSeconds)
		{
			DateTime dtEnd = DateTime.Now.AddSeconds(iSeconds);
			// The condition is checked before each pump, so a condition that already holds returns
			// at once; on the deadline the failing Assert ends the test.
			while (!oCondition())
			{
				Assert.True(DateTime.Now < dtEnd, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		public static object Get(object oObject, string sField)
		{
			return Field(oObject.GetType(), sField).GetValue(oObject);
		}

		public static void SetField(object oObject, string sField, object oValue)
		{
			Field(oObject.GetType(), sField).SetValue(oObject, oValue);
		}

		public static object GetStatic(Type oType, string sField)
		{
			return Field(oType, sField).GetValue(null);
		}

		public static void SetStatic(Type oType, string sField, object oValue)
		{
			Field(oType, sField).SetValue(null, oValue);
		}

		/// <summary>
		/// Takes the first method found, from the object's own type up through its bases, whose
		/// name and argument count match and whose first parameter accepts the first argument. Only
		/// that first argument's type is checked, and a null first argument matches any type. For
		/// example, OnKeyDown with one KeyEventArgs resolves to the protected handler that the
		/// combo box inherits.
		/// </summary>
		public static object Invoke(object oObject, string sMethod, params object[] oArgs)
		{
			for (Type oType = oObject.GetType(); oType != null; oType = oType.BaseType)
			{
				foreach (MethodInfo oMethod in oType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (oMethod.Name == sMethod && oMethod.GetParameters().Length == oArgs.Length
						&& (oArgs.Length == 0 || oArgs[0] == null || oMethod.GetParameters()[0].ParameterType.IsInstanceOfType(oArgs[0])))
					{
						return oMethod.Invoke(oObject, oArgs);
					}
				}
			}
			throw new MissingMethodException(sMethod);
		}

		private static FieldInfo Field(Type oType, string sField)
		{
			// Each type is searched with DeclaredOnly while the loop climbs to the base type,
			// because a base class's private fields are not found from the derived type.
			for (; oType != null; oType = oType.BaseType)
			{
				FieldInfo oField = oType.GetField(sField, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (oField != null)
				{
					return oField;
				}
			}
			throw new MissingFieldException(sField);
		}

		public void Dispose()
		{
			// The form is closed and disposed first, and the pump runs while the database
			// connection is still open.
			if (Form != null)
			{
				Form.Close();
				Form.Dispose();
				Pump();
			}
			ResetStatics();
			// The database file lies inside the folder, so the connection is closed before the
			// folder is deleted; an IOException from that delete is ignored.
			Connection.Close();
			try
			{
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
