/*
 * Moves the contents of a block matrix one cell at a time and measures its rows and columns.
 * ShiftRecursive combines these to push a shape flush against one edge. Shifts work in place
 * through ref: each cell is copied toward the chosen edge, and the id of the cell left empty at
 * the opposite side is set to 0.
 */
using Unity.Mathematics;
using UnityEngine;

public static class BlockMatrixOperations
{
	public enum MatrixSegment
	{
		Column, Row
	}

	/// <summary>
	/// Caps ShiftRecursive at 12 shifts.
	/// </summary>
	private static bool ContinueRecursion(int recursionCount)
	{
		if (recursionCount >= 12) return false;
		return true;
	}

	/// <summary>
	/// Left and Right move along the first index, and Up and Down along the second. Up moves
	/// contents toward index 0 and Down toward the last index. Left turns [a, b, c] into [b, c, x],
	/// where the last cell x has id 0.
	/// </summary>
	public static void ShiftMyMatrix(ref block[,] myMatrix, Direction direction)
	{
		int maxX = myMatrix.GetLength(0);
		int maxY = myMatrix.GetLength(1);

		switch (direction)
		{
			case Direction.Left:
				for (int column = 0; column < maxY; column++)
				{
					for (int i = 1; i < maxX; i++)
					{
						myMatrix[i - 1, column] = myMatrix[i, column];
					}
					myMatrix[maxX - 1, column].id = 0;
				}
				break;
			case Direction.Down:
				for (int row = 0; row < maxX; row++)
				{
					for (int i = maxY - 2; i >= 0; i--)
					{
						myMatrix[row, i + 1] = myMatrix[row, i];						
					}
					myMatrix[row, 0].id = 0;
				}
				break;
			case Direction.Up:
				for (int row = 0; row < maxX; row++)
				{
					for (int i = 1; i < maxY; i++)
					{
						myMatrix[row, i - 1] = myMatrix[row, i];
					}
					myMatrix[row, maxY - 1].id = 0;
				}
				break;
			case Direction.Right:
				for (int column = 0; column < maxY; column++)
				{
					for (int i = maxX - 2; i >= 0; i--)
					{
						myMatrix[i + 1, column] = myMatrix[i, column];
					}
					myMatrix[0, column].id = 0;
				}
				break;
			default:
				Debug.Log("No Direction stated");
				break;
		}
	}
	/// <summary>
	/// Column checks the cells whose first index equals index, reading gridDimensions.x of them.
	/// Row checks the cells whose second index equals index, reading gridDimensions.y of them. Any
	/// nonzero id gives false.
	/// </summary>
	public static bool IsZeroedGraphSegment(block[,] blockGroup, int2 gridDimensions, MatrixSegment matrixSegment, int index = 0)
	{
		switch (matrixSegment)
		{
			case MatrixSegment.Column:
				for (int x = 0; x < gridDimensions.x; x++)
				{
					if (blockGroup[index, x].id != 0)
					{
						return false;
					}
				}
				break;
			case MatrixSegment.Row:
				for (int y = 0; y < gridDimensions.y; y++)
				{
					if (blockGroup[y, index].id != 0)
					{
						return false;
					}
				}
				break;
		}
		return true;
	}
	/// <summary>
	/// Counts nonzero ids over the same cells IsZeroedGraphSegment checks. Empty cells (id 0) are
	/// not counted, but negative ids are.
	/// </summary>
	public static int GetSegmentSum(block[,] blockGroup, int2 gridDimensions, MatrixSegment matrixSegment, int index = 0)
	{
		int sum = 0;
		switch (matrixSegment)
		{
			case MatrixSegment.Column:
				for (int x = 0; x < gridDimensions.x; x++)
				{
					if (blockGroup[index, x].id != 0)
					{
						sum++;
					}
				}
				break;
			case MatrixSegment.Row:
				for (int y = 0; y < gridDimensions.y; y++)
				{
					if (blockGroup[y, index].id != 0)
					{
						sum++;
					}
				}
				break;
		}
		return sum;
	}

	/// <summary>
	/// Keeps shifting while the segment at the edge it shifts toward is empty, which pushes the
	/// shape's content against that edge.
	/// </summary>
	public static void ShiftRecursive(ref block[,] blockGroup, int2 gridDimensions, int recursionCount, Direction direction)
	{		
		// Each call tests the edge segment, shifts once if it is empty and recurses with the count
		// raised. For a 3x3 with content only at first index 2 and direction Left: column 0 is
		// empty, so it shifts and the content moves to 1; still empty, so it shifts and the
		// content reaches 0; now column 0 is filled and the call stops after two shifts. An
		// all-zero matrix stays empty, so it shifts until recursionCount reaches 12 and logs the
		// error.
		if (!ContinueRecursion(recursionCount)) { Debug.LogError("Recursively shifting Up: " + recursionCount + ", direction: " + direction); return; };
		switch (direction)
		{
			case Direction.Left:
				if (!IsZeroedGraphSegment(blockGroup, gridDimensions, MatrixSegment.Column)) { return;}
				break;
			case Direction.Right:
				if (!IsZeroedGraphSegment(blockGroup, gridDimensions, MatrixSegment.Column, blockGroup.GetLength(0) - 1)) { return; }
				break;
			case Direction.Up:
				if (!IsZeroedGraphSegment(blockGroup, gridDimensions, MatrixSegment.Row)) { return; }
				break;
			case Direction.Down:
				if (!IsZeroedGraphSegment(blockGroup, gridDimensions, MatrixSegment.Row, blockGroup.GetLength(1) - 1)) { return; }
				break;
			default:
				// A direction outside the four uses the Left check. ShiftMyMatrix only logs for
				// it, so an empty column 0 keeps recursing up to the cap.
				if (!IsZeroedGraphSegment(blockGroup, gridDimensions, MatrixSegment.Column)) { return; }
				break;
		}
		ShiftMyMatrix(ref blockGroup, direction);
		ShiftRecursive(ref blockGroup, gridDimensions, ++recursionCount, direction);
	}
}
