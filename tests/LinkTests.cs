/*
 * Tests the link game, in which a drag chains neighbouring tiles and merges them into the last
 * one. Board lays out weights on MapManager's tiles, either directly or with Stuck cells so that
 * no extra move exists. TestHost's link command drags through the given row and column pairs.
 * Tests then read weights, score, coins, prices and the save after the tutorial, chain rules,
 * refills, the landing animation, game end, boosters, save-and-restore and the shape setting.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZKWCryptoPlayerPrefs;

public class LinkTests
{
    /// <summary>
    /// Values a new or refilled tile may take, as these tests expect.
    /// </summary>
    static readonly int[] Fresh = { 2, 4, 8 };

    static MapTile T(int i, int j) => MapManager.instance.mapTiles[i, j];

    static int[] Weights() => MapManager.instance.mapTiles.Cast<MapTile>().Select(t => t.weight).ToArray();

    // 32..512 with no two neighbours (8 directions) equal: no move.
    static int Stuck(int i, int j) => 1 << (5 + (i + 2 * j) % 5);

    /// <summary>
    /// Sets each tile's weight from (row, column) and refreshes its look. With Stuck, (0,0) gets
    /// 32, (1,0) 64 and (1,1) 256.
    /// </summary>
    static void Board(Func<int, int, int> weight)
    {
        foreach (MapTile t in MapManager.instance.mapTiles)
        {
            t.weight = weight(t.row, t.column);
            t.UpdateWeightAndColor();
        }
    }

    // A new install that has seen the tutorial, on the link board.
    static void Enter()
    {
        TestHost.Start("link");
        // Marking the first tutorial panel as seen keeps the tutorial away, so links act at once.
        Prefs.firstTutorialPanelState = true;
        TestHost.Run("call HomeController OnClickModeButton 4");
    }

    [Fact]
    public void FirstRunOpensAFreshBoardAndATutorialThatStepsEachMoveThenGoes()
    {
        // Without that flag the tutorial runs. Each step activates field index move, and a link on
        // an all-2 board advances it until the tutorial object is destroyed and its running flag
        // is cleared.
        TestHost.Start("link");
        TestHost.Run("call HomeController OnClickModeButton 4");

        Assert.All(Weights(), w => Assert.Contains(w, Fresh));
        Assert.True(MapManager.instance.CheckMoreSteps());
        GameObject[] fields = UITutorial.Instance.fields;
        for (int move = 0; move < fields.Length; move++)
        {
            Assert.Equal(move, Array.FindIndex(fields, f => f.activeSelf));
            Board((i, j) => 2);
            TestHost.Run("link 0 0 0 1");
        }
        Assert.True(UITutorial.Instance == null);
        Assert.False(Prefs.firstTutorialPanelRunningState);
    }

    [Fact]
    public void DraggingMarksTheChainDropsOnBackingUpAndMergesIntoTheLastTile()
    {
        Enter();
        Board((i, j) => i == 0 ? 2 : Stuck(i, j));
        // Tile positions are stored row by row, five per row, so (i,j) is at index i·5 + j.
        Vector3 P(int i, int j) => LineDrawer.instance.mapTilePositions[i * 5 + j];

        // The drag 0,2 → 0,1 → 0,0 marks each tile. Moving back to 0,1 unmarks 0,0, and releasing
        // merges the two 2s into a 4 at 0,1 and clears every mark.
        TestHost.Run($"down {P(0, 2).x} {P(0, 2).y}", $"move {P(0, 1).x} {P(0, 1).y}", $"move {P(0, 0).x} {P(0, 0).y}");
        Assert.True(T(0, 0).Occupied && T(0, 0).spriteRendererFigureSubstrate.enabled);
        TestHost.Run($"move {P(0, 1).x} {P(0, 1).y}");
        Assert.False(T(0, 0).Occupied || T(0, 0).spriteRendererFigureSubstrate.enabled);
        Assert.True(T(0, 1).Occupied && T(0, 1).spriteRendererFigureSubstrate.enabled);
        TestHost.Run($"up {P(0, 1).x} {P(0, 1).y}");

        Assert.Equal(4, T(0, 1).weight);
        Assert.Equal(4, ScoreController.GetBalance());
        Assert.All(MapManager.instance.mapTiles.Cast<MapTile>(), t => Assert.False(t.Occupied || t.spriteRendererFigureSubstrate.enabled));
    }

    [Theory]
    [InlineData("link 0 1 0 0 1 1", 4, 4)]         // a double is refused as the second tile
    [InlineData("link 0 2 0 1 0 0", 8, 8)]         // from the third tile on it is taken
    [InlineData("link 1 2 1 1 1 0 0 0", 8, 8)]     // 2+2+2+4 = 10 rounds down to 8
    [InlineData("link 0 1 1 1 0 1 0 0", 4, 0)]     // backing up leaves one tile: nothing merges
    [InlineData("link 0 1 1 0", 4, 0)]             // tiles that touch at a corner are not neighbours
    public void ChainRules(string link, int bottom, int score)
    {
        Enter();
        // Rows 0–1, columns 0–3 hold 2s with a 4 at (0,0); every other tile is Stuck.
        Board((i, j) => i < 2 && j < 4 ? (i + j == 0 ? 4 : 2) : Stuck(i, j));

        TestHost.Run(link);

        Assert.Equal(bottom, T(0, 0).weight);
        Assert.Equal(score, ScoreController.GetBalance());
    }

    [Fact]
    public void ALongChainScoresPaysShowsAWordAndRefills()
    {
        Enter();
        Board((i, j) => i < 2 ? 2 : Stuck(i, j));

        // Eight 2s run along row 0 and back along row 1 to (1,2), which becomes 16. The chain pays
        // 48 points, 4 coins and NICE!, and the four listed tiles must hold fresh values.
        TestHost.Run("link 0 0 0 1 0 2 0 3 0 4 1 4 1 3 1 2");

        Assert.Equal(48, ScoreController.GetBalance());
        Assert.Equal(4, CurrencyController.GetBalance());
        Assert.Equal("NICE!", GameManager.Instance.CongratWordText.text);
        Assert.True(GameManager.Instance.CanvasCongratWord.activeSelf);
        Assert.Equal(16, T(1, 2).weight);
        Assert.All(new[] { T(0, 0), T(0, 4), T(1, 3), T(1, 4) }, t => Assert.Contains(t.weight, Fresh));
    }

    [Fact]
    public void TheTurnComesBackOnlyOnceEveryTileHasLanded()
    {
        Enter();
        Board((i, j) => i < 2 && j < 4 ? 2 : Stuck(i, j));
        Vector3 P(int i, int j) => LineDrawer.instance.mapTilePositions[i * 5 + j];

        // Row 0 loses three tiles and row 1, scanned last, one: row 0's tiles fall furthest.
        // The link command's drag, without the second of frames that the command runs after it.
        Host.Link("link 0 2 0 1 0 0 1 0 1 1".Split(' '));

        // Frames are stepped one at a time; the turn must come back within 120 frames, and every
        // tile must then sit within 0.01 of its slot.
        for (int frame = 0; GameManager.Instance.CurrentState != GameState.GamersTurn; frame++)
        {
            Assert.True(frame < 120);
            Engine.Frame();
        }
        Assert.All(MapManager.instance.mapTiles.Cast<MapTile>(), t => Assert.True(Vector2.Distance(P(t.row, t.column), t.transform.position) < 0.01f));
    }

    [Theory]
    [InlineData(3, 2, 1, 0, 4)]
    [InlineData(7, 2, 1, 1, 16)]
    [InlineData(12, 2, 1, 9, 48)]
    [InlineData(16, 2, 1, 16, 128)]
    [InlineData(2, 32, 1, 5, 64)]
    [InlineData(2, 32, 2, 5, 128)]   // the bonus for 64 is paid once
    public void CoinsAndScoreByChain(int length, int weight, int times, int coins, int score)
    {
        Enter();
        // The path snakes across rows: k = 0..4 is row 0 left to right and k = 5..9 is row 1 right
        // to left, so k = 6 is "1 3".
        var snake = Enumerable.Range(0, length).Select(k => $"{k / 5} {(k / 5 % 2 == 0 ? k % 5 : 4 - k % 5)}");
        for (int n = 0; n < times; n++)
        {
            // Rows 0–3 get weight and row 4 is Stuck; the board is reset before each repeat, so
            // the second 64 earns no extra coins.
            Board((i, j) => i * 5 + j < 20 ? weight : Stuck(i, j));
            TestHost.Run("link " + string.Join(" ", snake));
        }

        Assert.Equal(coins, CurrencyController.GetBalance());
        Assert.Equal(score, ScoreController.GetBalance());
    }

    [Fact]
    public void TheBestScoreIsKeptApartFromTheBlockGamesClassicBest()
    {
        TestHost.Start("link");
        Prefs.firstTutorialPanelState = true;
        // A classic best of 99999 stored under best_score_0 must neither show in the link line nor
        // be overwritten.
        PlayerPrefs.SetInt("best_score_0", 99999);
        TestHost.Run("call HomeController OnClickModeButton 0");
        Board((i, j) => i == 0 ? 2 : Stuck(i, j));

        Assert.Contains("score 4  best 4", TestHost.Run("link 0 0 0 1"));
        Assert.Equal(99999, PlayerPrefs.GetInt("best_score_0", 0));
    }

    [Theory]
    [InlineData(1024, 0, "score 2048 reported")]        // won by 2048
    [InlineData(16, 100000, "score 512 reported")]      // stuck, not the best score
    public void TheEndClearsTheSaveAndReports(int weight, int best, string report)
    {
        Enter();
        BestScoreController.SetBalance(best);
        ScoreController.SetBalance(100);
        // Only (0,3) and (0,4) share a weight. Linking them ends the game, with 2048 from two
        // 1024s or with a stuck board from two 16s.
        Board((i, j) => i == 0 && j > 2 ? weight : Stuck(i, j));
        // Saving first gives the end a save to clear: save4 must be empty afterwards.
        GameManager.Instance.SaveGameJson();
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        string view;
        try
        {
            view = TestHost.Run("link 0 4 0 3");
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("dialogs: WinDialog(Clone)", view);
        Assert.Equal("", CPlayerPrefs.GetString("save4"));
        Assert.Contains(report, log.ToString());
        // The current score is reported only when the stored best was 0, and the largest weight
        // reported is remembered in Prefs.
        Assert.Equal(best == 0, log.ToString().Contains("score " + ScoreController.GetBalance() + " reported"));
        Assert.Equal(MapManager.instance.GetMaxWeightOnMap(), Prefs.maxWeightOnMapReported);
    }

    [Fact]
    public void ABoardSavedAfterTheEndEndsAgainOnTheNextStart()
    {
        Enter();
        Board((i, j) => i == 0 && j > 2 ? 16 : Stuck(i, j));
        // Ending, closing the dialog and pausing store a finished board. After a reboot, entering
        // the mode shows the win dialog again.
        TestHost.Run("link 0 4 0 3", "call Dialog Close", "pause");

        Host.Boot("link", 2);

        Assert.Contains("dialogs: WinDialog(Clone)", TestHost.Run("call HomeController OnClickModeButton 4"));
    }

    [Fact]
    public void PauseDialogHomeKeepsTheGameAndRestartStartsAfresh()
    {
        Enter();
        Board((i, j) => i == 0 ? 2 : Stuck(i, j));
        // Going home through pause and re-entering keeps the score of 4 from the linked pair;
        // Restart zeroes it and deals a fresh board.
        TestHost.Run("pause", "link 0 0 0 1", "key Escape", "call PauseDialog OnHomeClick", "call HomeController OnClickModeButton 4");
        Assert.Equal(4, ScoreController.GetBalance());

        TestHost.Run("key Escape", "call PauseDialog OnRestartClick");

        Assert.Equal(0, ScoreController.GetBalance());
        Assert.All(Weights(), w => Assert.Contains(w, Fresh));
    }

    [Fact]
    public void BoosterExplainsFirstSendsToTheShopArmsCancelsAndDoublesItsPrice()
    {
        Enter();
        // Row 2 holds 4, 8, 16, 32, 64. The first press explains and the second opens the shop.
        // With coins, one press arms and the next cancels, so tapping (2,1) keeps the 8. Arming
        // again removes it and the row closes up; the hammer cost 200 and its price doubled to
        // 400.
        Board((i, j) => i == 2 ? 4 << j : Stuck(i, j));

        Assert.Contains("BoosterExplanationDialog", TestHost.Run("call GameManager OnHammerButtonClick"));
        Assert.False(GameManager.Instance.UIBoosterTutorialQuestionImage1.activeSelf);
        TestHost.Run("call Dialog Close");
        Assert.Contains("ShopDialog", TestHost.Run("call GameManager OnHammerButtonClick"));
        TestHost.Run("call Dialog Close");
        CurrencyController.CreditBalance(1000);
        TestHost.Run("call GameManager OnHammerButtonClick", "call GameManager OnHammerButtonClick", "tap 2 1");
        Assert.Equal(8, T(2, 1).weight);
        TestHost.Run("call GameManager OnHammerButtonClick", "tap 2 1");

        Assert.Equal(new[] { 4, 16, 32, 64 }, Enumerable.Range(0, 4).Select(j => T(2, j).weight));
        Assert.Equal(400, GameManager.Instance.hammerPrice);
        Assert.Equal(800, CurrencyController.GetBalance());
    }

    [Theory]
    [InlineData("On8888ButtonClick", "tap 1 0", 16, 16, "8888 600")]
    [InlineData("OnContinueButtonClick", "wait 0", 4, 8, "continue 900")]
    public void BoostersRemoveTheirTiles(string button, string then, int gone1, int gone2, string price)
    {
        Enter();
        // All three booster tutorials are marked seen, so the buttons act at once.
        for (BoosterType b = BoosterType.BoosterType1; b <= BoosterType.BoosterType3; b++)
        {
            Prefs.SetBoosterTutorialStateByType(b, true);
        }
        CurrencyController.CreditBalance(1000);
        // Column 0 holds 4, 16, 8, 16, 2. 8888 after tapping (1,0) removes both 16s; continue
        // removes the 4 and the 8.
        Board((i, j) => j == 0 ? new[] { 4, 16, 8, 16, 2 }[i] : Stuck(i, j));
        int[] before = Weights();

        TestHost.Run("call GameManager " + button, then);

        for (int i = 0; i < 5; i++)
        {
            // In each row the kept weights must stay in order at the front, and the freed slots at
            // the end must be filled from Fresh.
            var kept = before.Skip(i * 5).Take(5).Where(w => w != gone1 && w != gone2).ToArray();
            Assert.Equal(kept, Weights().Skip(i * 5).Take(kept.Length));
            Assert.All(Weights().Skip(i * 5 + kept.Length).Take(5 - kept.Length), w => Assert.Contains(w, Fresh));
        }
        // The balance falls by half the price shown afterwards: "8888 600" means 300 was spent,
        // "continue 900" means 450.
        Assert.Equal(1000 - int.Parse(price.Split(' ')[1]) / 2, CurrencyController.GetBalance());
        Assert.Contains(price, Host.View());
    }

    [Fact]
    public void ShuffleReshufflesAtOnce()
    {
        Enter();
        Prefs.SetBoosterTutorialStateByType(BoosterType.BoosterType1, true);
        CurrencyController.CreditBalance(100);
        int[] before = Weights();

        TestHost.Run("call GameManager OnShuffleButtonClick");

        // Shuffle must reorder the same weights, keep their sorted list, double its price to 200
        // and hand the turn back at once.
        Assert.NotEqual(before, Weights());
        Assert.Equal(before.OrderBy(w => w), Weights().OrderBy(w => w));
        Assert.Equal(200, GameManager.Instance.shufflePrice);
        Assert.Equal(GameState.GamersTurn, GameManager.Instance.CurrentState);
    }

    [Fact]
    public void GoingToTheBackgroundSavesWhatTheNextStartRestores()
    {
        Enter();
        Board((i, j) => 2);
        CurrencyController.CreditBalance(450);
        // A link, a paid continue and pausing save the game. Booting again and entering restores
        // the board, the score and the doubled continue price of 900.
        TestHost.Run("link 0 0 0 1", "call GameManager OnContinueButtonClick", "pause");
        int[] board = Weights();
        int score = ScoreController.GetBalance();

        Host.Boot("link", 2);
        TestHost.Run("call HomeController OnClickModeButton 4");

        Assert.Equal(board, Weights());
        Assert.Equal(score, ScoreController.GetBalance());
        Assert.Equal(900, GameManager.Instance.continuePrice);
    }

    [Theory]
    [InlineData(0, "Circle")]
    [InlineData(1, "Square")]
    [InlineData(2, "Hex")]
    public void TilesTakeTheChosenShape(int choice, string shape)
    {
        TestHost.Start("link");
        // The shape picked in settings names every tile's figure sprite and its shadow sprite.
        TestHost.Run("show SettingsDialog", "call SettingsDialog OnSelectFigureClick " + choice, "call SettingsDialog OnQuitClick",
            "call HomeController OnClickModeButton 4");

        Assert.All(MapManager.instance.mapTiles.Cast<MapTile>(), t => Assert.Equal(shape + "Shadow", t.spriteRendererShadow.sprite.name));
        Assert.All(MapManager.instance.mapTiles.Cast<MapTile>(), t => Assert.Equal(shape, t.spriteRendererFigure.sprite.name));
    }
}
