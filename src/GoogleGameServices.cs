/*
 * Wraps Play Games sign-in and leaderboards. The constructor activates the platform and signs in,
 * unless the player declined before. ReportScore sends a score to a leaderboard chosen by game
 * mode, and ShowLeaderboard signs in on demand before opening the leaderboard UI. During each
 * sign-in AdmobController.PopUpPausedGame is true; it is cleared half a second after the callback,
 * using a timer on DonotDestroyOnLoad.instance.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

public class GoogleGameServices {

    static Action<bool> onCloudSaveGame;
    static Action<bool> onCloudSaveLoad;
    static Action<bool> onAccountConnected;
    static Timer.Task onCloudSaveGameTimer;
    static Timer.Task onCloudSaveLoadingTimer;
    /// <summary>
    /// Static, so every instance shares the sign-in result; ReportScore does nothing while it is
    /// false.
    /// </summary>
    static bool LoggedIn = false;

    public GoogleGameServices () {
        PlayGamesPlatform.Activate ();
        FirstLogin ();
    }

    void Authenticate () {
        AdmobController.PopUpPausedGame = true;
        Social.localUser.Authenticate ((bool success) => {

            LoggedIn = success;

            if (!success) {
                // Remembering the refusal makes FirstLogin skip automatic sign-in on later
                // launches; a successful sign-in from ShowLeaderboard sets it back to 0.
                PlayerPrefs.SetInt ("declined_play_services", 1);
            }

            Timer.Schedule (DonotDestroyOnLoad.instance, 0.5f, () => {
                AdmobController.PopUpPausedGame = false;
            });
        });
    }

    public void FirstLogin () {

        int declined_play_services = PlayerPrefs.GetInt ("declined_play_services", 0);
        if (declined_play_services == 1) {
            return;
        }
        Authenticate ();
    }

    public void ReportScore (int score, GameMode currentMode) {

        if (!LoggedIn) {
            return;
        }

        // Modes without a case, such as MODE_2048 and NONE, report to the classic ID.
        string leaderboard = "LEADERBOARD_ID_CLASSIC";
        switch (currentMode) {
            case GameMode.MODE_CLASSIC:
                leaderboard = "LEADERBOARD_ID_CLASSIC";
                break;
            case GameMode.MODE_3_BLOCKS:
                leaderboard = "LEADERBOARD_ID_3_BLOCKS";
                break;
            case GameMode.MODE_TIMED:
                leaderboard = "LEADERBOARD_ID_TIMED";
                break;
            case GameMode.MODE_BOMB:
                leaderboard = "LEADERBOARD_ID_BOMB";
                break;
        }
        // The report result is ignored.
        Social.ReportScore (score, leaderboard, (bool success) => { });
    }

    /// <summary>
    /// When signed out, it tries to sign in and opens the leaderboard only if that succeeds.
    /// </summary>
    public void ShowLeaderboard () {
        if (LoggedIn) {
            ((PlayGamesPlatform) Social.Active).ShowLeaderboardUI ();
        } else {
            AdmobController.PopUpPausedGame = true;
            Social.localUser.Authenticate ((bool success) => {
                LoggedIn = success;
                if (success) {
                    ((PlayGamesPlatform) Social.Active).ShowLeaderboardUI ();
                    PlayerPrefs.SetInt ("declined_play_services", 0);
                }

                Timer.Schedule (DonotDestroyOnLoad.instance, 0.5f, () => {
                    AdmobController.PopUpPausedGame = false;
                });
            });
        }
    }
}
