using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

// The scenes share the stand-in's clock, random generator and object list.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Helpers
{
	public static List<int2> Cells(this BlockGrid grid, int id)
	{
		var cells = new List<int2>();
		for (int x = 0; x < grid.gridDimensions.x; x++)
			for (int y = 0; y < grid.gridDimensions.y; y++)
				if (grid.myBlockMatrix[x, y].id == id) cells.Add(new int2(x, y));
		return cells;
	}

	public static int Top(this BlockGrid grid, int id) => grid.Cells(id).Max(c => c.y);
	public static int Bottom(this BlockGrid grid, int id) => grid.Cells(id).Min(c => c.y);
	public static int Left(this BlockGrid grid, int id) => grid.Cells(id).Min(c => c.x);

	/// <summary>The piece's cells relative to its top-left corner, as a comparable key.</summary>
	public static string Shape(this BlockGrid grid, int id)
	{
		var cells = grid.Cells(id);
		int left = cells.Min(c => c.x), top = cells.Max(c => c.y);
		return string.Join(" ", cells.Select(c => (c.x - left, top - c.y)).OrderBy(c => c));
	}

	/// <summary>Builds the example's scene with these shapes and waits for its first piece, id 2.</summary>
	public static BlockGrid FirstPiece(params BlockGroup[] shapes)
	{
		var grid = new ExampleScene { Shapes = shapes }.Build().Grid;
		StepUntil(() => grid.Cells(2).Count > 0);
		return grid;
	}

	public static void StepUntil(Func<bool> condition, float seconds = 10)
	{
		for (float end = Time.time + seconds; !condition(); SceneLoop.Step())
			Assert.True(Time.time < end, "the condition was not met in time");
	}

	/// <summary>The cells drawn with tile objects, with the tile's name.</summary>
	public static Dictionary<int2, string> Drawn()
	{
		return UnityEngine.Object.FindObjectsOfType<MeshRenderer>().Where(r => r.gameObject.name.EndsWith("(Clone)"))
			.ToDictionary(r => new int2(Mathf.RoundToInt(r.transform.position.x), Mathf.RoundToInt(r.transform.position.y)), r => r.gameObject.name);
	}

	/// <summary>The active instances of an effect, by cell.</summary>
	public static Dictionary<int2, ParticleSystem> Effects(BlockGridVFX.VisualEffectType type)
	{
		return UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Where(p => p.gameObject.name == type + "(Clone)")
			.ToDictionary(p => new int2(Mathf.RoundToInt(p.transform.position.x), Mathf.RoundToInt(p.transform.position.y)));
	}
}
