using UnityEngine;

/// <summary>
/// The coin flyer. It pays its coins when its flight to the balance ends.
/// </summary>
public class RubyFly : MonoBehaviour
{
    public void OnMoveCompleteWithCountRuby(int count)
    {
        CurrencyController.CreditBalance(count);

        Destroy(gameObject);
    }
}
