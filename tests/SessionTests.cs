/*
 * Checks that block games are saved and resumed per mode and form, and survive leaving home, a
 * comma decimal separator, a damaged save and a relaunch, and that pause, restart, continues,
 * background saving and the daily reward behave as played. StartWatched boots on fresh preferences
 * with the demo and every mode's how-to-play marked seen, so entering a mode goes straight to the
 * board. A bare Host.Boot relaunches without the preference clearing that TestHost.Start does, and
 * Kept trims views so states before and after can be compared.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SessionTests
{
    const string Home = "call PauseDialog OnHomeClick";
    const string PauseButton = "call MainController OnClickPauseButton";

    static void StartWatched()
    {
        TestHost.Start("block");
        Preferences.MarkDemoWatched();
        // Walks the enum from MODE_CLASSIC to MODE_BOMB inclusive, so it relies on those two
        // bounding the modes in order.
        for (GameMode mode = GameMode.MODE_CLASSIC; mode <= GameMode.MODE_BOMB; mode++)
        {
            Prefs.SetHTPTutorialStateByType(mode, true);
        }
    }

    /// <summary>
    /// What a save keeps: board, queued figures with angles and prices (the slot a figure waits in
    /// is not kept).
    /// </summary>
    static string Kept(string view)
    {
        // The view must contain "board", or IndexOf gives -1 and Substring throws; the slot lines
        // are then blanked out.
        return Regex.Replace(view.Substring(view.IndexOf("board")), "  first block at .*", "");
    }

    static int Occupied()
    {
        return Game.Instance.Map.Cast<GameObject>().Count(cell => cell != null && cell.GetComponent<MapBlock>().IsOccupied);
    }

    [Fact]
    public void EachMoveIsSavedPerModeAndFormAndTheSameModeAndFormResumeIt()
    {
        StartWatched();
        string played = Kept(TestHost.Run("call HomeController OnClickModeButton 0", "drop 0 2 2"));
        Assert.NotEqual(0, Occupied());

        // Relaunches on the stored preferences with another seed; the next page's mode 0 opens an
        // empty 25-cell board with a separate save.
        Host.Boot("block", 2);
        TestHost.Run("call HomeController NextPage", "call HomeController OnClickModeButton 0");
        Assert.Equal(25, Game.Instance.Map.Cast<GameObject>().Count(cell => cell != null));
        Assert.Equal(0, Occupied());

        // Back on the first page, the same mode and form resume the game played before the
        // relaunch.
        string view = TestHost.Run(PauseButton, Home, "call HomeController PreviousPage", "call HomeController OnClickModeButton 0");

        Assert.Equal(played, Kept(view));
    }

    [Fact]
    public void AGameSavedWhereTheDecimalSeparatorIsACommaResumesInPlace()
    {
        StartWatched();
        CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        // The whole round trip, a move, leaving home and re-entering, runs under a comma
        // separator; the culture is put back even if a command throws.
        CultureInfo.CurrentCulture = comma;
        try
        {
            TestHost.Run("call HomeController OnClickModeButton 0", "drop 0 2 2", PauseButton, Home, "call HomeController OnClickModeButton 0");
        }
        finally
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        MapBlock cell = Game.Instance.Map[2, 2].GetComponent<MapBlock>();
        // The resumed block sits within 0.01 of its cell's centre, so its saved position was read
        // back correctly.
        Assert.True(Vector2.Distance(cell.Center, cell.LinkedBlock.transform.position) < 0.01f);
    }

    [Theory]
    [InlineData(GameMode.MODE_3_BLOCKS)]
    [InlineData(GameMode.MODE_TIMED)]
    [InlineData(GameMode.MODE_BOMB)]
    public void LeavingHomeKeepsAnglesPricesTimeAndBombs(GameMode mode)
    {
        StartWatched();
        TestHost.Run("call HomeController OnClickModeButton " + (int)mode, "drop 0 2 2");
        if (mode == GameMode.MODE_BOMB)
        {
            Bomb bomb = Game.Instance.Map[2, 2].GetComponent<MapBlock>().LinkedBlock.GetComponent<Bomb>();
            bomb.countDownCurrent = 4;
            bomb.OccupyBlock();
            // Arms the dropped block's bomb at 4 and changes the static Bomb.Increment, both of
            // which have to survive leaving.
            Bomb.Increment = 7;
        }
        UIBoosterManager.Instance.continuePrice = 900;
        UIBoosterManager.Instance.booster2Price = 400;
        UIBoosterManager.Instance.isFirstUsegeContinueInCurrentSession = false;
        string left = Kept(TestHost.Run(PauseButton));
        int time = (int)Game.Instance.timed.currentTime;

        string back = Kept(TestHost.Run(Home, "call HomeController OnClickModeButton " + (int)mode));

        Assert.Equal(left, back);
        Assert.False(UIBoosterManager.Instance.isFirstUsegeContinueInCurrentSession);
        // The clock may lose up to about a second going home and back, but gains none.
        if (mode == GameMode.MODE_TIMED) Assert.InRange(Game.Instance.timed.currentTime, time - 1.1f, time);
        if (mode == GameMode.MODE_BOMB) Assert.Equal(7, Bomb.Increment);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ALostGameStartsAgainUnlessAContinueRevivedIt(bool revive)
    {
        StartWatched();
        CurrencyController.CreditBalance(1000);
        // Mode 2 runs a clock, so waiting 60 seconds after one move loses the game and leaves the
        // state at TitleScreen.
        TestHost.Run("call HomeController OnClickModeButton 2", "drop 0 2 2", "wait 60");
        Assert.Equal(GameStatePixmania.TitleScreen, Game.Instance.CurrentState);
        if (revive) TestHost.Run("call UIBoosterManager OnContinueButtonClick");
        string left = Kept(TestHost.Run("call Dialog Close", PauseButton));

        string back = Kept(TestHost.Run(Home, "call HomeController OnClickModeButton 2"));
        int occupied = Occupied();
        // A relaunch on the kept preferences, after which mode 2 is entered once more.
        Host.Boot("block", 1);
        string relaunched = Kept(TestHost.Run("call HomeController OnClickModeButton 2"));

        // A revived game resumes unchanged both times; an unrevived one restarts empty both times,
        // and the continue price reads 900 after a revive and 450 without.
        if (revive) Assert.Equal(new[] { left, left }, new[] { back, relaunched });
        else Assert.Equal(new[] { 0, 0 }, new[] { occupied, Occupied() });
        Assert.Equal(revive ? 900 : 450, UIBoosterManager.Instance.continuePrice);
    }

    [Fact]
    public void RestartClearsTheBoardAndStartsOver()
    {
        StartWatched();
        TestHost.Run("call HomeController OnClickModeButton 0", "drop 0 2 2");
        Assert.NotEqual(0, Occupied());

        string view = TestHost.Run(PauseButton, "call PauseDialog OnRestartClick");

        Assert.Equal(0, Occupied());
        Assert.Contains("score 0 ", view);
        Assert.Equal(GameStatePixmania.PlayerTurn, Game.Instance.CurrentState);
    }

    [Fact]
    public void ADamagedSaveStartsANewGameThatIsThenResumed()
    {
        StartWatched();
        PlayerPrefs.SetInt("completed0_0", 0);
        // A completion flag and a save under mode 0's keys that the game does not restore;
        // entering starts a new game instead.
        PlayerPrefs.SetString("save0_0", "3,1,450,100,200,300|1_2_0|1,2,2,-1.95,1.8|2,1,2,0.97");

        TestHost.Run("call HomeController OnClickModeButton 0");

        Assert.Equal(0, Occupied());
        Assert.Equal(0, ScoreController.GetBalance());
        string played = Kept(TestHost.Run("drop 0 2 2"));
        // The new game's first move is then saved and resumed like any other.
        Assert.Equal(played, Kept(TestHost.Run(PauseButton, Home, "call HomeController OnClickModeButton 0")));
    }

    [Theory]
    [InlineData(PauseButton, "call PauseDialog OnContinueClick")]
    [InlineData("key Escape", "key Escape")]
    public void PauseStopsPlayAndTheClockUntilResumed(string pause, string resume)
    {
        StartWatched();
        TestHost.Run("call HomeController OnClickModeButton 2", pause);
        float time = Game.Instance.timed.currentTime;

        // While paused, three seconds and a drop change nothing: the clock holds and the board
        // stays empty.
        string view = TestHost.Run("wait 3", "drop 0 2 2");

        Assert.Contains("PauseDialog", view);
        Assert.Equal(GameStatePixmania.Pause, Game.Instance.CurrentState);
        Assert.Equal(time, Game.Instance.timed.currentTime);
        Assert.Equal(0, Occupied());

        view = TestHost.Run(resume, "drop 0 2 2");

        Assert.Contains("dialogs: none", view);
        Assert.NotEqual(0, Occupied());
        Assert.True(Game.Instance.timed.currentTime < time);
    }

    [Theory]
    [InlineData("block")]
    [InlineData("link")]
    public void GoingToTheBackgroundWritesThePreferencesAndTheLinkBoard(string program)
    {
        TestHost.Start(program);
        TestHost.Run("call HomeController OnClickModeButton 0");
        string file = Environment.GetEnvironmentVariable("PLAYERPREFS");
        // PLAYERPREFS names the per-process file set in TestHost's static constructor; deleting it
        // first shows that the pause command wrote it again.
        File.Delete(file);

        TestHost.Run("pause");

        string saved = File.ReadAllText(file);
        Assert.Contains("count_game_session\t1", saved);
        if (program == "link")
        {
            MapTile[,] tiles = MapManager.instance.mapTiles;
            // The 25 link-board weights row by row, k / 5 being the row and k % 5 the column.
            string weights = string.Join(",", Enumerable.Range(0, 25).Select(k => tiles[k / 5, k % 5].weight));
            Assert.Contains("\"mapWeightList\":[" + weights + "]", saved);
        }
    }

    [Fact]
    public void DailyRewardOnceADayAndTheRatePanelOnceFromTheThirdSession()
    {
        StartWatched();
        int[] coins = new int[4];
        bool[] rate = new bool[4];
        for (int s = 0; s < 4; s++)
        {
            // Before the fourth session the reward day is set back to yesterday, so another reward
            // is due.
            if (s == 3) PlayerPrefs.SetString("daily_reward_day", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            TestHost.Run("call HomeController OnClickModeButton 0", "wait 1");
            coins[s] = CurrencyController.GetBalance();
            rate[s] = RateController.Instance.ratePanel.activeSelf;
            TestHost.Run(PauseButton, Home);
        }

        // The balance goes 0, 50, 50, 100: one reward of 50 shows by the second session and
        // another only after the day moved back; the rate panel shows in the third session only.
        Assert.Equal(new int[] { 0, 50, 50, 100 }, coins);
        Assert.Equal(new bool[] { false, false, true, false }, rate);
    }
}
