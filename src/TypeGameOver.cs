/// <summary>
/// Why a game ended; Timed sets TIME_IS_OVER when its clock reaches zero.
/// </summary>
public enum TypeGameOver
{
    NONE,
    TIME_IS_OVER
}
