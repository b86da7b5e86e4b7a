/// <summary>
/// Groups compile-time constants: two float gap coefficients and two integer settings.
/// </summary>
public class Const
{
    public const float CELL_GAP_COEF = 0.08f;
    public const float COL_GAP_COEF = 0.4f;

    public const int HINT_COST = 50;

    public const int NUM_SUBWORLD = 5;
}
