/*
 * An empty ScriptableObject type; TileBlock keeps a list of these as its modifiers.
 */
using UnityEngine;

public class BlockModifier : ScriptableObject
{
}
