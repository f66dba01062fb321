/*
 * Plays pooled particle effects at world positions through one shared instance. Start creates one
 * inactive instance per configured effect, each in its own pool list. SpawnVFX reactivates an idle
 * instance or instantiates a new one into that list. A coroutine then deactivates the instance
 * after the effect's duration, and that is what makes it available again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockGridVFX : MonoBehaviour
{
	/// <summary>
	/// Start fills vfxPool in list order and each entry's id is used as the index into it, so id
	/// must equal the entry's position in visualEffects.
	/// </summary>
	[Serializable]
	private struct VisualEffectItem
	{
		public int id;
        public VisualEffectType effectType;

		public ParticleSystem vePrefab;
		public float vfxDuration;
    }
    [SerializeField]
    private List<VisualEffectItem> visualEffects;
    public enum VisualEffectType
	{
		BlockClear,
		Explosion,
		Honey
	}
    private List<List<ParticleSystem>> vfxPool;
    public static BlockGridVFX Instance { get; private set; }
    private VisualEffectItem GetVfx(VisualEffectType effectType)
    {
		// Returns the first entry of that type. With no match it returns a default struct, whose
		// id is 0 and whose prefab is null.
		return visualEffects.Find(item => item.effectType == effectType);
    }
    private void Awake()
    {
		// The first instance to wake becomes Instance, and any later one destroys its whole
		// GameObject.
		if (Instance == null)
		{
            Instance = this;
            return;
        }
        Destroy(gameObject);
    }
    // Start is called before the first frame update
    private void Start()
    {
        vfxPool = new List<List<ParticleSystem>>();
        for (int i = 0; i < visualEffects.Count; i++)
        {
            List<ParticleSystem> vfx = new List<ParticleSystem>();
            var newItem = Instantiate(visualEffects[i].vePrefab);
            newItem.gameObject.SetActive(false);
            vfx.Add(newItem);
            vfxPool.Add(vfx);
        }
    }
    public void SpawnVFX(Vector3 worldSpace, VisualEffectType visualEffectType)
    {
        VisualEffectItem visualEffectItem = GetVfx(visualEffectType);
		ParticleSystem vfxInstance = GetInactiveVFXInstance(visualEffectItem.id);
        // Moves the effect one unit toward negative z from the requested position, for both a
        // reused and a new instance.
        worldSpace.z -= 1;
        if (vfxInstance == null)
        {
            vfxInstance = Instantiate(visualEffectItem.vePrefab, worldSpace, Quaternion.identity);
            vfxPool[visualEffectItem.id].Add(vfxInstance);
        }
        else
        {
            vfxInstance.gameObject.SetActive(true);
            vfxInstance.transform.position = worldSpace;
        }
        vfxInstance.Play();
        StartCoroutine(DeactivateAfterDuration(vfxInstance, visualEffectItem.vfxDuration));
    }
    private IEnumerator DeactivateAfterDuration(ParticleSystem vfxInstance, float vfxDuration)
    {
        // Each effect waits for its own vfxDuration.
        yield return new WaitForSeconds(vfxDuration);
        vfxInstance.gameObject.SetActive(false);
    }
    private ParticleSystem GetInactiveVFXInstance(int id)
    {
        // An instance counts as idle exactly when its GameObject is inactive, and
        // DeactivateAfterDuration sets that state after each play.
        return vfxPool[id].Find(vfx => !vfx.gameObject.activeSelf);
    }
}
