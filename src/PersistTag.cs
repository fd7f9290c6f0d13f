using UnityEngine;

/// <summary>Marks an object that survives the combat cleanup between runs.</summary>
public class PersistTag : MonoBehaviour
{
}
