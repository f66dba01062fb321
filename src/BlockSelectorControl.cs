/*
 * Picks which tile blocks a round can use and forwards tile lookups to the serialized
 * BlockTileSelector. GetNewBlockPool draws three set blocks, stores the distinct ones plus the
 * required blocks as the pool, and tracks a repeated pick in frequentOccurers.
 * GetRandomDropBlockType draws from the pool and frequentOccurers left by the last GetNewBlockPool
 * call, so that call has to come first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BlockSelectorControl : MonoBehaviour
{
    [SerializeField] private BlockTileSelector bts;

    private List<TileBlock> blockPool;
    private List<TileBlock> royalModifiers = new List<TileBlock>();
    private TileBlock frequentOccurers;

    public int GetDefaultTileBase()
    {
        return bts.GetDefaultTileBase();
    }

    public int GetDeathBlock()
    {
        return bts.GetDeathBlock();
    }
    public int GetCoinBlock()
    {
        return bts.GetCoinBlock();
    }

    public int GetBombBlock()
    {
        return bts.GetBombBlock();
    }

    public int GetOpenSafe()
    {
        return bts.GetOpenSafe();
    }


    public int[] GetRandomDropBlockType(int count)
    {
        return bts.GetRandomBlockType(count, blockPool, frequentOccurers);
    }

    public GameObject GetTileType(int id)
    {
        return bts.GetTileType(id);
    }
    
    public int[] ReSpinBlockPool()
    {
        return GetNewBlockPool();
    }

    public TileBlock[] GetTilesFromId(int[] ids)
    {
        var setBlocks = bts.GetDropBlocks();
        var tileWinners = new TileBlock[ids.Length];
        for (int i = 0; i < ids.Length; i++)
        {
            // A slot whose id matches no drop block keeps the default value from FirstOrDefault.
            // Output order follows the order of ids.
            tileWinners[i] = setBlocks.FirstOrDefault(item => item.id == ids[i]);
        }

        return tileWinners;
    }

    public int[] GetNewBlockPool()
    {
        // This local list shadows the field, so the field is replaced only once the pool is
        // complete.
        var blockPool = new List<TileBlock>();
        var requiredBlocks = bts.GetRequiredBlocks();
        var setBlocks = bts.GetSetBlocks();
        var blockPoolIds = new int[3];

        frequentOccurers = bts.GetDefaultTileBlockBase();
        for (int i = 0; i < 3; i++)
        {
            int randomChildIndex = Random.Range(0, setBlocks.Count); //inclusive min, exclusive max
            var block = setBlocks[randomChildIndex];
            blockPoolIds[i] = block.id;
            // Draws are with replacement. With picks A, A, B, the first A joins the pool, and the
            // second A is a repeat that differs from the default base, so it becomes
            // frequentOccurers. B then joins the pool. With picks A, A, A, the third A equals
            // frequentOccurers and goes to royalModifiers.
            if (!blockPool.Contains(block))
            {
                blockPool.Add(block);

                if (block.id == bts.GetConveyor())
                {
                    blockPool.Add(bts.GetConveyorLeft());
                }
            }
            else if (frequentOccurers.Equals(block))
            {
                royalModifiers.Add(block);
            }
            else
            {
                frequentOccurers = block;
            }
        }

        blockPool.AddRange(requiredBlocks);
        this.blockPool = blockPool;
        return blockPoolIds;
    }
}
