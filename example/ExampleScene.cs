// Unity's part, done in code: builds the scene (its objects, components and assets, with their
// serialized fields set as Unity's loader would) and starts it with the stand-in's loop. The tests
// build the same scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Mathematics;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Builds a fixed game scene: tile assets and shapes, a slot machine whose reel items are the set
/// blocks, an effects holder, and the grid object with its renderer, pool, starter and background.
/// Serialized fields are wired through Set by reflection. Build resets the scene and seeds Random
/// first, so the same Seed and Shapes replay the same game. Grid, Tiles, Pool, Slots, Effects and
/// Background stay null until Build runs. Objects are created in the order in which Awake and Start
/// are later called on them, and SceneLoop.Begin comes last.
/// </summary>
public class ExampleScene
{
	// Settings that Build reads.
	public int Seed = 1;
	/// <summary>
	/// Read only by Build; because I, O, L and J are properties, each ExampleScene gets new
	/// BlockGroup assets rather than shared ones.
	/// </summary>
	public BlockGroup[] Shapes = { I, O, L, J };
	/// <summary>
	/// Added to the slot machine's height of 14 to place the reel; at the default 0 the reel sits
	/// at (3.5, 14).
	/// </summary>
	public float ReelHeight;

	// The scene, once built.
	public BlockGrid Grid;
	public BlockTileSelector Tiles;
	public BlockSelectorControl Pool;
	public SlotControl Slots;
	public BlockGridVFX Effects;
	public BackgroundGrid Background;

	// The shapes: rowA is the left column, each row listed from the top down.
	public static BlockGroup I => Shape(new int3(1, 1, 1), new int3(0, 0, 0));
	/// <summary>
	/// Four set cells, two in each of rowA and rowB, with rowC left at zero.
	/// </summary>
	public static BlockGroup O => Shape(new int3(1, 1, 0), new int3(1, 1, 0));
	public static BlockGroup L => Shape(new int3(1, 1, 1), new int3(0, 0, 1));
	/// <summary>
	/// The mirror of L: its rowA and rowB are swapped.
	/// </summary>
	public static BlockGroup J => Shape(new int3(0, 0, 1), new int3(1, 1, 1));

	/// <summary>
	/// rowC defaults to all zeros and chance to 1, so two-row shapes need only rowA and rowB.
	/// </summary>
	public static BlockGroup Shape(int3 rowA, int3 rowB, int3 rowC = default, float chance = 1)
	{
		var shape = ScriptableObject.CreateInstance<BlockGroup>();
		shape.rowA = rowA;
		shape.rowB = rowB;
		shape.rowC = rowC;
		shape.blockChance = chance;
		return shape;
	}

