using UnityEngine;

/// <summary>Marks a combat object that GameManager destroys only on a full wipe.</summary>
public class PersistentCombatCleanupTag : MonoBehaviour
{
}
