/// <summary>
/// Home screen buttons pass their index straight to this enum, so the order is fixed.
/// </summary>
public enum GameMode
{
    MODE_CLASSIC,
    MODE_3_BLOCKS,
    MODE_TIMED,
    MODE_BOMB,
    MODE_2048,
    NUMERICAL,
    NONE
}
