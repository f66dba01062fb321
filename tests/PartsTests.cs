/*
 * Checks the grid's supporting parts: the slot reels and drop pool, effect pooling, shape
 * selection, tile lookups, the background and the matrix debugger. Most tests build an
 * ExampleScene and advance it with StepUntil or SceneLoop, then assert on transforms, pool
 * contents and lookup results. Tests that depend on random draws seed UnityEngine.Random first, so
 * their outcome is repeatable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static Helpers;
using Effect = BlockGridVFX.VisualEffectType;

public class PartsTests
{
	[Fact]
	public void TheReelsSpinDownToTheirWinnersWhichMakeUpTheDropPool()
	{
		// The reel template stands 3 above the slot machine, at 17.
		var scene = new ExampleScene { ReelHeight = 3 }.Build();
		// Two rounds: the reels spin once from the build, and RespinBlockPoolServerRpc at the end
		// of the first round starts the second spin.
		for (int spin = 0; spin < 2; spin++)
		{
			Assert.False(scene.Grid.CheckCanSpin());
			var last = scene.Slots.slotObjects.Select(reel => reel.transform.position.y).ToArray();
			StepUntil(() =>
			{
				for (int i = 0; i < 3; i++)
				{
					float y = scene.Slots.slotObjects[i].transform.position.y;
					// The reels may only slide down at up to 40 units per second of fixed-step
					// time, plus a small tolerance, so a teleport to the result fails here.
					Assert.True(last[i] - y <= 40 * SceneLoop.FixedStep + 0.001f, "a reel jumped down");
					last[i] = y;
				}
				return scene.Grid.CheckCanSpin();
			}, 3);

			// Each reel's winner is the child that sits exactly at y 17. Single fails if no child,
			// or more than one child, is at that height.
			var winners = scene.Slots.slotObjects.Select(reel => Enumerable.Range(0, reel.transform.childCount)
				.Select(reel.transform.GetChild).Single(item => Math.Abs(item.position.y - 17) < 0.001f)
				.GetComponent<SlotItem>().GetTileBlock().id).ToHashSet();
			// Besides the winners, the expected pool holds the default tile base and, when the
			// conveyor won, its left-facing variant.
			winners.Add(scene.Tiles.GetDefaultTileBase());
			if (winners.Contains(scene.Tiles.GetConveyor())) winners.Add(scene.Tiles.GetConveyorLeft().id);
			// 300 draws should reach every pool id and nothing outside it.
			Assert.Equal(winners, scene.Pool.GetRandomDropBlockType(300).ToHashSet());

			scene.Grid.RespinBlockPoolServerRpc();
		}
	}

	[Fact]
	public void EachEffectIsPutAwayAfterItsOwnDurationAndUsedAgain()
	{
		var scene = new ExampleScene().Build();
		// The durations differ, so the effects expire one after another and each expiry can be
		// timed on its own.
		var durations = new Dictionary<Effect, float> { [Effect.BlockClear] = 0.4f, [Effect.Explosion] = 0.6f, [Effect.Honey] = 0.8f };
		var spawned = new Dictionary<Effect, ParticleSystem>();
		foreach (var type in durations.Keys)
		{
			scene.Effects.SpawnVFX(new Vector3(1, 1, 0), type);
			spawned[type] = Effects(type).Values.Single();
		}
		foreach (var (type, duration) in durations.OrderBy(d => d.Value))
		{
			StepUntil(() => !spawned[type].gameObject.activeSelf, 1);
			// Time.time is compared directly, so the scene's clock starts near zero. The 0.03
			// allows for the step on which the deactivation is seen.
			Assert.InRange(Time.time, duration, duration + 0.03f);
		}

		foreach (var type in durations.Keys)
		{
			scene.Effects.SpawnVFX(new Vector3(2, 2, 0), type);
			// Spawning again must return the same deactivated ParticleSystem rather than a new
			// clone.
			Assert.Same(spawned[type], Effects(type).Values.Single());
		}
	}

	[Fact]
	public void AShapeIsDrawnByItsChanceAndAnEmptySelectorThrows()
	{
		var selector = ScriptableObject.CreateInstance<BlockSelector>();
		var likely = ExampleScene.Shape(new int3(1, 0, 0), default, default, 3);
		var unlikely = ExampleScene.Shape(new int3(0, 1, 0), default, default, 1);
		ExampleScene.Set(selector, "blockGroups", new List<BlockGroup> { likely, unlikely });
		UnityEngine.Random.InitState(3);
		// Weights 3 to 1 give an expected 300 of 400 draws for id 1, and 260 to 340 allows for the
		// spread. Seed 3 fixes the draws.
		Assert.InRange(Enumerable.Range(0, 400).Count(_ => selector.GetRandomBlock()[0, 0].id == 1), 260, 340);

		ExampleScene.Set(selector, "blockGroups", new List<BlockGroup>());
		Assert.Throws<InvalidOperationException>(() => selector.GetRandomBlock());
	}

	[Fact]
	public void ThePoolHoldsTheThreeSetDrawsTheConveyorsLeftBlockAndTheRequiredBlocks()
	{
		var scene = new ExampleScene().Build();
		var tiles = scene.Tiles;
		bool conveyorDrawn = false;
		// Twenty seeds give varied draws, and conveyorDrawn checks that at least one seed covered
		// the conveyor branch.
		for (int seed = 0; seed < 20; seed++)
		{
			UnityEngine.Random.InitState(seed);
			int[] draws = scene.Pool.GetNewBlockPool();
			Assert.Equal(3, draws.Length);
			Assert.All(draws, id => Assert.Contains(tiles.GetSetBlocks(), block => block.id == id));
			var pool = draws.Concat(tiles.GetRequiredBlocks().Select(block => block.id)).ToHashSet();
			if (draws.Contains(tiles.GetConveyor()))
			{
				conveyorDrawn = true;
				pool.Add(tiles.GetConveyorLeft().id);
			}
			Assert.Equal(pool, scene.Pool.GetRandomDropBlockType(300).ToHashSet());
		}
		Assert.True(conveyorDrawn);
	}

	[Fact]
	public void TileLookupsFindTheirBlocksAndFallBackForUnknownIds()
	{
		var scene = new ExampleScene().Build();
		var tiles = scene.Tiles;
		var bomb = tiles.GetDropBlocks().Single(block => block.id == tiles.GetBombBlock());

		var prizes = Enumerable.Range(0, 50).Select(_ => tiles.GetRandomPrizeBlockType()).ToHashSet();
		Assert.Equal(tiles.GetPrizeBlocks().Select(block => block.id).ToHashSet(), prizes);
		// Once the frequent block has been drawn, every later draw is the other block.
		var (red, blue) = (tiles.GetSetBlocks()[0], tiles.GetSetBlocks()[1]);
		Assert.All(tiles.GetRandomBlockType(50, new List<TileBlock> { red, blue }, red), id => Assert.Contains(id, new[] { red.id, blue.id }));
		Assert.Same(bomb.tile, tiles.GetTileType(bomb.id));
		// Id 15 is unknown here, so the lookup falls back to the default tile.
		Assert.Same(tiles.GetDefaultTileBlockBase().tile, tiles.GetTileType(15));

		bomb.modifiers.Add(ScriptableObject.CreateInstance<BlockModifier>());
		Assert.Same(bomb.modifiers, tiles.RequestBlockModifier(bomb.id));
		Assert.Null(tiles.RequestBlockModifier(15));
		// An unknown id becomes null in its own position, so the result stays aligned with the
		// input ids.
		Assert.Equal(new[] { bomb, null }, scene.Pool.GetTilesFromId(new[] { bomb.id, 15 }));
	}

	[Fact]
	public void TheBackgroundCoversTheGridBehindTheBlocks()
	{
		var scene = new ExampleScene().Build();
		var background = scene.Background.transform;
		var material = background.GetComponent<MeshRenderer>().material;
		// For an 8 by 10 grid the centre is at ((8-1)/2, (10-1)/2) = (3.5, 4.5), and the
		// background sits 0.1 behind the blocks in z.
		AssertNear(new Vector3(3.5f, 4.5f, 0.1f), background.position);
		AssertNear(new Vector3(0.8f, 1, 1), background.localScale);
		Assert.Equal(new Vector4(8, 10, 0, 0), material.GetVector("_Tiling"));

		// With material editing off, the tiling keeps the old 8 by 10 after the resize. The
		// position still follows the parent plus the 6 by 4 centre: (10+2.5, 20+1.5, 5+0.1).
		ExampleScene.Set(scene.Background, "editMaterialProperties", false);
		background.parent.position = new Vector3(10, 20, 5);
		scene.Grid.gridDimensions = new int2(6, 4);
		scene.Background.MatchBlockMatrixDimensions();
		AssertNear(new Vector3(12.5f, 21.5f, 5.1f), background.position);
		Assert.Equal(new Vector4(8, 10, 0, 0), material.GetVector("_Tiling"));
	}

	[Fact]
	public void TheDebuggerLogsTheMatrixRowByRow()
	{
		var console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		// The output is restored in finally, so a throw cannot leave later tests writing into this
		// StringWriter.
		try
		{
			BlockMatrixDebugger.DebugMyBlockMatrix(new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, new int2(2, 3));
		}
		finally
		{
			Console.SetOut(console);
		}
		// The first index is x. For dimensions (2, 3), each y gives one bracket of the values at x
		// 0 and x 1, so y 0 prints [1, 4].
		Assert.Equal("[1, 4], [2, 5], [3, 6], ", output.ToString().TrimEnd('\n', '\r'));
	}

	private static void AssertNear(Vector3 expected, Vector3 actual)
	{
		Assert.Equal(expected.x, actual.x, 0.001f);
		Assert.Equal(expected.y, actual.y, 0.001f);
		Assert.Equal(expected.z, actual.z, 0.001f);
	}
}
