using UnityEngine;

/// <summary>
/// Best score, stored per game mode.
/// </summary>
public static class BestScoreController
{
    static string Key()
    {
        return "best_score_" + (int)Game.CurrentMode;
    }

    public static int GetBalance()
    {
        return PlayerPrefs.GetInt(Key(), 0);
    }

    public static void SetBalance(int value)
    {
        PlayerPrefs.SetInt(Key(), value);
    }

    /// <summary>
    /// Takes the running score and keeps it when it beats the best.
    /// </summary>
    public static void CreditBalance(int score)
    {
        if (score > GetBalance())
        {
            SetBalance(score);
        }
    }
}
