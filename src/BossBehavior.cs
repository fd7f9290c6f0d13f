using UnityEngine;

/// <summary>Boss pattern of the Mana Blight (circle, charge, slam), added next to its enemy AI by WaveManager.</summary>
public class BossBehavior : MonoBehaviour
{
}
