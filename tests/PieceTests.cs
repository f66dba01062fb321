/*
 * Moves, turns and drops falling pieces through BlockGrid's RPC methods and scene steps, and reads
 * their cells back with the Helpers queries. Piece ids are sequential: the first piece is id 2 and
 * the next piece is id 3. Tests either wait for the first piece with FirstPiece or build a scene
 * and drive it step by step.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static Helpers;

public class PieceTests
{
	[Fact]
	public void APieceMovesAColumnAndIsRefusedByTheWallAnOpeningAndABlock()
	{
		var grid = FirstPiece(ExampleScene.O);
		// The O piece spawns with its left column at 3. It moves right to 4, then left to 1, and
		// the last left shift is refused by the wall.
		foreach (var (direction, left) in new[] { (Direction.Right, 4), (Direction.Left, 3), (Direction.Left, 2), (Direction.Left, 1), (Direction.Left, 1) })
		{
			grid.ShiftMatrixBlockGroupServerRpc(2, direction);
			Assert.Equal(left, grid.Left(2));
		}

		StepUntil(() => grid.Bottom(2) == 2);
		grid.ShiftMatrixBlockGroupServerRpc(2, Direction.Left);
		Assert.Equal(1, grid.Left(2));

		// The O covers columns 1 and 2, so a block at (3, 2) stands directly to its right.
		grid.AddBlockSingle(new int2(3, 2), 1, false);
		grid.ShiftMatrixBlockGroupServerRpc(2, Direction.Right);
		Assert.Equal(1, grid.Left(2));

		// After two seconds the piece rests on row 1 with all four cells.
		SceneLoop.Run(2);
		Assert.Equal(1, grid.Bottom(2));
		Assert.Equal(4, grid.Cells(2).Count);
	}

	[Fact]
	public void PiecesRotateWholeAndRotationsIntoABlockTheWallOrTheFloorAreRefused()
	{
		foreach (var shape in new[] { ExampleScene.I, ExampleScene.L, ExampleScene.J })
		{
			var grid = FirstPiece(shape);
			int count = grid.Cells(2).Count;
			string start = grid.Shape(2);
			var seen = new HashSet<string>();
			for (int turn = 0; turn < 4; turn++)
			{
				grid.RotateBlockServerRpc(2);
				Assert.Equal(count, grid.Cells(2).Count);
				seen.Add(grid.Shape(2));
			}
			Assert.Equal(start, grid.Shape(2));
			// Four turns come back to the start. Three-cell shapes show only two distinct
			// orientations, while the others show four.
			Assert.Equal(count == 3 ? 2 : 4, seen.Count);

			grid.RotateBlockServerRpc(2);
			string turned = grid.Shape(2);
			StepUntil(() => grid.Bottom(2) == 1);
			SceneLoop.Run(2);
			// Landing must not change the orientation that was set by the last turn.
			Assert.Equal(turned, grid.Shape(2));
		}

		var bar = FirstPiece(ExampleScene.I);
		string upright = bar.Shape(2);
		// Three right shifts bring the bar against the right wall, where a turn is refused.
		for (int i = 0; i < 3; i++) bar.ShiftMatrixBlockGroupServerRpc(2, Direction.Right);
		bar.RotateBlockServerRpc(2);
		Assert.Equal(upright, bar.Shape(2));

		bar.ShiftMatrixBlockGroupServerRpc(2, Direction.Left);
		bar.ShiftMatrixBlockGroupServerRpc(2, Direction.Left);
		// After moving two columns left, column 6 at the bar's top row is where the turn would
		// need room.
		var block = new int2(6, bar.Top(2));
		bar.AddBlockSingle(block, 1, false);
		bar.RotateBlockServerRpc(2);
		Assert.Equal(upright, bar.Shape(2));

		bar.RemoveBlock(block, true);
		bar.RotateBlockServerRpc(2);
		string flat = bar.Shape(2);
		Assert.NotEqual(upright, flat);
		// On the floor, turning back to upright would go below row 1, so the turn is refused.
		StepUntil(() => bar.Bottom(2) == 1);
		bar.RotateBlockServerRpc(2);
		Assert.Equal(flat, bar.Shape(2));

		// The shift that follows a turn also stops at the right and bottom edges.
		var section = new block[3, 3];
		section[1, 1].id = 1;
		// The section's second index grows downward: the centre cell goes right to (2, 1), then
		// down to (2, 2).
		BlockMatrixOperations.ShiftRecursive(ref section, new int2(3, 3), 0, Direction.Right);
		BlockMatrixOperations.ShiftRecursive(ref section, new int2(3, 3), 0, Direction.Down);
		Assert.Equal(1, section[2, 2].id);
	}

	[Fact]
	public void AFastPieceFallsEveryFastDropAndTheNextPieceWaitsUntilItLeavesTheSpawnArea()
	{
		var grid = FirstPiece(ExampleScene.O);
		bool filled = false;
		grid.FilledGrid.AddListener(() => filled = true);
		grid.AddToFastLaneServerRpc(2);

		var drops = new List<float>();
		int top = grid.Top(2);
		StepUntil(() =>
		{
			if (grid.Top(2) != top) drops.Add(Time.time);
			top = grid.Top(2);
			// The next piece is not placed while the fast piece is within three rows of the spawn row.
			if (grid.Cells(3).Count > 0) Assert.True(top < grid.startPos.y - 3);
			return grid.Bottom(2) == 1;
		});
		// Consecutive one-row drops of the fast piece come 0.5 to 0.55 seconds apart.
		Assert.All(drops.Zip(drops.Skip(1), (a, b) => b - a), interval => Assert.InRange(interval, 0.5f, 0.55f));
		// Once the fast piece has landed, the next piece appears within 1.1 seconds, and the grid
		// is not reported as filled.
		StepUntil(() => grid.Cells(3).Count > 0, 1.1f);
		Assert.False(filled);
	}

	[Fact]
	public void TheNextPieceCannotSpawnOnAFullGridAndTheRoundEnds()
	{
		var grid = new ExampleScene { Shapes = new[] { ExampleScene.O } }.Build().Grid;
		bool filled = false;
		grid.FilledGrid.AddListener(() => filled = true);
		// Rows 1 to 5 are filled across columns 1 to 6, leaving one gap per row on the diagonal.
		for (int y = 1; y <= 5; y++)
			for (int x = 1; x <= 6; x++)
				if (x != y) grid.AddBlockSingle(new int2(x, y), 1, false);
		StepUntil(() => grid.Cells(2).Count > 0);
		grid.AddToFastLaneServerRpc(2);

		StepUntil(() => filled);
		// The landed piece leaves no room to spawn, so FilledGrid fires and piece 3 never appears.
		Assert.Empty(grid.Cells(3));
	}

	[Fact]
	public void ANewPieceTakesEachOfItsNineTileDrawsInOrder()
	{
		var full = new int3(1, 1, 1);
		var scene = new ExampleScene { Shapes = new[] { ExampleScene.Shape(full, full, full) } }.Build();
		var grid = scene.Grid;
		// Reseeding before every step means the step that creates the piece starts from seed 7's
		// state.
		StepUntil(() =>
		{
			UnityEngine.Random.InitState(7);
			return grid.Cells(2).Count > 0;
		});

		// The same draws as CreateNewBlock: the shape, the colour, then the nine tiles.
		UnityEngine.Random.InitState(7);
		grid.blockSelector.GetRandomBlock();
		UnityEngine.Random.Range(0, 4);
		int[] drawn = scene.Pool.GetRandomDropBlockType(9);
		// Draw x*3+y goes to column startPos.x+x, row startPos.y-1-y. For example, draw 4 is the
		// centre cell (x 1, y 1).
		for (int x = 0; x < 3; x++)
			for (int y = 0; y < 3; y++)
				Assert.Equal(drawn[x * 3 + y], grid.GetBlockType(new int2(grid.startPos.x + x, grid.startPos.y - 1 - y)));
	}

	[Fact]
	public void PieceIdsSkipTheDeathAndCoinIdsAndTheNextPieceLandsWhole()
	{
		var grid = new ExampleScene { Shapes = new[] { ExampleScene.O } }.Build().Grid;
		// The round has queued id 2; this counts on to 16, then queues the next piece.
		for (int i = 0; i < 15; i++) grid.QueueNewBlockServerRpc(0);

		// The piece that spawns is id 19, so two ids are passed over.
		StepUntil(() => grid.Cells(19).Count > 0);
		SceneLoop.Run(8);
		Assert.Equal(4, grid.Cells(19).Count);
		Assert.Equal(1, grid.Bottom(19));
	}
}
