using UnityEngine;

/// <summary>A player skin, loaded from Resources "CharacterSkins/&lt;id&gt;". unlockCost is in CC.</summary>
public class CharacterSkinDef : ScriptableObject
{
    public string id;
    public string displayName;
    public bool unlockedByDefault;
    public int unlockCost;
    public GameObject modelPrefab;
    public RuntimeAnimatorController controller;
    public Avatar avatarOverride;
    public Vector3 localScale = Vector3.one;
}
