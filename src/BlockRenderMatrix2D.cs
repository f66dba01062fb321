/*
 * Walks the block grid as the mesh renderer does: border cells first, then inner cells with
 * positive ids. Each cell becomes a world position and a block type for RenderBlock.
 * RenderMyBlockMatrix clears the tilemap and redraws the border before the inner cells.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BlockRenderMatrix2D : MonoBehaviour
{
	[SerializeField]
	private BlockGrid BlockSystems;
	[SerializeField]
	private Tilemap tilemap;
	[SerializeField]
	private BlockTileSelector blockTileSelector;
	private int borderBlock = -1;
	private void Awake()
	{
		// A zero anchor puts each tile at its cell's corner instead of the default cell centre.
		tilemap.tileAnchor = Vector3.zero;
	}
	public void RenderMyBlockGrid()
	{
		tilemap.ClearAllTiles();
		for (int i = 0; i < BlockSystems.gridDimensions.x; i++)
		{
			for (int j = 0; j < BlockSystems.gridDimensions.y; j++)
			{
				if (BlockSystems.myBlockMatrix[i, j].id == -1)
				{
					Vector3 worldSpace = BlockSystems.MatrixSpaceToWorldSpace(new Vector2(i, j));
					// Border cells pass -1 as their block type.
					RenderBlock(worldSpace, borderBlock);
				}
			}
		}
	}
	public void RenderMyBlockMatrix()
	{
		RenderMyBlockGrid();
		for (int i = 1; i < BlockSystems.gridDimensions.x - 1; i++)
		{
			for (int j = 1; j < BlockSystems.gridDimensions.y - 1; j++)
			{
				if (BlockSystems.myBlockMatrix[i, j].id > 0)
				{
					Vector3 worldSpace = BlockSystems.MatrixSpaceToWorldSpace(new Vector2(i, j));
					int blockType = BlockSystems.GetBlockType(new int2(i, j));
					RenderBlock(worldSpace, blockType);
				}
			}
		}
	}

	private void RenderBlock(Vector3 worldSpace, int blockType)
	{
		// Rounds the world position to the nearest whole cell and fetches the prefab for the block
		// type from blockTileSelector.
		Vector3Int gridSpaceInt = new Vector3Int(Mathf.RoundToInt(worldSpace.x), Mathf.RoundToInt(worldSpace.y), 0);
		GameObject selectedTile = blockTileSelector.GetTileType(blockType);
	}
}
