/*
 * Stores a weighted 3x3 block pattern as three rows. Each read of blocks builds a new array, with
 * rowA at first index 0.
 */
using Unity.Mathematics;
using UnityEngine;

[CreateAssetMenu(fileName = "BlockGroup", menuName = "Blocks/BlockGroup")]
public class BlockGroup : ScriptableObject
{
	public float blockChance;
	public int3 rowA;
	public int3 rowB;
	public int3 rowC;
	public int[,] blocks
	{
		get
		{
			return new int[,]
			{
				{rowA.x, rowA.y, rowA.z},
				{rowB.x, rowB.y, rowB.z},
				{rowC.x, rowC.y, rowC.z},
			};
		}
	}
}
