using UnityEngine;

/// <summary>Breakable block placed in front of the tree at the start of a run.</summary>
public class DestructibleObject : MonoBehaviour
{
}
