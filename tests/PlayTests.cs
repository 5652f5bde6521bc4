/*
 * Plays the default levels through held keys and timer ticks and checks walking, jumping, gold
 * pickup, doors, falls, spikes, the vanishing floors and the moving plate. Positions are map
 * cells, with y growing downward.
 */
using System.Windows.Forms;
using Xunit;

namespace BobiPocketPC.Tests
{
	public class PlayTests : GameTest
	{
		[Fact]
		public void ArrowKeysWalkTurnJumpAndFallUntilSolid()
		{
			MainPage page = Start();
			Hold(page, Keys.Right, 1);
			Assert.Equal(11, Bobi.x);
			// The first Left press only turns the hero to face left; only a second press walks.
			Hold(page, Keys.Left, 1);
			Assert.Equal(BobiGame.ElementDirections.left, Bobi.direction);
			Assert.Equal(11, Bobi.x);
			Hold(page, Keys.Left, 1);
			Assert.Equal(10, Bobi.x);

			// Up queues three steps up and two forward, so facing left the five ticks take (10,
			// 21) to (8, 18).
			Hold(page, Keys.Up, 1);
			Tick(4);
			Assert.Equal(new[] { 8, 18 }, new int[] { Bobi.x, Bobi.y });
			// Three more ticks bring him down to row 21, and he stays there because the cell below
			// is solid.
			Tick(3);
			Assert.Equal(21, Bobi.y);
			Tick(3);
			Assert.Equal(21, Bobi.y);

			// After a turn to the right, holding Right for thirty ticks stops at x 28, the last
			// column the hero can walk to.
			Hold(page, Keys.Right, 1);
			Hold(page, Keys.Right, 30);
			Assert.Equal(28, Bobi.x);
		}

		[Fact]
		public void GoldIsTakenOnTheFloorAndByJumping()
		{
			MainPage page = Start();
			// From x 10, five steps take one gold: the count drops to one, the status shows it,
			// and one picture leaves the game box, which holds 34 at start.
			Hold(page, Keys.Right, 5);
			Assert.Equal(1, BobiGame.LeftGolds);
			Assert.Equal("Золото: 1", page.statusBar.Text);
			Assert.Equal(33, page.groupBoxGame.Controls.Count);

			// From x 17 the jump rises to row 18, and its two forward steps reach column 19, where
			// the last gold is taken in the air and its cell turns empty.
			Hold(page, Keys.Right, 2);
			Hold(page, Keys.Up, 1);
			Tick(4);
			Assert.Equal(0, BobiGame.LeftGolds);
			Assert.Equal("Все золото собрано, войди в дверь.", page.statusBar.Text);
			Assert.Equal(BobiGame.LevelObjects.none, BobiGame.GetLevelElement(19, 18));
		}

		[Fact]
		public void DoorLeadsOnOnlyWithAllGoldAndWrapsAfterTheLastLevel()
		{
			MainPage page = Start();
			// At x 26, with gold still left, standing on the door does nothing.
			Bobi.x = 24;
			Hold(page, Keys.Right, 2);
			Assert.Equal(1, BobiGame.Level);

			// With no gold left, the next tick moves on to level 2.
			BobiGame.LeftGolds = 0;
			Tick(1);
			Assert.Equal(2, BobiGame.Level);
			Assert.Equal("Уровень: 2", page.statusBar.Text);

			// x 27 is level 2's door, and passing it on the last level wraps to level 1 at its
			// start, x 10.
			Bobi.x = 27;
			BobiGame.LeftGolds = 0;
			Tick(1);
			Assert.Equal(1, BobiGame.Level);
			Assert.Equal(10, Bobi.x);
		}

		[Fact]
		public void FallingOutGoesBackOneLevelButNeverBelowOne()
		{
			MainPage page = Start();
			LoadLevel(2);
			// Walking off level 2 and falling out sends the game back to level 1, restarted at
			// (10, 21).
			Hold(page, Keys.Right, 3);
			Tick(7);
			Assert.Equal(1, BobiGame.Level);
			Assert.Equal(new[] { 10, 21 }, new int[] { Bobi.x, Bobi.y });

			// Falling out of level 1 from x 5 keeps level 1 and only restarts it.
			Bobi.x = 5;
			Tick(2);
			Assert.Equal(1, BobiGame.Level);
			Assert.Equal(new[] { 10, 21 }, new int[] { Bobi.x, Bobi.y });
		}

		[Fact]
		public void SpikesKillAndRestartTheLevel()
		{
			Start();
			LoadLevel(2);
			Bobi.x = 16;
			// At x 16 on level 2 the hero lands on spikes at row 21 after seven ticks. The eleven
			// actions then queued run out before the level restarts at (1, 15).
			Tick(7);
			Assert.Equal(21, Bobi.y);
			Assert.Equal(11, BobiGame.BobiActions.Count);
			Tick(11);
			Assert.Equal(2, BobiGame.Level);
			Assert.Equal(new[] { 1, 15 }, new int[] { Bobi.x, Bobi.y });
		}

		[Fact]
		public void VanishingFloorsSwitchOneAtATimeInTurn()
		{
			Start();
			for (int turn = 0; turn < 8; turn++)
			{
				// Each turn, one of the six floors keeps its state for five ticks and flips on the
				// sixth, map cell and picture together; eight turns wrap from the sixth floor back
				// to the first.
				BobiGame.BobiElement floor = (BobiGame.BobiElement)BobiGame.VanishFloors[turn % 6];
				bool wasOn = BobiGame.GetLevelElement(floor.x, 23) == BobiGame.LevelObjects.VanishFloorOn;
				Tick(5);
				Assert.Equal(wasOn, BobiGame.GetLevelElement(floor.x, 23) == BobiGame.LevelObjects.VanishFloorOn);
				Tick(1);
				Assert.Equal(!wasOn, BobiGame.GetLevelElement(floor.x, 23) == BobiGame.LevelObjects.VanishFloorOn);
				Assert.Equal(!wasOn, floor.Picture.Visible);
			}
		}

		[Fact]
		public void PlateRunsBetweenItsRouteEndsCarryingTheHero()
		{
			Start();
			LoadLevel(2);
			// The plate runs between x 8 and x 18, ten ticks each way, and carries the hero at row
			// 15; picture left 144 is 18 cells of 8 pixels.
			Bobi.x = 8;
			Tick(10);
			Assert.Equal(18, BobiGame.Plate.x);
			Assert.Equal(BobiGame.ElementDirections.left, BobiGame.Plate.direction);
			Assert.Equal(new[] { 18, 15 }, new int[] { Bobi.x, Bobi.y });
			Assert.Equal(144, BobiGame.Plate.Picture.Left);
			Tick(10);
			Assert.Equal(8, BobiGame.Plate.x);
			Assert.Equal(BobiGame.ElementDirections.right, BobiGame.Plate.direction);
			Assert.Equal(new[] { 8, 15 }, new int[] { Bobi.x, Bobi.y });
		}
	}
}
