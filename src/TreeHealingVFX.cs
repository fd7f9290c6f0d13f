/*
 * Spawns repeating ground aura instances centred under the tree: the gold loop runs while the tree
 * is alive, and the green loop runs only while the player stays in healing range. Update drives
 * all transitions, using playerInRange to detect entering and leaving, while each coroutine just
 * instantiates, scales and schedules destruction of one aura per wait. Tree death, OnDestroy and
 * ResetEffects stop both loops, after which Update restarts gold as long as the tree is alive.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Two-phase ground auras around Tree of Life:
/// 1) Always: gold aura at any distance.
/// 2) Player within healing range: adds a green aura alongside the gold one.
///
/// Aura prefabs are loaded from Resources.
/// </summary>
public class TreeHealingVFX : MonoBehaviour
{
    private TreeHealth treeHealth;
    private bool playerInRange;

    private GameObject goldFallback;
    private GameObject greenFallback;

    private Coroutine goldFallbackCoroutine;
    private Coroutine greenFallbackCoroutine;

    void Start()
    {
        treeHealth = GetComponent<TreeHealth>();
        // Without TreeHealth every Update returns early, so no aura ever appears.
        if (treeHealth == null) return;

        goldFallback = Resources.Load<GameObject>("AoEEffects/AoEHolySword");
        greenFallback = Resources.Load<GameObject>("AoEEffects/AoEPoison");

        // Always show gold band around the tree (range / minimap context).
        if (goldFallback != null)
            goldFallbackCoroutine = StartCoroutine(FallbackAuraLoop(goldFallback, "TreeGoldAura"));
    }

    void Update()
    {
        if (treeHealth == null) return;

        if (!treeHealth.IsAlive())
        {
            StopFallbackCoroutines();
            playerInRange = false;
            return;
        }

        // Restarts the gold loop after StopFallbackCoroutines cleared it, e.g. after ResetEffects
        // or once the tree is alive again.
        if (goldFallbackCoroutine == null && goldFallback != null)
            goldFallbackCoroutine = StartCoroutine(FallbackAuraLoop(goldFallback, "TreeGoldAura"));

        bool wasInRange = playerInRange;
        playerInRange = treeHealth.IsPlayerInHealingRange();

        // Only transitions act: entering starts the green loop and leaving stops it; instances
        // already spawned are not removed and expire on their own timer.
        if (playerInRange && !wasInRange)
        {
            if (greenFallback != null && greenFallbackCoroutine == null)
            {
                greenFallbackCoroutine = StartCoroutine(FallbackAuraLoop(greenFallback, "TreeGreenAura"));
            }
        }
        else if (!playerInRange && wasInRange)
        {
            if (greenFallbackCoroutine != null)
            {
                StopCoroutine(greenFallbackCoroutine);
                greenFallbackCoroutine = null;
            }
        }
    }

    private Vector3 GetGroundPosition()
    {
        // The fixed height of 0.1 places the aura at that level regardless of the tree's height.
        return new Vector3(transform.position.x, 0.1f, transform.position.z);
    }

    /// <summary>
    /// Aura scale derived from the tree's healing range.
    /// </summary>
    private float GetAuraScale()
    {
        float heal = treeHealth != null ? treeHealth.GetHealingRange() : 8f;
        // E.g. a healing range of 8 gives scale 2; scale is read once when a loop starts, so range
        // changes only apply to the next loop.
        return heal / 4f;
    }

    IEnumerator FallbackAuraLoop(GameObject prefab, string instanceName)
    {
        float scale = GetAuraScale();

        while (true)
        {
            Vector3 pos = GetGroundPosition();
            GameObject aura = Instantiate(prefab, pos, Quaternion.identity);
            aura.name = instanceName;
            aura.transform.localScale = Vector3.one * scale;

            // Hides these named children if present, leaving the rest of the prefab visible.
            DisableChild(aura, "Sword");
            DisableChild(aura, "Spark Skull");

            // Destruction is scheduled per instance, so stopping the loop leaves existing auras
            // until 5.5 s after each spawned.
            Destroy(aura, 5.5f);

            yield return WaitCache.ThreeAndHalf;
        }
    }

    private static void DisableChild(GameObject parent, string childName)
    {
        Transform child = parent.transform.Find(childName);
        if (child != null)
            child.gameObject.SetActive(false);
    }

    private void StopFallbackCoroutines()
    {
        if (goldFallbackCoroutine != null)
        {
            StopCoroutine(goldFallbackCoroutine);
            goldFallbackCoroutine = null;
        }
        if (greenFallbackCoroutine != null)
        {
            StopCoroutine(greenFallbackCoroutine);
            greenFallbackCoroutine = null;
        }
    }

    void OnDestroy()
    {
        StopFallbackCoroutines();
    }

    public void ResetEffects()
    {
        StopFallbackCoroutines();
        // Clearing the flag makes a player still in range look like a new entry next Update,
        // restarting the green loop.
        playerInRange = false;
    }
}
