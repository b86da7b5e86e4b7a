/*
 * Runs a how-to-play dialog with two panels: a first panel of buttons and a second panel that
 * holds the instructions for one game mode. Each mode button plays the click sound, switches to
 * the second panel, hides all four mode views and shows only the chosen one. The back button
 * returns to the first panel. On start, if a mode is set and its tutorial flag is not yet stored,
 * that mode's instructions open directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ZKWCryptoPlayerPrefs;

public class HTPDialog : Dialog
{
	[Header("UI HTP:")]
	public GameObject UIHTPClassic;
	public GameObject UIHTPClassicPlus;
	public GameObject UIHTPTimed;
	public GameObject UIHTPBomb;

	public GameObject UIHTPPanel1;
	public GameObject UIHTPPanel2;

	public GameObject UIHTPReturnButton;
	public GameObject UIHTPOkButton;

	public void OnClickHTPClassic()
	{
        OnClickHTPAnyButton();
        // Hiding all four views first keeps exactly one mode view active, whichever was shown
        // before.
        OffAllUIHTPPanels();
		UIHTPClassic.SetActive (true);
	}

	public void OnClickHTPClassicPlus()
	{
        OnClickHTPAnyButton();
        OffAllUIHTPPanels();
		UIHTPClassicPlus.SetActive (true);
	}

	public void OnClickHTPTimed()
	{
        OnClickHTPAnyButton();
        OffAllUIHTPPanels();
		UIHTPTimed.SetActive (true);
	}

	public void OnClickHTPBomb()
	{
        OnClickHTPAnyButton();
        OffAllUIHTPPanels();
		UIHTPBomb.SetActive (true);
	}

	void OffAllUIHTPPanels()
	{
		UIHTPClassic.SetActive (false);
		UIHTPClassicPlus.SetActive (false);
		UIHTPTimed.SetActive (false);
		UIHTPBomb.SetActive (false);
	}

	void OnClickHTPAnyButton()
	{
        Sound.instance.PlayButton(Sound.Button.Default);
		UIHTPPanel1.SetActive (false);
		UIHTPPanel2.SetActive (true);
	}

	public void OnClickHTPBackPanel1Button ()
	{
        Sound.instance.PlayButton(Sound.Button.Default);
        UIHTPPanel1.SetActive (true);
		UIHTPPanel2.SetActive (false);
	}

	protected override void Start () {
		base.Start();
		ShowFirstTime ();
	}

	void ShowFirstTime ()
	{
		if (!Prefs.GetHTPTutorialStateByType (Game.CurrentMode) && Game.CurrentMode != GameMode.NONE) {
			// The flag is saved before the instructions open, so each mode opens them
			// automatically only the first time.
			Prefs.SetHTPTutorialStateByType (Game.CurrentMode, true);
			// On this first showing the return button is hidden and the OK button shown.
			UIHTPReturnButton.SetActive (false);
			UIHTPOkButton.SetActive (true);
			// A mode with no case here still gets its flag set and the button swap, but the first
			// panel stays shown.
			switch (Game.CurrentMode) {
			case GameMode.MODE_CLASSIC:
				OnClickHTPClassic ();
				break;
			case GameMode.MODE_3_BLOCKS:
                    OnClickHTPClassicPlus();
				break;
			case GameMode.MODE_TIMED:
				OnClickHTPTimed ();
				break;
			case GameMode.MODE_BOMB:
				OnClickHTPBomb ();
				break;
			}
		}
	}
}
