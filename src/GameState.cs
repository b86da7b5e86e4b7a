/// <summary>
/// Game flow states, with one turn state for each booster type.
/// </summary>
public enum GameState
{
    Menu,
    Initializing,
    Building,
    GamersTurn,
    GamersBoosterTurnBooster1,
    GamersBoosterTurnBooster2,
    GamersBoosterTurnBooster3,
    Processing,
    Busy,
    CheckMoreSteps,
    GameOver,
    Win
}
