using UnityEngine;

/// <summary>Boss pattern of the Spore King, added next to its enemy AI by WaveManager.</summary>
public class SporeKingBehavior : MonoBehaviour
{
}
