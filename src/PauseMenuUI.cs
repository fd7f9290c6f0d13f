using UnityEngine;

/// <summary>The pause menu shown during a run.</summary>
public class PauseMenuUI : MonoBehaviour
{
}
