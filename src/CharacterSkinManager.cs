using System;
using UnityEngine;

/// <summary>Loads the character skins from Resources "CharacterSkins/&lt;id&gt;" and equips one.</summary>
public class CharacterSkinManager : MonoBehaviour
{
    private const string SkinsFolder = "CharacterSkins";

    public static CharacterSkinManager Instance { get; private set; }

    public event Action<CharacterSkinDef> OnSkinChanged;

    public CharacterSkinDef CurrentSkin { get; private set; }

    private void Awake()
    {
        Instance = this;
        // The skin every player owns is worn until another one is equipped.
        CurrentSkin = Array.Find(LoadAllSkins(), skin => skin.unlockedByDefault);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public CharacterSkinDef[] LoadAllSkins()
    {
        return Resources.LoadAll<CharacterSkinDef>(SkinsFolder);
    }

    public CharacterSkinDef LoadSkin(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        return Resources.Load<CharacterSkinDef>(SkinsFolder + "/" + id);
    }

    /// <summary>Wears the skin. Callers check ownership first.</summary>
    public void EquipSkin(CharacterSkinDef skin)
    {
        if (skin == null || skin == CurrentSkin) return;
        CurrentSkin = skin;
        OnSkinChanged?.Invoke(skin);
    }

    public void EquipSkinById(string id)
    {
        EquipSkin(LoadSkin(id));
    }
}
