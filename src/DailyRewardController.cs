using System;
using UnityEngine;

/// <summary>
/// Pays reward coins on the first check of each calendar day.
/// </summary>
public class DailyRewardController : MonoBehaviour
{
    public static DailyRewardController Instance;

    public int reward = 50;

    void Awake()
    {
        Instance = this;
    }

    public void DayCheck()
    {
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        if (PlayerPrefs.GetString("daily_reward_day", string.Empty) == today)
        {
            return;
        }

        PlayerPrefs.SetString("daily_reward_day", today);
        CurrencyController.CreditBalance(reward);
    }
}
