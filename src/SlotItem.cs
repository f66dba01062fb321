/*
 * Exposes the serialized tile block that SlotControl matches when finding a winner.
 */
using UnityEngine;

public class SlotItem : MonoBehaviour
{
    [SerializeField] private TileBlock blockItem;

    public TileBlock GetTileBlock()
    {
        return blockItem;
    }

}
