/*
 * Holds the tile block assets and looks them up by id, returning ids, tile prefabs or modifiers.
 * GetRandomBlockType draws several ids by weighted chance. One "frequent" block gets a multiplied
 * weight but can be picked at most once per call.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Selector", menuName = "Selector/TileBlockSelector")]
public class BlockTileSelector : ScriptableObject
{
	[SerializeField]
	private float doubleSlotsMultiplier;
	[SerializeField]
	private TileBlock defaultTileBase, deathBlock, coinBlock, openSafe, winningSlots, conveyorBlock, conveyorLeftBlock, bombBlock;
	[SerializeField]
	private List<TileBlock> dropBlocks, prizeBlocks, blockSets, requiredBlocks;		

	public List<TileBlock> GetRequiredBlocks()
	{
		return requiredBlocks;
	}
	public List<TileBlock> GetSetBlocks()
	{
		return blockSets;
	}
	public List<TileBlock> GetPrizeBlocks()
	{
		return prizeBlocks;
	}
	public List<TileBlock> GetDropBlocks()
	{
		return dropBlocks;
	}
	public int GetDefaultTileBase()
	{
		return defaultTileBase.id;
	}
	public TileBlock GetDefaultTileBlockBase()
	{
		return defaultTileBase;
	}
	public int GetDeathBlock()
	{
		return deathBlock.id;
	}
	public int GetCoinBlock()
	{
		return coinBlock.id;
	}
	public int GetBombBlock()	
	{
		return bombBlock.id;
	}
    public int GetWinningSlotsBlock()
    {
        return winningSlots.id;
    }
    public int GetOpenSafe()
	{
		return openSafe.id;
	}
	public int GetConveyor()
	{
		return conveyorBlock.id;
	}
	public TileBlock GetConveyorLeft()
	{
		return conveyorLeftBlock;
	}
	
	public int GetRandomPrizeBlockType()
	{
		// defaultTileBase gets the multiplied weight only if it is one of the prize blocks.
		return GetRandomBlockType(1, GetPrizeBlocks(), defaultTileBase)[0];
	}

	/// <summary>
	/// Example with chances A = 1 (frequent), B = 2 and doubleSlotsMultiplier 3: the total is 5, A
	/// covers draws up to 3 and B covers the rest. Once A is picked the total drops to 2 and only B
	/// can follow. Other blocks can repeat, and with an empty list every slot stays 0.
	/// </summary>
	public int[] GetRandomBlockType(int count, List<TileBlock> tileBlocks, TileBlock frequentBlock)
	{
		var idArray = new int[count];
		var selectedBlocks = new List<TileBlock>();

		for (int i = 0; i < count; i++)
		{
			// Draws from the weighted total, where the frequent block counts doubleSlotsMultiplier
			// times its chance, and not at all once it has been chosen.
			var randomValue = Random.Range(0f, GetTotalProbability(tileBlocks, frequentBlock) - (selectedBlocks.Contains(frequentBlock) ? frequentBlock.blockChance * doubleSlotsMultiplier : 0));
			var accumulatedProbability = 0f;

			foreach (var block in tileBlocks)
			{
				// Skips a block only when it is the frequent one and has already been chosen.
				if (!selectedBlocks.Contains(block) || frequentBlock != block)
				{
					var doubleBlockChance = frequentBlock == block ? doubleSlotsMultiplier : 1;
					accumulatedProbability += block.blockChance * doubleBlockChance;
					if (randomValue <= accumulatedProbability)
					{
						selectedBlocks.Add(block);
						accumulatedProbability -= block.blockChance;
						idArray[i] = block.id;
						break;
					}
				}
			}
		}
		return idArray;
	}

	public List<BlockModifier> RequestBlockModifier(int blockType)
	{
		foreach (var tileBlock in dropBlocks)
		{
			if (tileBlock.id == blockType)
			{
				// Returns the modifiers of the first drop block with this id, or null when none
				// matches.
				return tileBlock.modifiers;
			}	
		}
		return null;
	}
	
	private float GetTotalProbability(List<TileBlock> tileBlocks, TileBlock frequentBlock)
	{
		var totalProbability = 0f;
		foreach (TileBlock tileBlock in tileBlocks)
		{
			totalProbability += tileBlock == frequentBlock ? tileBlock.blockChance * doubleSlotsMultiplier : tileBlock.blockChance;
		}
		return totalProbability;
	}
	public GameObject GetTileType(int id)
	{
		for (int i = 0; i < dropBlocks.Count; i++)
		{
            if (dropBlocks[i].id == id)
            {
				return dropBlocks[i].tile;
            }
        }
		// Ids with no drop block fall back to the default tile. That includes the border id -1,
		// unless some drop block uses it.
		return defaultTileBase.tile;
	}
}
