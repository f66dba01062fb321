/*
 * Asset data for one tile: its id, its chance value, the GameObject used as its tile, and its
 * modifiers.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TileBlock", menuName = "Blocks/TileBlock")]
public class TileBlock : ScriptableObject
{
	public int id;
	public float blockChance;
	public GameObject tile;
	public List<BlockModifier> modifiers;
}
