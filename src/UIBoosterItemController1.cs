/// <summary>
/// Trash bin: a tapped queued figure is thrown away.
/// </summary>
public class UIBoosterItemController1 : UIBoosterItemController
{
    public override void ActivateBooster()
    {
        Game.Instance.UITrashBin();
    }

    public override void CancelBooster()
    {
        Game.Instance.EndTrashBin();
    }

    public override void ApplyBooster()
    {
        Game.Instance.TrashFigureNow();
    }
}