	/// <summary>Sets a serialized field, public or private, as Unity's loader does.</summary>
	public static void Set(object target, string field, object value)
	{
		// GetField finds only instance fields reachable from the runtime type. A misspelt name, or
		// a private field declared on a base class, gives null, so this line throws
		// NullReferenceException. A value of the wrong type makes SetValue throw.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	public ExampleScene Build()
	{
		// Destroys the previous scene and resets the clock before anything is created. Random is
		// then seeded before any use.
		SceneLoop.NewScene();
		UnityEngine.Random.InitState(Seed);
		// Created first so that its Awake, which sets NetworkManager.Singleton, runs before
		// GameStarter's Awake calls StartHost on it.
		new GameObject("NetworkManager").AddComponent<NetworkManager>();

		Tiles = ScriptableObject.CreateInstance<BlockTileSelector>();
		// Plain tiles get ids 1 to 5 in list order with chance 1, so id 4 is Yellow.
		var plain = new[] { "Red", "Blue", "Green", "Yellow", "Purple" }.Select((name, i) => Tile(name, i + 1, 1)).ToList();
		// Each key must be the name of a BlockTileSelector field, because the loop below assigns
		// the tile to the field of that name.
		var special = new Dictionary<string, TileBlock>
		{
			["defaultTileBase"] = Tile("Default", 0, 1),
			["bombBlock"] = Tile("Bomb", 6, 0.5f),
			["conveyorBlock"] = Tile("Conveyor", 7, 0.5f),
			["conveyorLeftBlock"] = Tile("Conveyor Left", 8, 0.5f),
			["openSafe"] = Tile("Open Safe", 9, 1),
			["winningSlots"] = Tile("Winning Slots", 10, 1),
			["deathBlock"] = Tile("Death", 17, 0),
			["coinBlock"] = Tile("Coin", 18, 0),
		};
		foreach (var pair in special) Set(Tiles, pair.Key, pair.Value);
		// Seven tiles: the five plain ones plus bomb and conveyor; the same list fills blockSets
		// and the slot reel.
		var setBlocks = plain.Concat(new[] { special["bombBlock"], special["conveyorBlock"] }).ToList();
		Set(Tiles, "doubleSlotsMultiplier", 2f);
		// All thirteen tiles, the plain ones first.
		Set(Tiles, "dropBlocks", plain.Concat(special.Values).ToList());
		Set(Tiles, "prizeBlocks", new List<TileBlock> { special["openSafe"], special["winningSlots"] });
		Set(Tiles, "blockSets", setBlocks);
		Set(Tiles, "requiredBlocks", new List<TileBlock> { special["defaultTileBase"] });
		var selector = ScriptableObject.CreateInstance<BlockSelector>();
		Set(selector, "blockGroups", Shapes.ToList());

		// The slot machine comes first, so that its Start runs before BlockGrid's.
		var slotMachine = new GameObject("Slot Machine");
		slotMachine.transform.position = new Vector3(3.5f, 14, 0);
		var reel = new GameObject("Reel");
		reel.transform.parent = slotMachine.transform;
		reel.transform.position = new Vector3(3.5f, 14 + ReelHeight, 0);
		var items = setBlocks.Select(setBlock =>
		{
			var item = new GameObject(setBlock.name);
			item.transform.parent = reel.transform;
			item.transform.position = reel.transform.position;
			Set(item.AddComponent<SlotItem>(), "blockItem", setBlock);
			return item;
		}).ToArray();
		Slots = slotMachine.AddComponent<SlotControl>();
		Slots.slotObject = reel;
		Slots.slotsAvailable = items;
		Slots.yIncrement = 2;
		Slots.incrementSpeed = 40;

		Effects = new GameObject("Effects").AddComponent<BlockGridVFX>();
		// The item type is a private nested class, so the list is made with MakeGenericType to
		// give it that element type rather than object.
		var itemType = typeof(BlockGridVFX).GetNestedType("VisualEffectItem", BindingFlags.NonPublic);
		var effects = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
		// Each effect's id is its enum value, and the durations are 0.4, 0.6 and 0.8 s.
		foreach (var (type, duration) in new[] { (BlockGridVFX.VisualEffectType.BlockClear, 0.4f), (BlockGridVFX.VisualEffectType.Explosion, 0.6f), (BlockGridVFX.VisualEffectType.Honey, 0.8f) })
		{
			object effect = Activator.CreateInstance(itemType);
			Set(effect, "id", (int)type);
			Set(effect, "effectType", type);
			// Each prefab holder is a new GameObject, so it also joins the scene and is destroyed
			// by the next NewScene.
			Set(effect, "vePrefab", new GameObject(type.ToString()).AddComponent<ParticleSystem>());
			Set(effect, "vfxDuration", duration);
			effects.Add(effect);
		}
		Set(Effects, "visualEffects", effects);

		var gridObject = new GameObject("Block Grid");
		// Components on this object are called in the order added, so BlockGrid's Awake and Start
		// run before GameStarter's, and every Awake in the scene runs before any Start.
		var grid = Grid = gridObject.AddComponent<BlockGrid>();
		var objectRenderer = gridObject.AddComponent<BlockRenderObjectMatrix>();
		Pool = gridObject.AddComponent<BlockSelectorControl>();
		gridObject.AddComponent<GameStarter>();
		Set(objectRenderer, "BlockSystems", grid);
		Set(objectRenderer, "blockTileSelector", Tiles);
		Set(Pool, "bts", Tiles);
		grid.blockTileSelector = Pool;
		grid.blockSelector = selector;
		// The board is 8 columns by 10 rows, indexed [x, y] in myBlockMatrix.
		grid.gridDimensions = new int2(8, 10);
		grid.escapeHeight = 2;
		Set(grid, "blockColours", new[] { new Color(1, 0, 0), new Color(0, 0, 1), new Color(0, 1, 0), new Color(1, 1, 0) });
		// A new event, so this is its only listener; when the grid reports it is full, the round
		// stops by disabling the grid.
		grid.FilledGrid = new UnityEvent();
		grid.FilledGrid.AddListener(() =>
		{
			Debug.Log("The grid is full: the round ends.");
			grid.SetEnabled(false);
		});

		var background = new GameObject("Background");
		background.transform.parent = gridObject.transform;
		background.AddComponent<MeshRenderer>();
		Background = background.AddComponent<BackgroundGrid>();
		Set(Background, "editMaterialProperties", true);

		// Called last, so that Awake and Start find every object and asset set up above.
		SceneLoop.Begin();
		return this;
	}

	/// <summary>
	/// Each tile gets its own GameObject with a MeshRenderer as its tile, which also joins the
	/// scene, and an empty modifiers list.
	/// </summary>
	private static TileBlock Tile(string name, int id, float chance)
	{
		var tile = ScriptableObject.CreateInstance<TileBlock>();
		tile.name = name;
		tile.id = id;
		tile.blockChance = chance;
		tile.tile = new GameObject(name);
		tile.tile.AddComponent<MeshRenderer>();
		tile.modifiers = new List<BlockModifier>();
		return tile;
	}

	/// <summary>The ids of the grid's cells, as BlockMatrixDebugger prints them.</summary>
	public int[,] Ids()
	{
		// Sized from gridDimensions with x first, so the default scene gives an 8 by 10 array; it
		// is a separate array of ids, so later grid changes do not alter it.
		var ids = new int[Grid.gridDimensions.x, Grid.gridDimensions.y];
		for (int x = 0; x < ids.GetLength(0); x++)
			for (int y = 0; y < ids.GetLength(1); y++)
				ids[x, y] = Grid.myBlockMatrix[x, y].id;
		return ids;
	}
}
