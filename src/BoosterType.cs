/// <summary>
/// Booster kinds, numbered from one; Prefs keys their tutorial flags by number.
/// </summary>
public enum BoosterType
{
    BoosterType1 = 1,
    BoosterType2 = 2,
    BoosterType3 = 3
}
