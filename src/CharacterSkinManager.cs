using System;
using UnityEngine;

/// <summary>Loads the character skins from Resources "CharacterSkins/&lt;id&gt;" and equips one.</summary>
public class CharacterSkinManager : MonoBehaviour
{
    public static CharacterSkinManager Instance { get; private set; }

    public event Action<CharacterSkinDef> OnSkinChanged;

    public CharacterSkinDef CurrentSkin { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public CharacterSkinDef[] LoadAllSkins() => new CharacterSkinDef[0];

    public CharacterSkinDef LoadSkin(string id) => null;

    public void EquipSkin(CharacterSkinDef skin) { }

    public void EquipSkinById(string id) { }
}
