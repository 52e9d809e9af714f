using System;
using System.Reflection;
using System.Windows.Forms;
using FENMERO;
using Xunit;

namespace HandiWine.Tests
{
	public class KeyboardTests
	{
		/// <summary>
		/// Focuses the box, as a tap on it does, then picks Options > Keyboard. The layout is static
		/// and outlives a program, so it starts again at Abc.
		/// </summary>
		private static PictureBox OpenKeyboard(TestProgram oProgram, Control oBox)
		{
			FieldInfo oLayout = typeof(FENMEROPanel).GetField("m_eKBState", BindingFlags.Static | BindingFlags.NonPublic);
			oLayout.SetValue(null, Enum.ToObject(oLayout.FieldType, 0));
			oBox.Focus();
			TestProgram.Pump();
			Assert.True(oProgram.Menu("mnuKeyboard").Enabled);
			oProgram.Menu("mnuKeyboard").PerformClick();
			TestProgram.Pump();
			return (PictureBox)TestProgram.GetStatic(typeof(FENMEROPanel), "m_oKBPicture");
		}

		/// <summary>
		/// Taps the middle of each key: 4 columns of 57 pixels, rows of 31, numbered from 1.
		/// </summary>
		private static void Tap(PictureBox oPicture, params int[] aiKeys)
		{
			foreach (int iKey in aiKeys)
			{
				int x = (iKey - 1) % 4 * 57 + 28;
				int y = (iKey - 1) / 4 * 31 + 15;
				TestProgram.Invoke(oPicture, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
			}
		}

		[Fact]
		public void Keyboard_TypesIntoTheFocusedBox_AndCloseHandsTheBoxBack()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				oProgram.Menu("mnuCommSetup").PerformClick();
				FENMEROPanel oPanel = oProgram.Panel("CommSetup");
				TextBox txtRASUser = (TextBox)TestProgram.Get(oPanel, "txtRASUser");
				System.Drawing.Rectangle oBounds = txtRASUser.Bounds;
				PictureBox oPicture = OpenKeyboard(oProgram, txtRASUser);
				Panel oKeyboard = (Panel)TestProgram.GetStatic(typeof(FENMEROPanel), "m_oKBPanel");
				Assert.True(oKeyboard.Visible);
				Assert.Same(oKeyboard, txtRASUser.Parent);

				// Shift starts on: H, then shift off for i.
				Tap(oPicture, 8, 29, 9);
				Assert.Equal("Hi", txtRASUser.Text);

				Tap(oPicture, 32);
				Assert.False(oKeyboard.Visible);
				Assert.Same(oPanel, txtRASUser.Parent);
				Assert.Equal(oBounds, txtRASUser.Bounds);
				((CButton)TestProgram.Get(oPanel, "btnUpdate")).PerformClick();
				Assert.Equal("Hi", oProgram.Config["RAU"]);
			}
		}

		[Fact]
		public void Keyboard_NumberLayoutGivesDigitsAndSigns_AndBackspaceDeletes()
		{
			using (TestProgram oProgram = new TestProgram())
			{
				FENMEROPanel oPanel = oProgram.Panel("Wine");
				TabControl tabControlWine = (TabControl)TestProgram.Get(oPanel, "tabControlWine");
				tabControlWine.SelectedIndex = 2;
				TextBox txtWineReviews = (TextBox)TestProgram.Get(oPanel, "txtWineReviews");
				PictureBox oPicture = OpenKeyboard(oProgram, txtWineReviews);

				// 123: each digit row has its own offset; 15 is 0, 23 and 24 are + and -.
				Tap(oPicture, 30, 2, 4, 6, 8, 10, 12, 15, 23, 24);
				Assert.Equal("1346790+-", txtWineReviews.Text);

				// Back to Abc with shift still on; 27 and 28 are the full stop and space.
				Tap(oPicture, 30, 1, 26, 27, 28);
				Assert.Equal("1346790+-AZ. ", txtWineReviews.Text);

				Tap(oPicture, 31, 31, 31, 31);
				Assert.Equal("1346790+-", txtWineReviews.Text);
				Tap(oPicture, 32);
			}
		}
	}
}
