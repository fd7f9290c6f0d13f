/*
 * Keeps one screen-edge arrow per active spawn point and moves them every frame. ShowArrows
 * rebuilds the set and stores the caller's enemy list by reference, so enemies the caller adds or
 * removes later are seen without another call. The arrows and spawnIndices lists are parallel:
 * entry i of each belongs to the same spawn point. LateUpdate re-places the arrows from the camera
 * and WaveManager, which must sit on the same GameObject; without it, or without a main camera,
 * the arrows are neither moved nor shown or hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen-edge arrows pointing at the spawn points that are active this wave. An arrow shows while
/// enemies from its spawn point are about and the point itself is off screen.
/// </summary>
public class SpawnArrowIndicator : MonoBehaviour
{
    private const float EdgeMargin = 60f;

    private readonly List<int> spawnIndices = new List<int>();
    private readonly List<RectTransform> arrows = new List<RectTransform>();
    private readonly HashSet<int> spawnsWithEnemies = new HashSet<int>();
    private List<GameObject> trackedEnemies;
    private WaveManager waveManager;
    private RectTransform container;

    private void Awake()
    {
        waveManager = GetComponent<WaveManager>();
    }

    /// <summary>Replaces the arrows with one per active spawn point; activeEnemies is the live list they follow.</summary>
    public void ShowArrows(int[] activeSpawns, List<GameObject> activeEnemies)
    {
        ClearAllArrows();
        trackedEnemies = activeEnemies;
        if (activeSpawns == null) return;
        // The container is made once, on first use, and reused by later waves; ClearAllArrows
        // removes only the arrows inside it.
        if (container == null)
        {
            GameObject go = new GameObject("SpawnArrows", typeof(RectTransform));
            go.transform.SetParent(UIHelper.FindUICanvas("SpawnArrowIndicator").transform, false);
            container = go.GetComponent<RectTransform>();
            container.anchorMin = Vector2.zero;
            container.anchorMax = Vector2.zero;
        }
        foreach (int index in activeSpawns)
        {
            // Skipping repeated indices gives each spawn point a single arrow and keeps both lists
            // the same length.
            if (spawnIndices.Contains(index)) continue;
            Text arrow = UITheme.MakeText(container, "SpawnArrow_" + index, "▲", 48, TextAnchor.MiddleCenter, UITheme.AccentRed, true);
            RectTransform rt = arrow.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.sizeDelta = new Vector2(60f, 60f);
            spawnIndices.Add(index);
            arrows.Add(rt);
        }
        UpdateArrows();
    }

    public void ClearAllArrows()
    {
        foreach (RectTransform arrow in arrows)
        {
            if (arrow != null) Destroy(arrow.gameObject);
        }
        arrows.Clear();
        spawnIndices.Clear();
        trackedEnemies = null;
    }

    private void LateUpdate()
    {
        UpdateArrows();
    }

    /// <summary>Places each arrow on the screen border toward its spawn point, turned to point at it.</summary>
    private void UpdateArrows()
    {
        Camera cam = Camera.main;
        // Cleared arrows, or a missing camera or WaveManager, leave every arrow as it was.
        if (cam == null || waveManager == null || arrows.Count == 0) return;
        spawnsWithEnemies.Clear();
        if (trackedEnemies != null)
        {
            foreach (GameObject enemy in trackedEnemies)
            {
                if (enemy == null || !enemy.activeInHierarchy) continue;
                BaseEnemyAI ai = enemy.GetComponent<BaseEnemyAI>();
                // Only live enemies count, so an arrow hides once every enemy from its point is
                // dead or inactive.
                if (ai != null && ai.IsAlive()) spawnsWithEnemies.Add(ai.spawnPointIndex);
            }
        }
        Vector2 center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        for (int i = 0; i < arrows.Count; i++)
        {
            if (arrows[i] == null) continue;
            Vector3 screen = cam.WorldToScreenPoint(waveManager.GetSpawnPointPosition(spawnIndices[i]));
            // A negative z is behind the camera, so that point counts as off screen even when its
            // x and y fall inside.
            bool onScreen = screen.z > 0f && screen.x >= 0f && screen.x <= Screen.width && screen.y >= 0f && screen.y <= Screen.height;
            bool shown = !onScreen && spawnsWithEnemies.Contains(spawnIndices[i]);
            arrows[i].gameObject.SetActive(shown);
            if (!shown) continue;

            Vector2 dir = new Vector2(screen.x, screen.y) - center;
            // A point behind the camera projects mirrored, so its direction is flipped back.
            if (screen.z < 0f) dir = -dir;
            // A direction of zero length would give no edge point, so it falls back to pointing
            // down.
            if (dir.sqrMagnitude < 1e-4f) dir = Vector2.down;
            // The arrow is pushed along dir until it meets the nearer edge, inset by EdgeMargin.
            // On 1920x1080 with dir (1200, 300): scaleX = 900/1200 = 0.75, scaleY = 480/300 = 1.6,
            // so the arrow lands at (1860, 765), 60 pixels from the right edge.
            float scaleX = (center.x - EdgeMargin) / Mathf.Max(1e-4f, Mathf.Abs(dir.x));
            float scaleY = (center.y - EdgeMargin) / Mathf.Max(1e-4f, Mathf.Abs(dir.y));
            arrows[i].anchoredPosition = center + dir * Mathf.Min(scaleX, scaleY);
            // The glyph points up, while Atan2 measures from +x, hence the 90 degrees taken off;
            // dir (1, 0) gives -90, which turns it to point right.
            arrows[i].localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f);
        }
    }
}
