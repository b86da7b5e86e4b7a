/// <summary>
/// DialogController holds one prefab per type, indexed by this order.
/// </summary>
public enum DialogType
{
    Pause,
    Win,
    Shop,
    Bonus,
    BoosterExplanation,
    DHelpExplanation,
    HowtoPlay
}
