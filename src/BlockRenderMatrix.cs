/*
 * Builds one mesh of unit cubes for the block grid. Submesh 0 holds cubes for border cells (id
 * -1), and submesh 1 holds cubes for inner cells with positive ids. RenderMyBlockGrid builds the
 * border and caches its vertices and triangles. RenderMyBlockMatrix starts from that cache, so the
 * block cubes' vertex indices come after the border's, and then keeps only its own triangles for
 * submesh 1.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

[RequireComponent(typeof(BlockGrid))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class BlockRenderMatrix : MonoBehaviour
{	
	[SerializeField]
	private MeshFilter meshFilter;
	[SerializeField]
	private MeshRenderer meshRenderer;
    [SerializeField]
    private MeshCollider meshColliders;
    [SerializeField]
	private BlockGrid BlockSystems;
	[SerializeField]
	private BlockTileSelector blockTileSelector;
	private int[] activeBlocks;
	private int[] gridTriangles = new int[0];
	private Vector3[] gridVertices = new Vector3[0];

    private void Awake()
	{
        meshFilter = GetComponent<MeshFilter>();
        meshRenderer = GetComponent<MeshRenderer>();
        BlockSystems = GetComponent<BlockGrid>();
        meshColliders = GetComponent<MeshCollider>();

        // Submesh 0 holds the border cubes and submesh 1 holds the dynamic blocks.
        // The materials getter hands back a copy, so the array is filled first and then assigned.
        var materials = new Material[2];
        materials[0] = meshRenderer.material;
        materials[1] = new Material(meshRenderer.material);
        materials[1].color = Color.red;
        meshRenderer.materials = materials;
        // Starts from an empty mesh split into two submeshes, one for each of the two materials.
        meshFilter.mesh = new Mesh();
        meshFilter.mesh.subMeshCount = 2;
    }
	
	public void RenderMyBlockGrid()
	{
		Mesh gridMesh = new Mesh();
		for(int i = 0; i < BlockSystems.gridDimensions.x; i++)
		{
			for(int j = 0; j < BlockSystems.gridDimensions.y; j++)
			{
				if (BlockSystems.myBlockMatrix[i, j].id == -1)
				{
					Vector3 worldSpace = BlockSystems.MatrixSpaceToWorldSpace(new Vector2(i, j));
					GenerateNewCube(ref gridMesh, worldSpace);
				}
			}
		}
		// Caches the border geometry so RenderMyBlockMatrix can append its cubes after it in one
		// shared vertex array.
		gridTriangles = gridMesh.triangles;
		gridVertices = gridMesh.vertices;		
		meshFilter.mesh.SetVertices(gridMesh.vertices);
		meshFilter.mesh.SetTriangles(gridTriangles, 0);
        // The collider uses the border mesh until RenderMyBlockMatrix replaces it.
        meshColliders.sharedMesh = gridMesh;
	}	
	public void RenderMyBlockMatrix()
	{
		Mesh dynamicMesh = new Mesh();
		// Seeding the mesh with the border geometry pushes each new cube's indices past the border
		// vertices. With 5 border cubes (40 vertices), the first block cube uses indices 40 to 47.
		dynamicMesh.vertices = gridVertices;
        dynamicMesh.triangles = gridTriangles;

		// Skips the outer ring of cells, which holds the border.
		for (int i = 1; i < BlockSystems.gridDimensions.x - 1; i++)
		{
			for (int j = 1; j < BlockSystems.gridDimensions.y - 1; j++)
			{
				if (BlockSystems.myBlockMatrix[i, j].id > 0)
				{
					Vector3 worldSpace = BlockSystems.MatrixSpaceToWorldSpace(new Vector2(i, j));
					GenerateNewCube(ref dynamicMesh, worldSpace);
				}
			}
		}
		meshColliders.sharedMesh = dynamicMesh;
		// Dropping the first gridTriangles.Length indices leaves only the block cubes' triangles,
		// whose indices still point past the border vertices.
		dynamicMesh.triangles = dynamicMesh.triangles.Skip(gridTriangles.Length).ToArray();

        // The full vertex array is set so that submesh 0's border triangles stay valid while
        // submesh 1 gets the block cubes.
        meshFilter.mesh.SetVertices(dynamicMesh.vertices);
        meshFilter.mesh.SetTriangles(dynamicMesh.triangles, 1);
		if (BlockSystems.cubicNormals) { meshFilter.mesh.RecalculateNormals(); };
	}

	/// <summary>
	/// Reverses each triangle's winding by swapping its first and third index, so (0, 2, 1) becomes
	/// (1, 2, 0) and the face points the other way.
	/// </summary>
	public static void FlipNormals(ref int[] tris)
	{
		for(int i = 0; i < tris.Length; i += 3)
		{
			var temp = tris[i];
			tris[i] = tris[i + 2];
			tris[i + 2] = temp;
		}
	}
	#region SquarePrimitiveGeneration
	/// <summary>
	/// Appends one cube of size 1 centred on worldSpace: 8 new vertices and 36 indices shifted by
	/// the old vertex count. The second cube in a mesh therefore uses vertices 8 to 15. Each call
	/// copies the whole vertex and triangle arrays.
	/// </summary>
	private static void GenerateNewCube(ref Mesh mesh, Vector3 worldSpace)
    {
		Vector3[] newVertices = GenerateCubicVertices(Vector3.one, worldSpace, Vector3.zero);
		Vector3[] oldVertices = mesh.vertices;
		
		
		int[] oldTriangles = mesh.triangles;		

		int[] newTriangles = GenerateCubicTriangles();

		FlipNormals(ref newTriangles);

		Vector3[] vertices = new Vector3[oldVertices.Length + newVertices.Length];
		oldVertices.CopyTo(vertices, 0);
		newVertices.CopyTo(vertices, oldVertices.Length);

		int[] triangles = new int[oldTriangles.Length + newTriangles.Length];
		oldTriangles.CopyTo(triangles, 0);
		for(int i = 0; i < newTriangles.Length; i++)
		{
			triangles[oldTriangles.Length + i] = newTriangles[i] + oldVertices.Length;
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
	}
	/// <summary>
	/// Vertex i takes the + side on x when i &amp; 4 is set, on y when i &amp; 2 is set and on z
	/// when i &amp; 1 is set. So vertex 0 is the (-,-,-) corner and vertex 7 the (+,+,+) corner.
	/// Rotation turns vertices about the world origin, not about position, and the only caller
	/// passes zero.
	/// </summary>
	private static Vector3[] GenerateCubicVertices(Vector3 scale, Vector3 position, Vector3 rotation)
	{
		var angles = Quaternion.Euler(rotation);
		scale *= 0.5f;

        var vertices = new Vector3[]
		{
			new Vector3(position.x - scale.x, position.y - scale.y, position.z - scale.z),
			new Vector3(position.x - scale.x, position.y - scale.y, position.z + scale.z),
			new Vector3(position.x - scale.x, position.y + scale.y, position.z - scale.z),
			new Vector3(position.x - scale.x, position.y + scale.y, position.z + scale.z),
			new Vector3(position.x + scale.x, position.y - scale.y, position.z - scale.z),
			new Vector3(position.x + scale.x, position.y - scale.y, position.z + scale.z),
			new Vector3(position.x + scale.x, position.y + scale.y, position.z - scale.z),
			new Vector3(position.x + scale.x, position.y + scale.y, position.z + scale.z),
		};
		for(int i = 0; i < vertices.Length; i++)
		{
			vertices[i] = angles * vertices[i];
		}
		return vertices;
	}
	/// <summary>
	/// Two triangles per face, in the order -x, +x, -y, +y, -z, +z, for 36 indices in all.
	/// GenerateNewCube flips their winding before use.
	/// </summary>
	private static int[] GenerateCubicTriangles()
	{
		var triangles = new int[]
		{
			0, 2, 1,
			1, 2, 3,
			4, 5, 6,
			5, 7, 6,
			0, 1, 4,
			1, 5, 4,
			2, 6, 3,
			3, 6, 7,
			0, 4, 2,
			2, 4, 6,
			1, 3, 5,
			3, 7, 5
		};
		return triangles;
	}
	#endregion
}
