/*
 * Wraps one GoogleGameServices object for showing leaderboards and reporting scores, reached
 * through a static instance.
 */
using UnityEngine;

/// <summary>
/// Game services for both games: leaderboards through GoogleGameServices.
/// </summary>
public class GSControler : MonoBehaviour
{
    public static GSControler instance;

    GoogleGameServices googleGameServices;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Created in Start, not Awake, so either call made before then finds this field null.
        googleGameServices = new GoogleGameServices();
    }

    public void ShowLeaderboard()
    {
        googleGameServices.ShowLeaderboard();
    }

    public void ReportScore(int score, GameMode mode)
    {
        googleGameServices.ReportScore(score, mode);
    }
}
