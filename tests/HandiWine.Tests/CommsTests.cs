/*
 * Tests that serve GenComm on a free loopback port over a copied catalogue, point the program's
 * config at it and call RunStart, then check the log text and the local database. The first test
 * runs several syncs in order on one program: a first fetch, an upload of rows made on the
 * handheld, a round with nothing changed, and a refetch in which a trigger makes writes to Reviews
 * fail. The second checks the message given when no user name is set.
 */
extern alias gencomm;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using FENMERO;
using Xunit;

namespace HandiWine.Tests
{
	public class CommsTests
	{
		/// <summary>
		/// Serves the GenComm stand-in on a free loopback port, over a copy of its catalogue.
		/// </summary>
		private static string StartService(string sFolder)
		{
			string sData = Path.Combine(sFolder, "catalogue.xml");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml"), sData);
			// Port 0 lets the system pick a free port; the listener is stopped at once so the
			// service can bind that port.
			TcpListener oPort = new TcpListener(IPAddress.Loopback, 0);
			oPort.Start();
			string sUrl = "http://127.0.0.1:" + ((IPEndPoint)oPort.LocalEndpoint).Port + "/gencomm/";
			oPort.Stop();
			// Main runs on its own background thread, so it cannot keep the test process alive
			// after the tests end.
			Thread oService = new Thread(delegate() { gencomm::GenCommStub.Program.Main(new string[] { sUrl, sData }); });
			oService.IsBackground = true;
			oService.Start();
			// The service's readiness is never checked; the pause only gives it time to start
			// listening.
			Thread.Sleep(500);
			return sUrl;
		}

		private static int Count(string sText, string sPart)
		{
			// Splitting on the part gives one more piece than there are matches, e.g. "a-b-c"
			// split on "-" gives 3 pieces, so 2.
			return sText.Split(new string[] { sPart }, StringSplitOptions.None).Length - 1;
		}

		[Fact]
		public void Start_FetchesTheCatalogue_UploadsANewWineWithItsEntries_ThenEndsAtOnce()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				oProgram.Config["WSS"] = StartService(oProgram.Folder);
				oProgram.Config["WSU"] = "tester";

				string sLog = oProgram.RunStart();
				Assert.EndsWith("Complete\r\n", sLog);
				Assert.Equal(8L, oProgram.Scalar("SELECT COUNT(*) FROM Wine"));
				Assert.NotEqual("", oProgram.Config["TB0"]);
				// Tables made from the service's schema keep their ids unique.
				Assert.Throws<System.Data.SqlServerCe.SqlCeException>(() => oProgram.Exec("INSERT INTO Wine(id) VALUES(1)"));

				// A wine made on the handheld, with a cellar entry, a review and a bookmark, as the Wine
				// panel writes them.
				string sNow = String.Format("{0:dd MMM yyyy HH:mm:ss}", DateTime.Now);
				// Ids from 2000000000 up mark rows made on the handheld; the date text is
				// rewritten to ISO form before it reaches SQLite.
				oProgram.Exec("INSERT INTO Wine(id, label, id_variety, p_updated) VALUES(2000000000, 'Cellar Door Blend', 1, '" + sNow + "')");
				oProgram.Exec("INSERT INTO Reviewer(id, name) VALUES(2000000000, 'tester')");
				oProgram.Exec("INSERT INTO Reviews(id, id_wine, id_reviewer, review_date, review_comments, p_updated) VALUES(2000000000, 2000000000, 2000000000, '" + sNow + "', 'Jammy', '" + sNow + "')");
				oProgram.Exec("INSERT INTO Cellar(id_wine, quantity, location, purchase, date_time, p_updated) VALUES(2000000000, 6, 'A1', 12.5, '13 Dec 2026', '" + sNow + "')");
				oProgram.Exec("INSERT INTO Bookmarks(id, updated) VALUES(2000000000, '" + sNow + "')");

				sLog = oProgram.RunStart();
				Assert.EndsWith("Complete\r\n", sLog);
				object oNewId = oProgram.Scalar("SELECT id FROM Wine WHERE label = 'Cellar Door Blend'");
				// After upload the wine's id is replaced by a lower one, and its cellar entry,
				// review and bookmark are expected to follow it.
				Assert.True((int)oNewId < 2000000000);
				Assert.Equal(0L, oProgram.Scalar("SELECT COUNT(*) FROM Wine WHERE id >= 2000000000"));
				Assert.Equal(6, oProgram.Scalar("SELECT quantity FROM Cellar WHERE id_wine = " + oNewId));
				Assert.Equal("Jammy", oProgram.Scalar("SELECT review_comments FROM Reviews WHERE id_wine = " + oNewId));
				Assert.Equal(oNewId, oProgram.Scalar("SELECT id FROM Bookmarks"));

				// Nothing changed: one round.
				sLog = oProgram.RunStart();
				Assert.Equal(1, Count(sLog, "Requesting Updates"));
				Assert.EndsWith("Complete\r\n", sLog);

				// Wine and Reviews come again, rows only; Reviews cannot be written, so it is asked
				// for again next time.
				oProgram.Config["TB0"] = "";
				oProgram.Config["TB1"] = "";
				// The trigger fails every update of Reviews, so the refetch must report the
				// engine's message.
				oProgram.Exec("CREATE TRIGGER Full BEFORE UPDATE ON Reviews BEGIN SELECT RAISE(FAIL, 'database full'); END");
				Assert.Contains("database full", oProgram.RunStart());
				oProgram.Exec("DROP TRIGGER Full");
				Assert.Contains("Processing Reviews", oProgram.RunStart());
			}
		}

		[Fact]
		public void Start_WithoutARegisteredName_AsksForTheSetup()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				oProgram.Config["WSS"] = "http://127.0.0.1:9/gencomm/";
				Assert.Contains("Invalid communications setup", oProgram.RunStart());
			}
		}
	}
}
