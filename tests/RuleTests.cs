/*
 * Checks the map and movement rules directly on BobiGame, without keys or ticks: how cells outside
 * the map read, when CheckGo allows a step, and what KeyPressed queues.
 */
using System.Windows.Forms;
using Xunit;

namespace BobiPocketPC.Tests
{
	public class RuleTests : GameTest
	{
		[Fact]
		public void EdgesReadAsSolidButColumnMinusOneAndOnlyPositiveCellsBlock()
		{
			Start();
			// Cells outside the map read as Floor, except column -1, which reads as none.
			Assert.Equal(BobiGame.LevelObjects.none, BobiGame.GetLevelElement(-1, 21));
			Assert.Equal(BobiGame.LevelObjects.Floor, BobiGame.GetLevelElement(-2, 21));
			Assert.Equal(BobiGame.LevelObjects.Floor, BobiGame.GetLevelElement(30, 0));
			Assert.Equal(BobiGame.LevelObjects.Floor, BobiGame.GetLevelElement(0, 24));
			Assert.Equal(BobiGame.LevelObjects.Floor, BobiGame.GetLevelElement(5, -1));
			Assert.Equal(BobiGame.LevelObjects.Floor, BobiGame.GetLevelElement(64, 64));

			// From x 1 a step left is open, but at x 0 it is refused even though column -1 reads
			// as none.
			Bobi.x = 1;
			Assert.True(Bobi.CheckGo(BobiGame.ElementDirections.left));
			Bobi.x = 0;
			Assert.False(Bobi.CheckGo(BobiGame.ElementDirections.left));
			// At (28, 21) right and down are blocked. At x 13 right and up are open, up closes at
			// row 0, down opens at row 19, and direction none is refused.
			Bobi.x = 28;
			Assert.False(Bobi.CheckGo(BobiGame.ElementDirections.right));
			Assert.False(Bobi.CheckGo(BobiGame.ElementDirections.down));
			Bobi.x = 13;
			Assert.True(Bobi.CheckGo(BobiGame.ElementDirections.right));
			Assert.True(Bobi.CheckGo(BobiGame.ElementDirections.up));
			Bobi.y = 0;
			Assert.False(Bobi.CheckGo(BobiGame.ElementDirections.up));
			Bobi.y = 19;
			Assert.True(Bobi.CheckGo(BobiGame.ElementDirections.down));
			Assert.False(Bobi.CheckGo(BobiGame.ElementDirections.none));
		}

		[Fact]
		public void KeysQueueAJumpAHopOrATurnOnlyWhenIdle()
		{
			Start();
			// Up from idle queues a jump of three ups and two steps in the facing direction; while
			// actions remain, another key adds nothing.
			BobiGame.KeyPressed(Keys.Up);
			Assert.Equal(new[] { "up", "up", "up", "right", "right" }, BobiGame.BobiActions.ToArray());
			BobiGame.KeyPressed(Keys.Left);
			Assert.Equal(5, BobiGame.BobiActions.Count);

			BobiGame.BobiActions.Clear();
			// Left while facing right queues only a turn, and Down while facing left queues a hop
			// of one up and two lefts.
			BobiGame.KeyPressed(Keys.Left);
			Assert.Equal(new[] { "turnleft" }, BobiGame.BobiActions.ToArray());
			BobiGame.BobiActions.Clear();
			Bobi.direction = BobiGame.ElementDirections.left;
			BobiGame.KeyPressed(Keys.Down);
			Assert.Equal(new[] { "up", "left", "left" }, BobiGame.BobiActions.ToArray());
		}
	}
}
