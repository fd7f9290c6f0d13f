using UnityEngine;

/// <summary>Chest placed just outside the grass ring, behind the tree, at the start of a run.</summary>
public class TrainingChest : MonoBehaviour
{
    public static void SpawnAt(Vector3 position) { }
}
