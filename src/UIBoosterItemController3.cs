/// <summary>
/// Bomb: the tapped block and all blocks of its value are removed by BlockProperties, then the game
/// checks its next move.
/// </summary>
public class UIBoosterItemController3 : UIBoosterItemController
{
    public override void ActivateBooster()
    {
        Game.Instance.UIBomb();
    }

    public override void CancelBooster()
    {
        Game.Instance.EndBomb();
    }

    public override void ApplyBooster()
    {
        Game.Instance.ChangeState(GameStatePixmania.CheckMoreSteps);
    }
}
