/*
 * Exposes stored settings and one-time flags as static properties that read and write PlayerPrefs
 * on every access, with no cache. Nothing here calls PlayerPrefs.Save, so a write reaches storage
 * only on a later save, such as BaseController's when the app pauses. Booleans are kept as the
 * integers 1 or 0.
 */
using UnityEngine;

/// <summary>
/// Settings and one-time flags shared by both games, stored in PlayerPrefs.
/// </summary>
public static class Prefs
{
    /// <summary>
    /// True while the link game's first tutorial is on screen; not stored.
    /// </summary>
    public static bool firstTutorialPanelRunningState;

    /// <summary>
    /// Also part of Preferences' game-completed key, so changing it switches which completion flag
    /// is read.
    /// </summary>
    public static int selectedFigureForm
    {
        get { return PlayerPrefs.GetInt("selected_figure_form", 0); }
        set { PlayerPrefs.SetInt("selected_figure_form", value); }
    }

    public static int selectedFigureNumbering
    {
        get { return PlayerPrefs.GetInt("selected_figure_numbering", 0); }
        set { PlayerPrefs.SetInt("selected_figure_numbering", value); }
    }

    public static int countGameSession
    {
        get { return PlayerPrefs.GetInt("count_game_session", 0); }
        set { PlayerPrefs.SetInt("count_game_session", value); }
    }

    public static bool isNowFirstStartApplication
    {
        // Defaults to true, so a fresh install reads as the first start until something sets it
        // false.
        get { return GetBool("is_now_first_start_application", true); }
        set { SetBool("is_now_first_start_application", value); }
    }

    public static int selectedBoosterId
    {
        get { return PlayerPrefs.GetInt("selected_booster_id", 0); }
        set { PlayerPrefs.SetInt("selected_booster_id", value); }
    }

    public static bool firstTutorialPanelState
    {
        get { return GetBool("first_tutorial_panel_state", false); }
        set { SetBool("first_tutorial_panel_state", value); }
    }

    public static bool firstBonusPanelState
    {
        get { return GetBool("first_bonus_panel_state", false); }
        set { SetBool("first_bonus_panel_state", value); }
    }

    public static int maxWeightOnMapReported
    {
        get { return PlayerPrefs.GetInt("max_weight_on_map_reported", 0); }
        set { PlayerPrefs.SetInt("max_weight_on_map_reported", value); }
    }

    public static bool GetHTPTutorialStateByType(GameMode mode)
    {
        // The key carries the mode's enum index, e.g. MODE_BOMB gives htp_tutorial_state_3, so
        // reordering GameMode would move stored flags.
        return GetBool("htp_tutorial_state_" + (int)mode, false);
    }

    public static void SetHTPTutorialStateByType(GameMode mode, bool state)
    {
        SetBool("htp_tutorial_state_" + (int)mode, state);
    }

    public static bool GetBoosterTutorialStateByType(BoosterType boosterType)
    {
        // BoosterType starts at 1, so BoosterType2 reads booster_tutorial_state_2.
        return GetBool("booster_tutorial_state_" + (int)boosterType, false);
    }

    public static void SetBoosterTutorialStateByType(BoosterType boosterType, bool state)
    {
        SetBool("booster_tutorial_state_" + (int)boosterType, state);
    }

    static bool GetBool(string key, bool defaultValue)
    {
        // Only a stored 1 reads as true; any other stored integer reads as false.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
