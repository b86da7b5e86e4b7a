/// <summary>
/// States passed to Game.ChangeState; Timed does not run on TitleScreen.
/// </summary>
public enum GameStatePixmania
{
    TitleScreen,
    Initializing,
    PlayerTurn,
    Processing,
    Merging,
    WaitingBeforeMergingNext,
    CheckMoreSteps,
    FigureReturningBack,
    Pause,
    GameOver
}
