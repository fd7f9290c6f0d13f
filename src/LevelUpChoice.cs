using UnityEngine;

/// <summary>One card on the level-up screen: a new attack, an upgrade, a weapon swap, a perk or a skip.</summary>
public class LevelUpChoice
{
    public LevelUpChoiceType choiceType;
    public string displayName;
    public string description;
    public string statsPreview;
    public Color color = Color.white;
    public bool isPerk;
    public PerkType perkType;
    public bool isWeaponSwap;
}
