/*
 * Sizes and places this object behind the block grid so that it covers every cell, and can also
 * set the material's tiling to the grid size. Awake finds a BlockGrid when none is assigned, and
 * Start fits the object once.
 */
using UnityEngine;

public class BackgroundGrid : MonoBehaviour
{
	[SerializeField]
	private BlockGrid blockSystems;
	[SerializeField]
	private MeshRenderer meshRenderer;
	[SerializeField]
	private Material gridMat;
	[SerializeField]
	private bool editMaterialProperties;	

	private void Awake()
	{
		if (blockSystems == null)
		{
			blockSystems = FindObjectOfType<BlockGrid>();			
		}
		meshRenderer = GetComponent<MeshRenderer>();
	}
	void Start()
	{	
		MatchBlockMatrixDimensions();
	}

	public void MatchBlockMatrixDimensions()
	{
		Vector2 gridDimensions = new Vector2(blockSystems.gridDimensions.x, blockSystems.gridDimensions.y);
		
		// Cells sit at whole coordinates, so the centre of a grid w cells wide is w/2 - 0.5. For w
		// = 10 that is 4.5, halfway between cell 0 and cell 9.
		var localPosition = new Vector3(gridDimensions.x / 2 - 0.5f, gridDimensions.y / 2 - 0.5f, 0);
		localPosition.x += transform.parent.position.x;
        localPosition.y += transform.parent.position.y;
		// The offset is added to the parent's world position, so a parent is required. The extra
		// 0.1 on z puts this object 0.1 further along z than the grid.
		localPosition.z += transform.parent.position.z + 0.1f;
		transform.position = localPosition;

		// Width and height are divided by 10 and placed on x and z, so a mesh 10 units across in
		// its local x and z covers one unit per cell.
		transform.localScale = new Vector3(gridDimensions.x / 10, 1, gridDimensions.y / 10);

        if (editMaterialProperties)
        {
            SetMaterialProperties(gridDimensions);
        }
    }

    private void SetMaterialProperties(Vector2 gridDimensions)
	{
		// Reading renderer.material gives this renderer its own material instance, so the tiling
		// change does not reach the shared asset.
		meshRenderer.material.SetVector("_Tiling", gridDimensions);
	}
}
