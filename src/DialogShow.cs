/// <summary>
/// How ShowDialog treats a new dialog while others are open.
/// </summary>
public enum DialogShow
{
    DONT_SHOW_IF_OTHERS_SHOWING,
    STACK
}
