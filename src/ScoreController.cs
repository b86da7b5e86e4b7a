/// <summary>
/// Score of the running game; kept in memory only.
/// </summary>
public static class ScoreController
{
    static int balance;

    public static int GetBalance()
    {
        return balance;
    }

    public static void SetBalance(int value)
    {
        balance = value;
    }

    public static void CreditBalance(int value)
    {
        balance += value;
    }
}
