using UnityEngine;

/// <summary>
/// One cell of the grid. A struct, so a copy of a cell can be edited without touching the grid.
/// </summary>
public struct block
{
	public int id;
	public int blockType;
	public Color blockColor;
}
