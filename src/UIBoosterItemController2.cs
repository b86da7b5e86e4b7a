/// <summary>
/// Hammer: a tapped block is removed by BlockProperties, then the game checks its next move.
/// </summary>
public class UIBoosterItemController2 : UIBoosterItemController
{
    public override void ActivateBooster()
    {
        Game.Instance.UIHammer();
    }

    public override void CancelBooster()
    {
        Game.Instance.EndHammer();
    }

    public override void ApplyBooster()
    {
        Game.Instance.ChangeState(GameStatePixmania.CheckMoreSteps);
    }
}
