/*
 * Checks the game menu as a player reaches it through the form. It covers picking a level file and
 * getting it back after a restart, the autosave on exit and the restore question on the next
 * start, and New Game. It also covers saving and loading a game through the file dialogs, pausing
 * with focus changes, and the About box. Each answer to a dialog is queued with Answer before the
 * click that opens it.
 */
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
			// Cutting at the level 2 header and renaming it to level 1 gives a file whose only
			// level is the default file's second one, so its start at (1, 15) shows which file is
			// loaded.
			File.WriteAllText(other, levels.Substring(levels.IndexOf("level=2,begin")).Replace("level=2", "level=1"));
			try
			{
				MainPage page = Start();
				// The queued answer types the other file's path into the open dialog and confirms
				// it.
				Answer(box => PickFile(box, other));
				Click(page, "menuItemLoadGame");
				// Loading a level file makes it the current file and starts its first level; x 1
				// differs from the default level 1 start at x 10.
				Assert.Equal(other, BobiGame.LevelFile);
				Assert.Equal(1, BobiGame.Level);
				Assert.Equal(1, Bobi.x);
				page.Close();

				// Start sets LevelFile back to the default, so the picked file showing up again
				// must be read from the stored configuration when the page is made.
				Start();
				Assert.Equal(other, BobiGame.LevelFile);
				Assert.Equal(15, Bobi.y);
			}
			finally
			{
				File.Delete(other);
			}
		}

		[Fact]
		public void ExitSavesSilentlyAndResumeRestoresOnlyOnYes()
		{
			// Five steps right take one gold (two left becomes one), and the ticks after leave the
			// hero at (15, 21); the restore must bring back exactly this.
			MainPage page = Start();
			Hold(page, Keys.Right, 5);
			Tick(6);
			// Exit must write the autosave without opening any box, since no answer is queued
			// here.
			Click(page, "menuItemExit");
			Assert.True(page.IsDisposed);

			string question = null;
			// Yes to the restore question loads the autosave; the caption is kept to check that
			// the box was that question.
			Start(box => { question = box.Text; box.DialogResult = DialogResult.Yes; });
			Assert.Equal("Восстановление игры", question);
			Assert.Equal(new[] { 1, 15, 21, 1 }, new int[] { BobiGame.Level, Bobi.x, Bobi.y, BobiGame.LeftGolds });
			// The saved state also covers the vanishing floor at column 1, row 23: off in the map
			// and its picture hidden.
			Assert.Equal(BobiGame.LevelObjects.VanishFloorOff, BobiGame.GetLevelElement(1, 23));
			Assert.False(((BobiGame.BobiElement)BobiGame.VanishFloors[0]).Picture.Visible);
			Assert.Equal(BobiGame.DefaultLevelFile, BobiGame.LevelFile);

			// No discards the autosave and gives the fresh level 1 start: x 10 with two gold left.
			Start(box => box.DialogResult = DialogResult.No);
			Assert.Equal(new[] { 1, 10, 21, 2 }, new int[] { BobiGame.Level, Bobi.x, Bobi.y, BobiGame.LeftGolds });
		}

		[Fact]
		public void NewGameStartsLevelOneAndResumesPlay()
		{
			MainPage page = Start();
			LoadLevel(2);
			// Pausing on level 2 first shows that New Game both goes back to level 1 at (10, 21)
			// and unpauses, turning the game timer on again.
			Click(page, "menuItemPauseResume");
			Click(page, "menuItemNewGame");
			Assert.Equal("Уровень: 1", page.statusBar.Text);
			Assert.Equal(new[] { 10, 21 }, new int[] { Bobi.x, Bobi.y });
			Assert.False(BobiGame.IsPaused);
			Assert.True(page.GameTimer.Enabled);
		}

		/// <summary>
		/// What a saved game keeps: level, hero position and facing, plate position and direction,
		/// gold left.
		/// </summary>
		static int[] SavedState()
		{
			return new int[] { BobiGame.Level, Bobi.x, Bobi.y, (int)Bobi.direction, BobiGame.Plate.x, (int)BobiGame.Plate.direction, BobiGame.LeftGolds };
		}

		[Fact]
		public void SavedGameIsWrittenAndLoadedBackThroughTheDialogs()
		{
			string saved = Path.Combine(Path.GetTempPath(), "bobi-saved-game.txt");
			try
			{
				MainPage page = Start();
				LoadLevel(2);
				// One step right and thirteen ticks on level 2 put the hero at (2, 15) and the
				// plate at x 14; pausing holds this state while it is saved.
				Hold(page, Keys.Right, 1);
				Tick(13);
				Click(page, "menuItemPauseResume");
				int[] state = SavedState();
				Assert.Equal(new[] { 2, 2, 15, 1, 14, -1, 2 }, state);

				string suggested = null, told = null;
				// Two answers in order: the save dialog, whose suggested name is read before the
				// path is typed, then the box confirming the save, whose caption is kept.
				Answer(box => { suggested = FileNameBox(box).Text; PickFile(box, saved); }, box => told = box.Text);
				Click(page, "menuItemSaveGame");
				// The suggested name joins today's date and the current level number.
				Assert.Equal("MySave-" + DateTime.Now.ToString("yyyyMMdd") + "-Level-2.txt", suggested);
				Assert.Equal("Сохранение игры", told);
				// The save is written in the level file format and starts with a level 1 header
				// even though play was on level 2.
				Assert.StartsWith("level=1,begin", File.ReadAllText(saved));

				// New Game first, so a matching state after loading can only come from the file.
				Click(page, "menuItemNewGame");
				Answer(box => PickFile(box, saved));
				Click(page, "menuItemLoadGame");
				Assert.Equal(state, SavedState());
				// Loading a saved game leaves the default as the current level file, unlike
				// picking a level file in LevelFilePickedIsPlayedAgainAfterRestart.
				Assert.Equal(BobiGame.DefaultLevelFile, BobiGame.LevelFile);
			}
			finally
			{
				File.Delete(saved);
			}
		}

		[Fact]
		public void PauseAndFocusStopPlayAndResumeRestoresTheStatus()
		{
			MainPage page = Start();
			// Pause stops the timer and shows the paused status, and gaining focus while paused
			// must not start it again.
			Click(page, "menuItemPauseResume");
			Assert.Equal("Игра приостановлена", page.statusBar.Text);
			Assert.False(page.GameTimer.Enabled);
			Call(page, "MainPage_GotFocus", page, EventArgs.Empty);
			Assert.False(page.GameTimer.Enabled);
			Click(page, "menuItemPauseResume");
			Assert.Equal("Уровень: 1", page.statusBar.Text);
			Assert.True(page.GameTimer.Enabled);

			// Once unpaused, losing focus stops the timer and getting focus back starts it.
			Call(page, "MainPage_LostFocus", page, EventArgs.Empty);
			Assert.False(page.GameTimer.Enabled);
			Call(page, "MainPage_GotFocus", page, EventArgs.Empty);
			Assert.True(page.GameTimer.Enabled);
		}

		[Fact]
		public void AboutHoldsPlayWhileOpenAndLeavesAPausedGamePaused()
		{
			MainPage page = Start();
			bool playing = true;
			string caption = null;
			// The answer runs while the About box is open, so playing holds the timer state during
			// it; it starts true so the check fails if the answer never runs.
			Answer(box => { caption = box.Text; playing = page.GameTimer.Enabled; });
			Click(page, "menuItemAbout");
			Assert.Equal("О программе", caption);
			Assert.False(playing);
			Assert.True(page.GameTimer.Enabled);

			// With the game paused first, closing About must leave the timer off; the empty answer
			// only lets the box be closed.
			Click(page, "menuItemPauseResume");
			Answer(box => { });
			Click(page, "menuItemAbout");
			Assert.False(page.GameTimer.Enabled);
		}
	}
}
