using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Starts a round: hosts the game in Awake, so that BlockGrid.Start already runs as the server, then
/// builds a new board and queues its first piece.
/// </summary>
[RequireComponent(typeof(BlockGrid))]
public class GameStarter : MonoBehaviour
{
    private BlockGrid blockGrid;

    private void Awake()
    {
        blockGrid = GetComponent<BlockGrid>();
        NetworkManager.Singleton.StartHost();
    }

    private void Start()
    {
        // No matrix: SetUpGridClientRpc builds a new bordered board from gridDimensions.
        Vector2[] escapeBlocks = System.Array.ConvertAll(blockGrid.GetEscapeBlocks(), block => new Vector2(block.x, block.y));
        blockGrid.GenerateGrid(new Vector2(blockGrid.gridDimensions.x, blockGrid.gridDimensions.y), null, escapeBlocks);
        blockGrid.QueueNewBlockServerRpc(blockGrid.GetActiveBlockID());
    }
}
