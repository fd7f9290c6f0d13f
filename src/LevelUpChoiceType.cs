/// <summary>
/// Kind of LevelUpChoice card; New is the zero default.
/// </summary>
public enum LevelUpChoiceType
{
    New,
    Upgrade,
    Skip
}
