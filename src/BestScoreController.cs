using UnityEngine;

/// <summary>
/// Best score, stored per game mode: the link game's own while it runs, else the block game's.
/// </summary>
public static class BestScoreController
{
    static string Key()
    {
        return "best_score_" + (int)(GameManager.Instance != null ? GameManager.CurrentMode : Game.CurrentMode);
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
