using UnityEngine;

/// <summary>
/// Shows the rate panel once, from the third session on.
/// </summary>
public class RateController : MonoBehaviour
{
    public static RateController Instance;

    public GameObject ratePanel;

    public int sessionsBeforeRate = 3;

    void Awake()
    {
        Instance = this;
    }

    public void TryShowRatePanel()
    {
        if (Prefs.countGameSession < sessionsBeforeRate || PlayerPrefs.GetInt("rate_shown", 0) == 1)
        {
            return;
        }

        PlayerPrefs.SetInt("rate_shown", 1);
        ratePanel.SetActive(true);
    }
}
