/*
 * Pauses the game while the dialog is open and offers continue, home and restart. In timed mode
 * the timed component is also disabled on open and enabled again on continue. Home saves and loads
 * scene 0, restart cleans up and loads scene 1, and both then close and request an interstitial
 * ad. Escape acts like continue.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PauseDialog : Dialog
{
	protected override void Start () {
		base.Start();
		if(Game.CurrentMode== GameMode.MODE_TIMED) {
			Game.Instance.timed.enabled = false;
		}
		if(Game.Instance != null) {
			Game.Instance.Pause ();
		}
	}

	public void OnContinueClick() {
		if(Game.CurrentMode== GameMode.MODE_TIMED) {
			Game.Instance.timed.enabled = true;
		}
		if (Game.Instance != null) {
			Game.Instance.UIResume ();
		}
        Sound.instance.PlayButton(Sound.Button.Default);
		Close();
	}

	public void OnHomeClick() {
		if (Game.Instance != null) {
			Game.Instance.SaveGame ();
		}
		if (GameManager.Instance != null) {
			GameManager.Instance.SaveGameJson ();
		}
		// The scene load is requested before the sound, Close and the ad request run.
		CUtils.LoadScene (0, true);
		Sound.instance.PlayButton(Sound.Button.Default);
		Close();
        CUtils.ShowInterstitialAd(AdmobController.InterstitialType.PauseQuit);
	}

	public void OnRestartClick() {
		if (Game.Instance != null) {
			Game.Instance.Cleanup();
		}
		if (GameManager.Instance != null) {
			// Runs after Cleanup, so it acts on the cleaned-up game state.
			GameManager.Instance.SaveGame0 ();
		}
		CUtils.LoadScene (1, true);
		Sound.instance.PlayButton(Sound.Button.Default);
		Close();
        CUtils.ShowInterstitialAd(AdmobController.InterstitialType.PauseQuit);
    }

	protected override void Update () {
		if (Input.GetKeyDown (KeyCode.Escape)) {
			OnContinueClick();
		}
	}

}
