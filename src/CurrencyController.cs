/*
 * Keeps the coin balance in PlayerPrefs; each credit or debit reads the stored balance, adds or
 * subtracts, and saves at once.
 */
using UnityEngine;

/// <summary>
/// The player's coins, stored.
/// </summary>
public static class CurrencyController
{
    const string KEY = "coins";

    public static int GetBalance()
    {
        // Zero when nothing has been stored yet.
        return PlayerPrefs.GetInt(KEY, 0);
    }

    public static void CreditBalance(int value)
    {
        PlayerPrefs.SetInt(KEY, GetBalance() + value);
        PlayerPrefs.Save();
    }

    public static void DebitBalance(int value)
    {
        PlayerPrefs.SetInt(KEY, GetBalance() - value);
        PlayerPrefs.Save();
    }
}
