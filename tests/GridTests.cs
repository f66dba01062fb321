/*
 * xUnit checks of BlockGrid in the scene that ExampleScene builds: the starting board, falling
 * pieces, row and column clears, bombs, single blocks, enabling and coins. Each test calls Build,
 * which resets the shared scene, so a test sees only its own objects. Game time moves only through
 * SceneLoop.Run, Step or StepUntil, in steps of 0.02 s, and a drop tick is expected to take
 * between 1 and 1.1 s. The board is 8 by 10 with x first; its outer ring holds id -1 except at
 * Openings.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static Helpers;

public class GridTests
{
	/// <summary>
	/// The four cells of the outer ring, at columns 0 and 7 in rows 2 and 3, that stay at id 0.
	/// </summary>
	private static readonly int2[] Openings = { new int2(0, 2), new int2(0, 3), new int2(7, 2), new int2(7, 3) };

	[Fact]
	public void TheStartBuildsTheBorderedBoardAndItsFirstPiece()
	{
		var grid = new ExampleScene().Build().Grid;

		var border = new HashSet<int2>();
		for (int x = 0; x < 8; x++)
			for (int y = 0; y < 10; y++)
			{
				var cell = new int2(x, y);
				// For example (0, 5) is border and expects -1, while (0, 2) is an opening and
				// expects 0, like every inner cell.
				if ((x == 0 || y == 0 || x == 7 || y == 9) && !Openings.Contains(cell)) border.Add(cell);
				Assert.Equal(border.Contains(cell) ? -1 : 0, grid.myBlockMatrix[x, y].id);
			}
		// Tile objects are drawn exactly on the border cells and nowhere else at the start.
		Assert.Equal(border, Drawn().Keys.ToHashSet());

		StepUntil(() => grid.Cells(2).Count > 0, 1.1f);
		Assert.Equal(grid.startPos.y - 1, grid.Top(2));
	}

	[Fact]
	public void APieceFallsARowEachDropTickAndRestsOnTheFloor()
	{
		var grid = FirstPiece(ExampleScene.O);
		var columns = grid.Cells(2).Select(c => c.x).Distinct().ToArray();
		// Each pass waits for one drop, which must come 1 to 1.1 s after the last, and the piece
		// must keep its columns.
		for (int top = grid.Top(2); top > 2; top--)
		{
			float dropTime = Time.time;
			StepUntil(() => grid.Top(2) != top, 1.1f);
			Assert.Equal(top - 1, grid.Top(2));
			Assert.InRange(Time.time - dropTime, 1f, 1.1f);
			Assert.Equal(columns, grid.Cells(2).Select(c => c.x).Distinct().ToArray());
		}
		SceneLoop.Run(3);
		// Row 0 is the floor border, so the piece rests with its bottom in row 1 and all four
		// cells intact.
		Assert.Equal(1, grid.Bottom(2));
		Assert.Equal(4, grid.Cells(2).Count);
	}

	[Fact]
	public void AFullRowIsClearedAndOnlyTheBlocksAboveItMoveDown()
	{
		var grid = new ExampleScene { Shapes = new[] { ExampleScene.I } }.Build().Grid;
		// Rows 5 down to 1, columns 1 to 6. The I piece falls into column 3 and fills row 3.
		Lay(grid, "##....", ".#.###", "##.###", "#####.", "###.##");
		// Column 3 is empty in rows 3 to 5, so the three-cell piece lands there and fills row 3.
		StepUntil(() => grid.Cells(2).Count == 3 && grid.Bottom(2) == 3);
		// The row clears on the first drop tick on which the piece cannot fall.
		float landed = Time.time;
		// The piece dropping to two cells shows that its cell in row 3 was cleared.
		StepUntil(() => grid.Cells(2).Count == 2);
		Assert.InRange(Time.time - landed, 1f, 1.1f);

		// Worked through: row 5 "##...." plus the piece cell at column 3 drops to row 4 as
		// "###...", and row 4 ".#.###" plus the piece drops to row 3 as ".#####", while rows 2 and
		// 1 stay put.
		Assert.Equal(new[] { "......", "###...", ".#####", "#####.", "###.##" }, Rows(grid));
		// Exactly the six inner cells of the cleared row get a BlockClear effect.
		Assert.Equal(Enumerable.Range(1, 6).Select(x => new int2(x, 3)).ToHashSet(), Effects(BlockGridVFX.VisualEffectType.BlockClear).Keys.ToHashSet());
	}

	[Fact]
	public void ClearingAColumnLeavesDeathCellsForHalfASecondAndDropsTheBlocksBesideIt()
	{
		var scene = new ExampleScene().Build();
		var grid = scene.Grid;
		// Blocks at (1, 2), (2, 2) and (2, 1); clearing column 2 leaves (1, 2) above an empty (1,
		// 1).
		Lay(grid, "......", "......", "......", "##....", ".#....");

		grid.ClearColLine(2);
		for (int y = 1; y < 9; y++)
		{
			Assert.Equal(scene.Tiles.GetDeathBlock(), grid.myBlockMatrix[2, y].blockType);
			Assert.Equal(scene.Tiles.GetCoinBlock(), grid.myBlockMatrix[2, y].id);
		}
		// The floor border at row 0 is left as it was.
		Assert.Equal(-1, grid.myBlockMatrix[2, 0].id);
		Assert.True(grid.IsActiveBlock(new int2(1, 2)));

		SceneLoop.Run(0.6f);
		// Within 0.6 s no cell of column 2 keeps the death type and coin id it was given.
		Assert.All(Enumerable.Range(1, 8), y => Assert.Equal(0, grid.myBlockMatrix[2, y].id + grid.myBlockMatrix[2, y].blockType));
		// The block left at (1, 2) falls into (1, 1) within a drop tick.
		StepUntil(() => !grid.IsEmptyBlock(grid.myBlockMatrix[1, 1].id), 1.1f);
		Assert.True(grid.IsEmptyBlock(grid.myBlockMatrix[1, 2].id));
	}

	[Fact]
	public void ABombClearsTheAreaAroundItAndSetsOffABombInside()
	{
		var scene = new ExampleScene().Build();
		var grid = scene.Grid;
		int bomb = scene.Tiles.GetBombBlock();
		grid.AddBlockSingle(new int2(2, 1), bomb, false);
		grid.AddBlockSingle(new int2(3, 2), bomb, false);
		grid.AddBlockSingle(new int2(4, 3), 1, false);
		grid.AddBlockSingle(new int2(5, 1), 1, false);

		// Removing (2, 1) sets off its bomb.
		grid.RemoveBlock(new int2(2, 1), true);

		var hit = new HashSet<int2>();
		for (int x = 1; x < 7; x++)
			for (int y = 1; y < 9; y++)
				if (grid.myBlockMatrix[x, y].blockType == scene.Tiles.GetDeathBlock()) hit.Add(new int2(x, y));
		// Worked through: the bomb at (2, 1) hits x 1 to 3, y 1 to 2, and sets off the bomb at (3,
		// 2), which hits x 2 to 4, y 1 to 3, reaching (4, 3); row 0 is never hit, and (5, 1) lies
		// outside both areas.
		var expected = new HashSet<int2>();
		for (int x = 1; x <= 3; x++) for (int y = 1; y <= 2; y++) expected.Add(new int2(x, y));
		for (int x = 2; x <= 4; x++) for (int y = 1; y <= 3; y++) expected.Add(new int2(x, y));
		Assert.Equal(expected, hit);
		Assert.Equal(expected, Effects(BlockGridVFX.VisualEffectType.Explosion).Keys.ToHashSet());
		Assert.All(Enumerable.Range(0, 8), x => Assert.Equal(-1, grid.myBlockMatrix[x, 0].id));
		Assert.Equal(1, grid.myBlockMatrix[5, 1].id);
	}

	[Fact]
	public void SingleBlocksAreAddedAndRemovedWithTheirTileObjects()
	{
		var scene = new ExampleScene().Build();
		var grid = scene.Grid;
		grid.AddBlockSingle(new int2(2, 3), 4, false);
		grid.AddBlockSingle(new int2(5, 3), scene.Tiles.GetCoinBlock(), true);

		Assert.Equal(1, grid.myBlockMatrix[2, 3].id);
		// Tile 4 is Yellow, so its clone is what is drawn there.
		Assert.Equal("Yellow(Clone)", Drawn()[new int2(2, 3)]);
		// A coin added this way counts as an empty cell but still has a tile object.
		Assert.True(grid.IsEmptyBlock(grid.myBlockMatrix[5, 3].id));
		Assert.Equal("Coin(Clone)", Drawn()[new int2(5, 3)]);

		grid.RemoveBlock(new int2(2, 3), true);
		Assert.Equal(0, grid.myBlockMatrix[2, 3].id);
		Assert.False(Drawn().ContainsKey(new int2(2, 3)));
	}

	[Fact]
	public void ADisabledBoardStandsStillUntilItIsEnabled()
	{
		var scene = new ExampleScene().Build();
		StepUntil(() => scene.Grid.Cells(2).Count > 0);
		var before = scene.Ids();

		scene.Grid.SetEnabled(false);
		// Six seconds would span several drop ticks, yet no id changes while the board is
		// disabled.
		SceneLoop.Run(6);
		Assert.Equal(before, scene.Ids());

		scene.Grid.SetEnabled(true);
		SceneLoop.Run(0.1f);
		Assert.NotEqual(before, scene.Ids());
	}

	[Fact]
	public void CoinsFallIntoTheLowestFreeCellOfEveryInnerColumnAndPiecesPassThem()
	{
		// Only the O shape, with seed 4 fixing which pieces and coins come.
		var scene = new ExampleScene { Seed = 4, Shapes = new[] { ExampleScene.O } }.Build();
		var grid = scene.Grid;
		int coin = scene.Tiles.GetCoinBlock();
		grid.AddBlockSingle(new int2(3, 1), coin, true);
		grid.AddBlockSingle(new int2(4, 4), coin, true);
		StepUntil(() => grid.Cells(2).Count > 0 && grid.Bottom(2) == 1);
		Assert.Equal(4, grid.Cells(2).Count);

		var columns = new HashSet<int>();
		var previous = scene.Ids();
		// At most 20000 steps, 400 s of game time, stopping once coins have landed in all six
		// inner columns.
		for (int step = 0; step < 20000 && columns.Count < 6; step++)
		{
			SceneLoop.Step();
			var ids = scene.Ids();
			for (int x = 0; x < 8; x++)
				for (int y = 0; y < 10; y++)
					if (ids[x, y] == coin && previous[x, y] != coin && grid.GetBlockType(new int2(x, y)) == coin)
					{
						Assert.InRange(x, 1, 6);
						Assert.True(grid.IsEmptyBlock(previous[x, y]));
						// Every cell below the coin in its column is filled, so it sits in the
						// lowest free cell.
						Assert.All(Enumerable.Range(0, y), below => Assert.False(grid.IsEmptyBlock(ids[x, below])));
						columns.Add(x);
					}
			previous = ids;
		}
		Assert.Equal(6, columns.Count);
	}

	/// <summary>Lays plain blocks, given as rows from the top down ending at row 1.</summary>
	private static void Lay(BlockGrid grid, params string[] rows)
	{
		// With five rows, rows[0] is row 5 and the last row is row 1; character index x - 1 is
		// column x, so rows start past the left wall.
		for (int r = 0; r < rows.Length; r++)
			for (int x = 1; x <= rows[r].Length; x++)
				if (rows[r][x - 1] == '#') grid.AddBlockSingle(new int2(x, rows.Length - r), 1, false);
	}

	private static string[] Rows(BlockGrid grid)
	{
		// Rows 5 down to 1 over columns 1 to 6, '#' for a filled cell and '.' for an empty one, in
		// the same layout that Lay takes.
		return Enumerable.Range(1, 5).Reverse().Select(y => new string(Enumerable.Range(1, 6)
			.Select(x => grid.IsEmptyBlock(grid.myBlockMatrix[x, y].id) ? '.' : '#').ToArray())).ToArray();
	}
}
