// A plain stand-in for Unity's meshes, renderers, materials, particle systems and tilemaps: data
// holders with only what the game's scripts use. Nothing is drawn. It is not Unity.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public int subMeshCount = 1;
		private readonly Dictionary<int, int[]> subMeshes = new Dictionary<int, int[]>();

		public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
		public void SetTriangles(int[] inTriangles, int submesh) => subMeshes[submesh] = inTriangles;
		public void RecalculateNormals() { }
	}

	public class Material : Object
	{
		public Color color = new Color(1, 1, 1);
		private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

		internal Material() { }
		public Material(Material source)
		{
			color = source.color;
			vectors = new Dictionary<string, Vector4>(source.vectors);
		}

		public void SetVector(string propertyName, Vector4 value) => vectors[propertyName] = value;
		public Vector4 GetVector(string propertyName) => vectors.TryGetValue(propertyName, out var value) ? value : default;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class MeshCollider : Component
	{
		public Mesh sharedMesh;
	}

	public class MeshRenderer : Component
	{
		public Material sharedMaterial;
		public Material[] materials = new Material[0];
		private Material instance;
		private MeshRenderer instanceOwner;

		// As in Unity, the first read gives this renderer a material of its own, also when it is a clone.
		public Material material
		{
			get
			{
				if (instanceOwner != this)
				{
					instance = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
					instanceOwner = this;
				}
				return instance;
			}
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
	}
}

namespace UnityEngine.Tilemaps
{
	public class Tilemap : Component
	{
		public Vector3 tileAnchor;
		public void ClearAllTiles() { }
	}
}
