/*
 * Checks that a first start creates the database file, sets the default bookmark sort option and
 * shows the Wine panel, and that reopening the existing file keeps the rows already written.
 */
using System;
using System.IO;
using System.Windows.Forms;
using HandiWine;
using Xunit;

namespace HandiWine.Tests
{
	public class StartTests
	{
		[Fact]
		public void Start_CreatesTheDatabaseThenVerifiesIt_AndShowsTheWinePanel()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				Assert.True(File.Exists(Path.Combine(oProgram.Folder, "HandiWine.sdf")));
				Assert.Equal("Wine.label", oProgram.Config["BKST"]);
				Assert.True(oProgram.Panel("Wine").Visible);
				Assert.Equal("Bookmark", oProgram.Menu("mnuWines").Text);
				Assert.Equal(0L, oProgram.Scalar("SELECT COUNT(*) FROM Cellar"));
				oProgram.Exec("INSERT INTO Wine(id, label) VALUES(1, 'Kept')");
				oProgram.Connection.Close();

				// The second start finds every table and keeps the rows.
				oProgram.Connection = Program.OpenDatabase(Path.Combine(oProgram.Folder, "HandiWine.sdf"));
				Assert.Equal("Kept", oProgram.Scalar("SELECT label FROM Wine WHERE id = 1"));
			}
		}
	}
}
