/*
 * Drives the game scene. Awake registers the static instance and increments the session counter,
 * and the first-start flag stays set only while that counter is 1. Start stops there until the
 * demo has been watched. After that it schedules a daily reward check (skipped on first start) and
 * a rate prompt, and shows the how-to-play dialog for modes whose tutorial state is not yet set.
 * Escape opens the pause dialog when no dialog is showing, and pausing the app saves the game
 * through GameManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MainController : BaseController
{
    public Music.Type[] musicByWorld;

    bool isGameComplete;

    public static MainController instance;

    protected override void Awake()
    {
        base.Awake();

        instance = this;

        ++Prefs.countGameSession;

        if (Prefs.isNowFirstStartApplication)
        {
            // The flag can only be cleared here, never set. On the first launch the counter is 1
            // and the flag stays true; from the second session on it becomes false.
            Prefs.isNowFirstStartApplication = Prefs.countGameSession == 1;
        }
    }

    protected override void Start()
    {
        base.Start();

        if (!Preferences.HasDemoWatched())
        {
            return;
        } 

        if (!Prefs.isNowFirstStartApplication)
        {
            // The 1.0 s and 1.5 s delays run the daily reward check before the rate panel. Both
            // callbacks check their singleton for null before using it.
            Timer.Schedule(this, 1.0f, () => {
                if (DailyRewardController.Instance != null)
                {
                    DailyRewardController.Instance.DayCheck();
                }
            });
        }

        Timer.Schedule(this, 1.5f, () => {

            if (RateController.Instance != null)
            {
                RateController.Instance.TryShowRatePanel();
            }
        });

        ShowHTPFirstTime();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!DialogController.instance.IsDialogShowing())
            {
                DialogController.instance.ShowDialog(DialogType.Pause, DialogShow.DONT_SHOW_IF_OTHERS_SHOWING);
            }
        }
    }

    public override void OnApplicationPause(bool pause)
    {
        // Saving happens before the base call, and only when the app is going to pause and a
        // GameManager exists.
        if (pause && GameManager.Instance != null)
        {
            GameManager.Instance.SaveGameJson();
        }

        base.OnApplicationPause(pause);
    }

    public void OnClickPauseButton()
    {
        // The pause and shop buttons do nothing until the demo has been watched.
        if (Preferences.HasDemoWatched())
        {
            Sound.instance.PlayButton(Sound.Button.Default);

            DialogController.instance.ShowDialog(DialogType.Pause, DialogShow.DONT_SHOW_IF_OTHERS_SHOWING);
        }
    }

    public void OnClickShopButton()
    {
        if (Preferences.HasDemoWatched())
        {
            Sound.instance.PlayButton(Sound.Button.Default);

            DialogController.instance.ShowDialog(DialogType.Shop, DialogShow.DONT_SHOW_IF_OTHERS_SHOWING);
        }
    }

    private void ShowHTPFirstTime()
    {
        // NONE and NUMERICAL never get the first-time dialog. Other modes get it until the
        // per-mode tutorial state reports true.
        if (Game.CurrentMode == GameMode.NONE || Game.CurrentMode == GameMode.NUMERICAL)
        {
            return;
        }

        if (!Prefs.GetHTPTutorialStateByType(Game.CurrentMode))
        {
            DialogController.instance.ShowDialog(DialogType.HowtoPlay, DialogShow.STACK);
        }
    }
}
