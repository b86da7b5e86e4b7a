// Stand-in for the AdMob ad controller (AdmobController): no ad is shown; a request is printed, or
// printed as held back while a pop-up has paused the game.
using UnityEngine;

public static class AdmobController
{
    public enum InterstitialType
    {
        PlayButton,
        PauseQuit
    }

    public static bool PopUpPausedGame;

    public static void ShowInterstitial(InterstitialType type)
    {
        if (PopUpPausedGame) Debug.Log("[AdMob] interstitial " + type + " held back: a pop-up has paused the game");
        else Debug.Log("[AdMob] interstitial " + type + " requested");
    }
}
