/*
 * Drives the block game's three-block, timed and bomb modes and its how-to-play dialogs through
 * TestHost text commands, then checks the Game singleton and the views returned. Each test enters
 * its mode through Enter, which boots on fresh preferences with the tutorial watched and the
 * dialog closed. Helpers shape a position: FillBut packs the board, SetFigure sets queued values,
 * Place drops figures, and EndMove forces the after-move check, which the tests follow with a wait
 * command.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ModeTests
{
    static void Enter(GameMode mode, int form = 0, int seed = 1)
    {
        TestHost.EnterBlock(mode, form, seed);
    }

    /// <summary>
    /// Fills each cell on the board except the two given with a block of value 1 + (i + 2j) % 6,
    /// e.g. 2 at cell 1,0 and 3 at cell 0,1; null entries lie outside the board's shape and are
    /// skipped.
    /// </summary>
    static void FillBut(int i1, int j1, int i2, int j2)
    {
        for (int i = 0; i < 5; i++)
            for (int j = 0; j < 5; j++)
                if (Game.Instance.Map[i, j] != null && !(i == i1 && j == j1) && !(i == i2 && j == j2)) TestHost.Put(i, j, 1 + (i + 2 * j) % 6);
    }

    // Drops the figure on the first free cell that takes it.
    static bool Place(GameObject figure)
    {
        for (int i = 0; i < 5; i++)
            for (int j = 0; j < 5; j++)
            {
                GameObject cell = Game.Instance.Map[i, j];
                if (cell == null || cell.GetComponent<MapBlock>().IsOccupied) continue;
                // The queue index is looked up on each try; a figure still listed afterwards was
                // refused there, so the next free cell is tried.
                TestHost.Run("drop " + Game.Instance.NextFigureList.IndexOf(figure) + " " + i + " " + j);
                if (!Game.Instance.NextFigureList.Contains(figure)) return true;
            }
        return false;
    }

    static void SetFigure(int value)
    {
        // Gives all blocks of the first queued figure one value, so a drop beside equal blocks
        // merges.
        foreach (BlockProperties b in Game.Instance.NextFigureList[0].GetComponentsInChildren<BlockProperties>()) b.Value = value;
    }

    /// <summary>
    /// Rounds to the nearest degree before wrapping: 299.6 reads 300, 359.7 reads 0, and an angle
    /// set as -60 reads 300.
    /// </summary>
    static int Angle(GameObject figure) => Mathf.FloorToInt(figure.transform.eulerAngles.z + 0.5f) % 360;

    static void EndMove() => Game.Instance.ChangeState(GameStatePixmania.CheckMoreSteps);

    [Fact]
    public void ThreeBlocksDealsThreeFixedFiguresSideBySideAndANewSetOnceAllArePlaced()
    {
        Enter(GameMode.MODE_3_BLOCKS, 0, 6);
        List<GameObject> set = Game.Instance.NextFigureList.ToList();
        Assert.Equal(new float[] { -3, 0, 3 }, set.Select(f => f.transform.position.x));
        int[] angles = set.Select(Angle).ToArray();
        Assert.All(angles, a => Assert.Contains(a, new[] { 0, 180, 300, 120, 240, 60 }));

        // A tap does not rotate; a figure let go off the board goes back to its own slot.
        foreach (GameObject f in set)
        {
            Vector3 p = f.transform.GetChild(0).position;
            TestHost.Run($"down {p.x} {p.y}", $"up {p.x} {p.y}");
        }
        Vector3 first = set[0].transform.GetChild(0).position;
        TestHost.Run($"down {first.x} {first.y}", "move -7 -2", "up -7 -2");
        Assert.Equal(angles, set.Select(Angle));
        Assert.Equal(new float[] { -3, 0, 3 }, set.Select(f => f.transform.position.x));

        Assert.True(Place(set[0]));
        Assert.True(Place(set[1]));
        // After two drops the set is not refilled; placing the third deals three new figures.
        Assert.Equal(new[] { set[2] }, Game.Instance.NextFigureList);
        Assert.True(Place(set[2]));
        Assert.Equal(3, Game.Instance.NextFigureList.Count);
        Assert.Equal(GameStatePixmania.PlayerTurn, Game.Instance.CurrentState);
    }

    /// <summary>
    /// Each row gives a form, an angle that fits the free pair 2,2 and i,j, that pair's cell, and
    /// an angle that does not; form 0 uses multiples of 60, form 1 multiples of 90. In the first
    /// row, angle 0 fits cells 2,2 and 2,3 while -60 does not.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 2, 3, -60)]
    [InlineData(0, 180, 1, 1, 60)]
    [InlineData(0, -60, 3, 2, 0)]
    [InlineData(0, 120, 1, 2, -120)]
    [InlineData(0, -120, 2, 1, 120)]
    [InlineData(0, 60, 1, 3, 180)]
    [InlineData(1, 0, 2, 3, 90)]
    [InlineData(1, 180, 2, 1, -90)]
    [InlineData(1, -90, 3, 2, 180)]
    [InlineData(1, 90, 1, 2, 0)]
    public void ThreeBlocksGameEndsOnlyWhenNoFigureFitsInItsOwnDirection(int form, int fits, int i, int j, int fitsNot)
    {
        Enter(GameMode.MODE_3_BLOCKS, form);
        FillBut(2, 2, i, j);
        List<FigureObjectProperties> set = Game.Instance.NextFigureList.Select(f => f.GetComponent<FigureObjectProperties>()).ToList();
        foreach (FigureObjectProperties f in set)
        {
            // A single block would fit any free cell, so each figure gets a second block to make
            // its angle count.
            if (f.transform.childCount == 1) Game.Instance.BuildBlock(1).transform.SetParent(f.transform);
            f.NextFigureRotateAngle = fitsNot;
        }
        set[0].NextFigureRotateAngle = fits;

        EndMove();
        TestHost.Run("wait 0");
        Assert.Equal(GameStatePixmania.PlayerTurn, Game.Instance.CurrentState);

        set[0].NextFigureRotateAngle = fitsNot;
        EndMove();
        // Once no figure fits, the next check ends the game with the WinDialog.
        Assert.Contains("WinDialog", TestHost.Run("wait 0"));
    }

    [Fact]
    public void AFreshThreeBlockSetThatFitsNowhereEndsTheGame()
    {
        Enter(GameMode.MODE_3_BLOCKS);
        FillBut(1, 2, 2, 2);
        bool over = false;
        // Each seed deals a new set: the queue is emptied, the generator reseeded, and the
        // after-move check refills the queue and judges it.
        for (int seed = 0; seed < 300 && !over; seed++)
        {
            foreach (GameObject f in Game.Instance.NextFigureList) Object.Destroy(f);
            Game.Instance.NextFigureList.Clear();
            Random.InitState(seed);
            EndMove();
            TestHost.Run("wait 0");
            // Counted here as fitting the free cells 1,2 and 2,2: a single block, or a figure at
            // -60 or 120.
            bool fits = Game.Instance.NextFigureList.Any(f => f.transform.childCount == 1
                || f.GetComponent<FigureObjectProperties>().NextFigureRotateAngle is -60 or 120);
            over = Game.Instance.CurrentState != GameStatePixmania.PlayerTurn;
            Assert.Equal(!fits, over);
        }
        Assert.True(over);
    }

    [Fact]
    public void TimedClockCountsDownStopsOnPauseGainsOnMergesAndEndsTheGameAtZero()
    {
        Enter(GameMode.MODE_TIMED);
        CurrencyController.CreditBalance(1000);
        Timed timed = Game.Instance.timed;
        Assert.True(Game.Instance.TimedPanel.activeInHierarchy);
        Assert.InRange(timed.currentTime, 57.5f, 58.5f);
        Assert.Equal(((int)timed.currentTime).ToString(), timed.timeText.text);

        TestHost.Run("call MainController OnClickPauseButton");
        float paused = timed.currentTime;
        TestHost.Run("wait 5");
        Assert.Equal(paused, timed.currentTime);
        TestHost.Run("call PauseDialog OnContinueClick");
        // Five seconds of pause changed nothing; after continuing, about one second has gone off
        // the paused reading.
        Assert.InRange(timed.currentTime, paused - 1.1f, paused - 0.9f);

        TestHost.Put(1, 2, 5);
        TestHost.Put(3, 2, 5);
        SetFigure(5);
        timed.currentTime = 20;
        // The dropped 5 lands between the 5s at 1,2 and 3,2, and they merge into a 6 at 2,2, which
        // raises the clock from 20 to about 22.
        TestHost.Run("drop 0 2 2");
        Assert.Equal(6, Game.Instance.Map[2, 2].GetComponent<MapBlock>().LinkedBlock.GetComponent<BlockProperties>().Value);
        Assert.InRange(timed.currentTime, 21.5f, 22.5f);

        timed.currentTime = 1;
        Assert.Contains("WinDialog", TestHost.Run("wait 1"));
        Assert.Equal(0, timed.currentTime);
        Assert.Equal(TypeGameOver.TIME_IS_OVER, Game.Instance.typeGameOver);

        TestHost.Run("call UIBoosterManager OnContinueButtonClick");
        Assert.InRange(timed.currentTime, 28.5f, 29.5f);
    }

    /// <summary>
    /// 59 with one merge stops at 60; 40 with two merges gains 6 and reaches 46.
    /// </summary>
    [Theory]
    [InlineData(59f, 1, 60f)]
    [InlineData(40f, 2, 46f)]
    public void MergeChainsAddTimeUpToTheFullTime(float left, int merges, float expected)
    {
        Enter(GameMode.MODE_TIMED);
        Game.Instance.timed.currentTime = left;
        Game.Instance.timed.AddTimeByCountLine(merges);
        Assert.Equal(expected, Game.Instance.timed.currentTime);
    }

    /// <summary>
    /// Reads the Bomb on each occupied cell's block and keeps those whose Occupied flag is set.
    /// </summary>
    static List<Bomb> Armed() => Game.Instance.Map.Cast<GameObject>().Where(c => c != null && c.GetComponent<MapBlock>().LinkedBlock != null)
        .Select(c => c.GetComponent<MapBlock>().LinkedBlock.GetComponent<Bomb>()).Where(b => b.Occupied).ToList();

    [Fact]
    public void BombArmsOnTheFifthMoveCountsDownAndEndsTheGameAtZero()
    {
        Enter(GameMode.MODE_BOMB, 0, 2);
        CurrencyController.CreditBalance(1000);
        for (int move = 1; move <= 5; move++)
        {
            Assert.Empty(Armed());
            Assert.True(Place(Game.Instance.NextFigureList[0]));
        }
        // After the fifth placement exactly one bomb is armed, at 9, and each later move takes one
        // off.
        Bomb bomb = Assert.Single(Armed());
        Assert.Equal("9", bomb.countDownText.text);
        Assert.True(bomb.bombObject.activeInHierarchy);
        Assert.True(Place(Game.Instance.NextFigureList[0]));
        Assert.Equal("8", bomb.countDownText.text);

        bomb.countDownCurrent = 1;
        Assert.True(Place(Game.Instance.NextFigureList[0]));
        Assert.Contains("WinDialog", Host.View());
        Assert.Equal(0, bomb.countDownCurrent);

        UIBoosterManager.Instance.OnContinueButtonClick();
        Assert.False(bomb.Occupied);
        Assert.Empty(Game.Instance.bombList);
    }

    [Fact]
    public void TheFirstBombToReachZeroEndsTheGameThatMove()
    {
        Enter(GameMode.MODE_BOMB);
        Bomb[] bombs = { TestHost.Put(0, 1, 1, 2), TestHost.Put(4, 2, 2, 1), TestHost.Put(0, 3, 3, 3) };
        EndMove();
        Assert.Contains("WinDialog", TestHost.Run("wait 0"));
        // Bombs at 2, 1 and 3 went into bombList in that order; one check took the first to 1 and
        // the second to 0, which ended the game, so the third still reads 3.
        Assert.Equal(new[] { 1, 0, 3 }, bombs.Select(b => b.countDownCurrent));
    }

    /// <summary>
    /// The first row puts the bomb on one of the merging 2s at 1,2; the second puts it on a 4 at
    /// 2,3, beside the 7s that merge.
    /// </summary>
    [Theory]
    [InlineData(2, 1, 2)]
    [InlineData(7, 2, 3)]
    public void MergingOrBlastingABlockRemovesItsBomb(int value, int bombI, int bombJ)
    {
        Enter(GameMode.MODE_BOMB);
        TestHost.Put(1, 2, value);
        TestHost.Put(2, 2, value);
        TestHost.Put(bombI, bombJ, bombI == 1 ? value : 4, 1);
        SetFigure(value);
        // The drop at 3,2 completes three equal values from 1,2 to 3,2; the wait lets the merge
        // finish.
        TestHost.Run("drop 0 3 2", "wait 1");
        Assert.Null(Game.Instance.Map[bombI, bombJ].GetComponent<MapBlock>().LinkedBlock);
        Assert.Empty(Game.Instance.bombList);
        Assert.Equal(GameStatePixmania.PlayerTurn, Game.Instance.CurrentState);
    }

    [Theory]
    [InlineData(GameMode.MODE_CLASSIC, "UIHTPClassic")]
    [InlineData(GameMode.MODE_3_BLOCKS, "UIHTPClassicPlus")]
    [InlineData(GameMode.MODE_TIMED, "UIHTPTimed")]
    [InlineData(GameMode.MODE_BOMB, "UIHTPBomb")]
    public void HowToPlayOpensOnTheModesInstructionsTheFirstTimeOnly(GameMode mode, string panel)
    {
        TestHost.Start("block");
        Preferences.MarkDemoWatched();
        // Only the demo is marked watched, not the per-mode how-to-play, so entering the mode
        // shows its panel.
        TestHost.Run("call HomeController OnClickModeButton " + (int)mode);
        HTPDialog htp = Object.FindObjectOfType<HTPDialog>();
        Assert.Equal(new[] { panel }, new[] { htp.UIHTPClassic, htp.UIHTPClassicPlus, htp.UIHTPTimed, htp.UIHTPBomb }
            .Where(p => p.activeInHierarchy).Select(p => p.name));
        Assert.True(htp.UIHTPOkButton.activeInHierarchy);

        // Going home through pause and entering the same mode again opens no dialog the second
        // time.
        string view = TestHost.Run("call Dialog Close", "call MainController OnClickPauseButton", "call PauseDialog OnHomeClick",
            "call HomeController OnClickModeButton " + (int)mode);
        Assert.Contains("dialogs: none", view);
    }
}
