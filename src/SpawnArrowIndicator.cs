using System.Collections.Generic;
using UnityEngine;

/// <summary>Screen-edge arrows pointing at the spawn points that are active this wave.</summary>
public class SpawnArrowIndicator : MonoBehaviour
{
    public void ShowArrows(int[] activeSpawns, List<GameObject> activeEnemies) { }

    public void ClearAllArrows() { }
}
