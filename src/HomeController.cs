/*
 * Handles the home screen. A mode button stores its index as the current GameMode, loads scene 1,
 * plays a click and requests an interstitial ad. The page buttons step Prefs.selectedFigureForm
 * within the bounds of modeNameTextArray and show only the matching entry. Start resets the mode
 * to NONE and syncs the visible entry with the stored page.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeController : BaseController
{
    public GameObject CanvasHTP;

    public GameObject[] modeNameTextArray;

    public void OnClickModeButton(int index)
    {
        // The button index is cast straight to GameMode, so the index set on each button must
        // match the enum's ordering.
        Game.CurrentMode = (GameMode)index;

        CUtils.LoadScene(1);

        Sound.instance.PlayButton(Sound.Button.Default);

        //## AdMob - INTERSTITIAL
        CUtils.ShowInterstitialAd(AdmobController.InterstitialType.PlayButton);
    }

    public void OnClickHTPButton()
    {
        Sound.instance.PlayButton(Sound.Button.Default);

        CanvasHTP.SetActive(true);
    }

    protected override void Start()
    {
        base.Start();

        Game.CurrentMode = GameMode.NONE;

        UpdateModeNameTexts();
    }

    public void NextPage()
    {
        MoveToPage(Prefs.selectedFigureForm + 1);

        Sound.instance.PlayButton(Sound.Button.Default);
    }

    public void PreviousPage()
    {
        MoveToPage(Prefs.selectedFigureForm - 1);

        Sound.instance.PlayButton(Sound.Button.Default);
    }

    public void MoveToPage(int pageIndex)
    {
        // Clamping keeps the stored page in range. With 3 entries, NextPage from page 2 asks for 3
        // and stays at 2, and PreviousPage from page 0 stays at 0.
        Prefs.selectedFigureForm = Mathf.Clamp(pageIndex, 0, modeNameTextArray.Length - 1);

        UpdateModeNameTexts();
    }

    public void UpdateModeNameTexts()
    {
        for (int index = 0; index < modeNameTextArray.Length; index++)
        {
            // Only the entry whose index equals the stored page is active, and a stored value
            // outside the array leaves every entry hidden.
            modeNameTextArray[index].SetActive((index == Prefs.selectedFigureForm));
        }
    }

    //---- LeaderBoard ----
    #region LeaderBoard
    public void UILeaderBoard()
    {
        Sound.instance.PlayButton(Sound.Button.Default);

        GSControler.instance.ShowLeaderboard();
    }

    #endregion
}
