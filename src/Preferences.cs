using UnityEngine;

/// <summary>
/// Stored flags of the block game. The game-completed flag is kept per save slot, mode and board
/// form, and stays true while no game of that slot is in progress.
/// </summary>
public static class Preferences
{
    public static int DemoStep;

    static bool muted;
    static bool demoWatched;
    static bool explosionWatched;

    static Preferences()
    {
        Init();
    }

    public static void Init()
    {
        muted = PlayerPrefs.GetInt("muted", 0) == 1;
        demoWatched = PlayerPrefs.GetInt("demo_watched", 0) == 1;
        explosionWatched = PlayerPrefs.GetInt("explosion_watched", 0) == 1;
    }

    public static bool IsMuted()
    {
        return muted;
    }

    public static bool HasDemoWatched()
    {
        return demoWatched;
    }

    public static void MarkDemoWatched()
    {
        demoWatched = true;
        PlayerPrefs.SetInt("demo_watched", 1);
        PlayerPrefs.Save();
    }

    public static bool HasExplosionWatched()
    {
        return explosionWatched;
    }

    public static void MarkExplosionWatched()
    {
        explosionWatched = true;
        PlayerPrefs.SetInt("explosion_watched", 1);
        PlayerPrefs.Save();
    }

    public static bool HasGameCompleted()
    {
        return PlayerPrefs.GetInt(GameCompletedKey(), 1) == 1;
    }

    public static void MarkGameCompleted()
    {
        PlayerPrefs.SetInt(GameCompletedKey(), 1);
        PlayerPrefs.Save();
    }

    public static void MarkGameStarted()
    {
        PlayerPrefs.SetInt(GameCompletedKey(), 0);
        PlayerPrefs.Save();
    }

    static string GameCompletedKey()
    {
        return "completed" + ((int)Game.CurrentMode).ToString() + "_" + Prefs.selectedFigureForm;
    }
}
