using UnityEngine;

/// <summary>The screen shown when Orby levels up.</summary>
public class PetLevelUpUI : MonoBehaviour
{
}
