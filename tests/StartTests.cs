/*
 * Checks the window as first shown and after a resize: level 1 status, icon, menu, the 240 by 192
 * game box centred at the top, the picture at the bottom right above the status bar, and the hero
 * at (10, 21).
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace BobiPocketPC.Tests
{
	public class StartTests : GameTest
	{
		[Fact]
		public void StartShowsLevelOneCentredWithMenuIconAndPicture()
		{
			MainPage page = Start();

			Assert.Equal("Уровень: 1", page.statusBar.Text);
			Assert.Equal(Color.FromArgb(255, 140, 0).ToArgb(), page.Icon.ToBitmap().GetPixel(8, 8).ToArgb());
			Assert.Equal(new[] { "Игра", "Помощь" }, new[] { page.Menu.MenuItems[0].Text, page.Menu.MenuItems[1].Text });
			Assert.Equal(new Rectangle((page.ClientSize.Width - 240) / 2, 0, 240, 192), page.groupBoxGame.Bounds);
			Assert.Equal(34, page.groupBoxGame.Controls.Count);
			AssertPictureAtBottomRight(page);
			Assert.Equal(new Point(10, 21), new Point(Bobi.x, Bobi.y));
		}

		[Fact]
		public void ResizeKeepsTheGameCentredAndThePictureAtBottomRight()
		{
			MainPage page = Start();
			// With a width of 400, the game box's left is (400 - 240) / 2 = 80.
			page.ClientSize = new Size(400, 350);
			Assert.Equal(80, page.groupBoxGame.Left);
			AssertPictureAtBottomRight(page);
		}

		static void AssertPictureAtBottomRight(MainPage page)
		{
			// Every picture box placed directly on the page, outside the game box, must touch the
			// right edge and the top of the status bar.
			foreach (Control control in page.Controls)
				if (control is PictureBox)
				{
					Assert.Equal(page.ClientSize.Width, control.Right);
					Assert.Equal(page.statusBar.Top, control.Bottom);
				}
		}
	}
}
