using UnityEngine;

/// <summary>Made by GameManager at start; nothing in the game calls it, so it holds no members.</summary>
public class RunSaveManager : MonoBehaviour
{
}
