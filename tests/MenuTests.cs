using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace BobiPocketPC.Tests
{
	public class MenuTests : GameTest
	{
		[Fact]
		public void LevelFilePickedIsPlayedAgainAfterRestart()
		{
			// the default file's second level, as the only level of another file
			string levels = File.ReadAllText(BobiGame.DefaultLevelFile);
			string other = Path.Combine(Path.GetTempPath(), "bobi-other-levels.txt");
			File.WriteAllText(other, levels.Substring(levels.IndexOf("level=2,begin")).Replace("level=2", "level=1"));
			try
			{
				MainPage page = Start();
				Answer(box => PickFile(box, other));
				Click(page, "menuItemLoadGame");
				Assert.Equal(other, BobiGame.LevelFile);
				Assert.Equal(1, BobiGame.Level);
				Assert.Equal(1, BobiGame.Bobi.x);
				page.Close();

				Start();
				Assert.Equal(other, BobiGame.LevelFile);
				Assert.Equal(15, BobiGame.Bobi.y);
			}
			finally
			{
				File.Delete(other);
			}
		}
	}
}
