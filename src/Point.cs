/// <summary>
/// Integer grid coordinate; MapBlock sorts its cells by X, then Y.
/// </summary>
public struct Point
{
    public int X;
    public int Y;

    public Point(int x, int y)
    {
        this.X = x;
        this.Y = y;
    }
}
