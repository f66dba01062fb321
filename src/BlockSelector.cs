/*
 * Picks a random 3x3 block pattern from a list of BlockGroup assets, weighted by each group's
 * blockChance.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

[CreateAssetMenu(fileName = "Selector", menuName = "Selector/BlockSelector")]
public class BlockSelector : ScriptableObject
{
	[SerializeField]
	private List<BlockGroup> blockGroups = new List<BlockGroup>();
	private float totalProbability;
	private float GetTotalProbability()
	{
		var value = 0f;
		foreach (BlockGroup blockGroup in blockGroups)
		{
			value += blockGroup.blockChance;
		}
		return value;
	}
	private void Awake()
	{
		totalProbability = GetTotalProbability();
	}
	public block[,] GetRandomBlock()
	{
		// Recomputed on every call, so changes to the weights take effect.
		totalProbability = GetTotalProbability();
		var randomValue = UnityEngine.Random.Range(0f, totalProbability);
		var accumulatedProbability = 0f;
		var blocks = new block[3, 3];

		BlockGroup selectedBlockGroup = null;
		foreach (BlockGroup blockGroup in blockGroups)
		{
			accumulatedProbability += blockGroup.blockChance;
			// A draw falls into the first group whose running total reaches it. With chances 1 and
			// 3 the total is 4, and a draw of 2.5 passes 1 and stops at 4, choosing the second
			// group.
			if (randomValue <= accumulatedProbability)
			{
				selectedBlockGroup = blockGroup;
				break;
			}
		}

        if (selectedBlockGroup != null)
        {
            var blockValues = selectedBlockGroup.blocks;
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					// Each id is copied at the same index as in the group's rows, and every cell
					// starts with blockType 0.
					blocks[i, j] = new block { id = blockValues[i, j], blockType = 0 };
				}
			}
            
            return blocks;
        }

		// Reached only when no group is chosen, for example when the list is empty.
		throw new System.InvalidOperationException("No tile block selected.");
	}
}
