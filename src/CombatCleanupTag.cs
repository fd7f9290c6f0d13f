using UnityEngine;

/// <summary>Marks a combat object that GameManager destroys when a run is cleaned up.</summary>
public class CombatCleanupTag : MonoBehaviour
{
}
