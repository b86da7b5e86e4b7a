/// <summary>
/// What one booster does in the game when it is armed, cancelled and used.
/// </summary>
public abstract class UIBoosterItemController
{
    public abstract void ActivateBooster();

    public abstract void CancelBooster();

    public abstract void ApplyBooster();
}
