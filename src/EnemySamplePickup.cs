using UnityEngine;

/// <summary>Enemy sample dropped on the ground, picked up into the bag for guild quests.</summary>
public class EnemySamplePickup : MonoBehaviour
{
}
