/*
 * Logs a matrix as one line. Each bracketed group is one y index listing its x values, so a 2x2
 * matrix prints "[m[0,0], m[1,0]], [m[0,1], m[1,1]], ".
 */
using Unity.Mathematics;
using UnityEngine;

public static class BlockMatrixDebugger
{
	public static void DebugMyBlockMatrix(int[,] block, int2 gridDimension)
	{
		string text = "";
		for (int j = 0; j < gridDimension.y; j++)
		{
			text += "[";
			for (int i = 0; i < gridDimension.x; i++)
			{
				text += block[i, j].ToString();
				if (i < gridDimension.x - 1)
				{
					text += ", ";
				}
			}
			text += "], ";
		}
		Debug.Log(text);
	}
	/// <summary>
	/// Builds a blockSize by blockSize matrix with every cell set to 1.
	/// </summary>
	private static int[,] GetFullMatrix(int blockSize)
	{
		int[,] blocks = new int[blockSize, blockSize];

		for (int x = 0; x < blockSize; x++)
		{
			for (int y = 0; y < blockSize; y++)
			{
				blocks[x, y] = 1;
			}
		}

		return blocks;
	}
}
