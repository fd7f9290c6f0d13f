using UnityEngine;

/// <summary>Saves the state of a run in progress.</summary>
public class RunSaveManager : MonoBehaviour
{
}
