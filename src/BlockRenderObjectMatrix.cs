/*
 * Shows the block grid as pooled GameObjects, one per rendered cell, tracked in blocks by matrix
 * index. Each redraw first returns every object whose type or id no longer matches the grid to a
 * per-type pool. It then places border cells and inner rendered cells, reusing a pooled object of
 * the right type before instantiating a new prefab. Awake sizes blocks from the grid and creates
 * the pools, so it must run before any rendering.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class BlockRenderObjectMatrix : MonoBehaviour
{
	[SerializeField]
	private BlockGrid BlockSystems;
	[SerializeField]
	private BlockTileSelector blockTileSelector;
    private int borderBlock = -1;
    private Block[,] blocks;


    /// <summary>
    /// One pool per block type, indexed by type + 1 so that the border type -1 uses slot 0. Types
    /// -1 to 18 fit.
    /// </summary>
    private List<Block>[] poolingQueue = new List<Block>[20];
    private Stack<Block> removalQueue = new Stack<Block>();
    private void Awake()
	{
		InitializePoolingQueue();
        blocks = new Block[BlockSystems.gridDimensions.x, BlockSystems.gridDimensions.y];
    }
	private void InitializePoolingQueue()
	{
        for (int i = 0; i < poolingQueue.Length; i++)
        {
            poolingQueue[i] = new List<Block>();
        }
    }

    /// <summary>
    /// Stale objects are collected first and deactivated afterwards. A cell whose object still
    /// matches keeps it, so SetTile can skip that cell.
    /// </summary>
    private void ClearGrid()
	{
		for (int i = 0; i < blocks.GetLength(0); i++)
		{
			for (int j = 0; j < blocks.GetLength(1); j++)
			{
				if (blocks[i, j] != null)
				{
					if (blocks[i, j].blockType != BlockSystems.myBlockMatrix[i, j].blockType || BlockSystems.myBlockMatrix[i, j].id != blocks[i, j].id)
					{
						removalQueue.Push(blocks[i, j]);						
						blocks[i, j] = null;
					}
				}
			}
		}
		while(removalQueue.Count > 0)
		{
			var block = removalQueue.Pop();
			block.blockObject.SetActive(false);
			// Each deactivated object goes to the pool for its own type.
			poolingQueue[block.blockType + 1].Add(block);
		}
	}
	private void SetTile(int2 gridSpace, Vector3 worldSpace, int blockType, GameObject selectedTile)
	{
		// An object of the same type that ClearGrid left in place is kept as it is.
		var block = blocks[gridSpace.x, gridSpace.y];
		if (block != null)
		{
			if (block.blockType == blockType)
			{
				return;
			}
		}
		if (poolingQueue[blockType + 1].Count > 0)
		{
			// Takes the oldest pooled object and then removes it from the pool.
			blocks[gridSpace.x, gridSpace.y] = poolingQueue[blockType + 1][0];
			blocks[gridSpace.x, gridSpace.y].blockObject.transform.position = worldSpace;						
			blocks[gridSpace.x, gridSpace.y].blockObject.SetActive(true);
			poolingQueue[blockType + 1].RemoveAt(0); 
		}
		else
		{
			var blockObject = Instantiate(selectedTile, worldSpace, selectedTile.transform.rotation);
			blocks[gridSpace.x, gridSpace.y] = new Block { blockObject = blockObject, blockType = blockType};
		}
		// Records the grid's id so that ClearGrid can notice a later change at this cell.
		blocks[gridSpace.x, gridSpace.y].id = BlockSystems.myBlockMatrix[gridSpace.x, gridSpace.y].id;
        if (blockType == 0)
        {
            // Only type 0 objects are tinted, using the colour the grid reports for this cell.
            // Reading material gives each object its own material instance.
            blocks[gridSpace.x, gridSpace.y].blockObject.GetComponent<MeshRenderer>().material.color = BlockSystems.GetBlockColor(gridSpace);
        }
    }
	public void RenderMyBlockGrid()
	{
		ClearGrid();
		for (int i = 0; i < BlockSystems.gridDimensions.x; i++)
		{
			for (int j = 0; j < BlockSystems.gridDimensions.y; j++)
			{
				int blockId = BlockSystems.myBlockMatrix[i, j].id;
				if (BlockSystems.IsBorderBlock(blockId))
				{
					Vector3 worldSpace = BlockSystems.MatrixSpaceToWorldSpace(new Vector2(i, j));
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
				int blockId = BlockSystems.myBlockMatrix[i, j].id;
				if (BlockSystems.IsRendered(blockId))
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
		// The rounded world position is used as the matrix index into blocks, so the grid's world
		// mapping must land on valid indices. This object's position is added only afterwards, to
		// place the GameObject.
		int2 gridSpaceInt = new int2(Mathf.RoundToInt(worldSpace.x), Mathf.RoundToInt(worldSpace.y));
		GameObject selectedTile = blockTileSelector.GetTileType(blockType);		
        worldSpace.x += transform.position.x;
        worldSpace.y += transform.position.y;

        SetTile(gridSpaceInt, worldSpace, blockType, selectedTile);	
	}
	private class Block
	{
		public GameObject blockObject;
		public int blockType;
		public int id;
	}
}
