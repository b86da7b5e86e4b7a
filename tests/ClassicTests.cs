/*
 * Plays the classic block mode through TestHost commands and checks the rules by reading
 * Game.Instance's map and the score and coin controllers. Helpers lay out a board: Put places
 * blocks, Fill packs free cells without equal neighbours, and FigureValue rewrites the next
 * figure. Tests then drop the first queued figure onto a cell. They cover the first-run tutorial,
 * dragging and rotating, merges and their score, neighbour rules on both board forms, the blast of
 * three 7s, game over with a paid continue, and the booster hint.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ClassicTests
{
    static Game G => Game.Instance;

    // Seed 3 deals a single 2 first, seed 1 a pair 1-1 (both forms).
    static void Enter(int seed, int form = 0)
    {
        TestHost.EnterBlock(GameMode.MODE_CLASSIC, form, seed);
    }

    static MapBlock Cell(int i, int j) => G.Map[i, j].GetComponent<MapBlock>();

    static MapBlock[] Cells() => G.Map.Cast<GameObject>().Where(c => c != null).Select(c => c.GetComponent<MapBlock>()).ToArray();

    /// <summary>
    /// Empty cells read as 0, so one array can compare occupied and empty cells together.
    /// </summary>
    static int Value(int i, int j) => Cell(i, j).IsOccupied ? Cell(i, j).LinkedBlock.GetComponent<BlockProperties>().Value : 0;

    // Fills the free cells but the listed ones ("i,j i,j") with 1..6, no two neighbours equal.
    static void Fill(string keep)
    {
        // Value (i + 3j) mod 6 + 1 differs by 1 along i, 3 along j and 2 on either diagonal, so no
        // neighbour on either board matches; e.g. (0,0)=1, (1,0)=2, (0,1)=4.
        for (int i = 0; i < 5; i++)
            for (int j = 0; j < 5; j++)
                if (G.Map[i, j] != null && !Cell(i, j).IsOccupied && !keep.Contains(i + "," + j))
                    TestHost.Put(i, j, (i + 3 * j) % 6 + 1);
    }

    /// <summary>
    /// Rewrites the value of the first block in the next figure, so a test can deal any value.
    /// </summary>
    static void FigureValue(int v) => G.NextFigureList[0].GetComponentInChildren<BlockProperties>().Value = v;

    [Fact]
    public void FirstRunPlaysTheTutorialThenLaterStartsSkipIt()
    {
        TestHost.Start("block", 1);
        // During the tutorial the drop onto (1,1) is refused and the booster panel is hidden; only
        // the guided cell (2,2) takes the figure.
        TestHost.Run("call HomeController OnClickModeButton 0", "drop 0 1 1");
        Assert.False(Cell(1, 1).IsOccupied);
        Assert.False(G.UIBoosterButtonsPanelScreen.activeSelf);
        TestHost.Run("drop 0 2 2");
        Assert.Equal(1, Value(2, 2));

        // A drop at (2,1) is refused until the down/up tap at that fixed screen point rotates the
        // queued figure to 60 degrees.
        TestHost.Run("drop 0 2 1", "down 0.37 -4.86", "up 0.37 -4.86");
        Assert.False(Cell(2, 1).IsOccupied);
        Assert.Equal(60, Mathf.FloorToInt(G.NextFigureList[0].transform.eulerAngles.z + 0.5f));
        TestHost.Run("drop 0 1 1");
        Assert.Equal(new[] { 1, 2 }, new[] { Value(1, 1), Value(1, 2) });

        TestHost.Run("drop 0 2 1");
        Assert.False(Cell(2, 1).IsOccupied);
        // This drop merges, leaving a 2 at (2,1) and emptying (1,1), (2,2) and (3,2). That ends
        // the tutorial and shows the boosters; the bonus dialog appears only after a one-second
        // wait.
        string view = TestHost.Run("drop 0 2 1");
        Assert.Equal(new[] { 2, 0, 0, 2 }, new[] { Value(2, 1), Value(1, 1), Value(2, 2), Value(3, 2) });
        Assert.True(Preferences.HasDemoWatched());
        Assert.False(G.Hand.activeSelf);
        Assert.True(G.UIBoosterButtonsPanelScreen.activeSelf);
        Assert.DoesNotContain("BonusDialog", view);
        Assert.Contains("BonusDialog", TestHost.Run("wait 1"));

        // Restarting from the pause dialog returns to the player's turn without the tutorial's
        // hand, highlights or demo.
        TestHost.Run("call Dialog Close", "key Escape", "call PauseDialog OnRestartClick", "call Dialog Close");
        Assert.Equal(GameStatePixmania.PlayerTurn, G.CurrentState);
        Assert.False(G.Hand.activeSelf || G.Highlights.activeSelf || G.Demo.activeSelf);
        Assert.True(G.UIBoosterButtonsPanelScreen.activeSelf);
    }

    [Theory]
    [InlineData(0, 300)]
    [InlineData(1, 270)]
    public void FiguresLightSnapReturnAndRotateOnTap(int form, int angle)
    {
        // Seed 1 deals a 1-1 pair. The 5 at (0,2) blocks the drop, so the figure returns to its
        // start with the return sound.
        Enter(1, form);
        TestHost.Put(0, 2, 5);
        GameObject figure = G.NextFigureList[0];
        Vector3 start = figure.transform.position;
        TestHost.Run("drop 0 0 2");
        Assert.True(figure.transform.position.Equals(start) && Audio.Instance.AudioReturned.isPlaying);
        Vector3 p = figure.transform.GetChild(0).position;
        TestHost.Run($"down {p.x} {p.y}", $"up {p.x} {p.y}");
        // One tap rotates the figure: to 300 degrees on the hex form and to 270 on squares,
        // rounded and taken mod 360.
        Assert.Equal(angle, Mathf.FloorToInt(figure.transform.eulerAngles.z + 0.5f) % 360);
        Assert.True(Audio.Instance.AudioRotate.isPlaying);

        Transform[] blocks = { figure.transform.GetChild(0), figure.transform.GetChild(1) };
        Vector3 mouse = blocks[0].position;
        TestHost.Run($"down {mouse.x} {mouse.y}");
        // Each move shifts the pointer by the gap between block 0 and cell (2,2)'s centre. Three
        // rounds let the dragged figure settle over that cell.
        for (int k = 0; k < 3; k++)
        {
            mouse += Cell(2, 2).Center - blocks[0].position;
            TestHost.Run($"move {mouse.x} {mouse.y}");
        }
        // Cells under the hovered figure are drawn at full alpha, so a pair lights exactly two.
        MapBlock[] lit = Cells().Where(mb => mb.GetComponent<SpriteRenderer>().color.a == 1).ToArray();
        Assert.Equal(2, lit.Length);
        // Stopping the sound first means the later isPlaying check passes only if the drop started
        // it again.
        Audio.Instance.AudioPositioned.Stop();
        TestHost.Run($"up {mouse.x} {mouse.y}");
        Assert.All(lit, mb => Assert.Contains(mb.LinkedBlock.transform, blocks));
        Assert.All(lit, mb => Assert.True(Vector2.Distance(mb.Center, mb.LinkedBlock.transform.position) < 0.001f));
        Assert.True(Audio.Instance.AudioPositioned.isPlaying);
        Assert.True(figure == null && G.NextFigureList.Count == 1);
    }

    [Fact]
    public void ThreeEqualBlocksMergeAndChainPayingScoreAndCoins()
    {
        Enter(3);
        // Seed 3 deals a single 2, and (2,2)'s four neighbours hold two 2s and two 3s. The drop
        // turns three 2s into a 3, which joins the two 3s into a 4, leaving one block.
        TestHost.Put(1, 2, 2); TestHost.Put(3, 2, 2); TestHost.Put(2, 1, 3); TestHost.Put(2, 3, 3);
        TestHost.Run("drop 0 2 2");
        Assert.Equal(4, Value(2, 2));
        Assert.Single(Cells(), mb => mb.IsOccupied);
        Assert.True(Audio.Instance.AudioMerge1.isPlaying || Audio.Instance.AudioMerge2.isPlaying);
        Assert.Equal("AMAZING!", UICongratWords.Instance.CongratWordText.text);
        TestHost.Run("wait 1");
        // Score 2·3 + 3·3 = 15 is paid after the wait, and the merge animations are gone by then.
        Assert.Equal(2 * 3 + 3 * 3, ScoreController.GetBalance());
        Assert.Equal(15, BestScoreController.GetBalance());
        Assert.Equal(6, CurrencyController.GetBalance());
        Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(MergeAnimation)));
    }

    /// <summary>
    /// Expected score is value 2 × group size × (size − 2): 3 → 6, 4 → 16, 5 → 30. Each group still
    /// becomes a single 3.
    /// </summary>
    [Theory]
    [InlineData(3, 6)]
    [InlineData(4, 2 * 4 * 2)]
    [InlineData(5, 2 * 5 * 3)]
    public void MergeScoreMultipliesByGroupSize(int blocks, int score)
    {
        Enter(3);
        // Coordinate pairs of (2,2)'s neighbours (1,2), (3,2), (2,1), (2,3); blocks − 1 of them
        // get a 2, and the dropped 2 completes the group.
        int[] cells = { 1, 2, 3, 2, 2, 1, 2, 3 };
        for (int k = 0; k < blocks - 1; k++) TestHost.Put(cells[2 * k], cells[2 * k + 1], 2);
        TestHost.Run("drop 0 2 2", "wait 1");
        Assert.Equal(3, Value(2, 2));
        Assert.Equal(score, ScoreController.GetBalance());
    }

    [Theory]
    [InlineData(0, 2, 2, 1, 1, 1, 3, true)]
    [InlineData(0, 2, 2, 3, 1, 3, 3, false)]
    [InlineData(0, 2, 1, 3, 0, 3, 2, true)]
    [InlineData(0, 2, 1, 1, 0, 1, 2, false)]
    [InlineData(1, 2, 2, 1, 2, 2, 3, true)]
    [InlineData(1, 2, 2, 1, 1, 1, 3, false)]
    public void NeighboursFollowRowParityOnHexAndFourSidesOnSquares(int form, int i, int j, int ai, int aj, int bi, int bj, bool merges)
    {
        // Form 0 is the hex board and form 1 the square one. Each row places 2s at a and b and
        // drops a 2 at (i,j); a 3 appears and a is cleared only when all three touch.
        Enter(3, form);
        TestHost.Put(ai, aj, 2); TestHost.Put(bi, bj, 2);
        TestHost.Run($"drop 0 {i} {j}");
        Assert.Equal(merges ? 3 : 2, Value(i, j));
        Assert.Equal(!merges, Cell(ai, aj).IsOccupied);
    }

    [Theory]
    [InlineData(0, "1,1 1,3 2,1 2,3", 4)]
    [InlineData(1, "1,1 1,3 2,1 2,3 3,1 3,3", 6)]
    public void ThreeSevensBlastTheirSurroundings(int form, string area, int coins)
    {
        // Three 7s along row 2 blast every cell listed in area. Coins equal the listed cells: 4 on
        // hex and 6 on squares.
        Enter(3, form);
        TestHost.Put(1, 2, 7); TestHost.Put(3, 2, 7);
        Fill("2,2");
        FigureValue(7);
        GameObject[] cleared = area.Split(' ').Select(c => Cell(c[0] - '0', c[2] - '0').LinkedBlock).ToArray();
        TestHost.Run("drop 0 2 2");
        // A cell must be empty exactly when it is in area or is one of the sevens at (1,2), (2,2)
        // and (3,2).
        Assert.All(Cells(), mb => Assert.Equal(area.Contains(mb.Position.X + "," + mb.Position.Y) || (mb.Position.Y == 2 && mb.Position.X % 4 != 0), !mb.IsOccupied));
        Assert.Equal(coins, CurrencyController.GetBalance());
        Assert.All(cleared, go => Assert.True(go == null));
        Assert.True(UnityEngine.Object.FindObjectOfType<BlastAnimation>() == null);
        Assert.True(Audio.Instance.AudioExploded.isPlaying);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ANewSevenCarriesTheHelpMarkerAndATapOpensTheHelp(bool onMarker)
    {
        Enter(3);
        TestHost.Put(1, 2, 6); TestHost.Put(3, 2, 6);
        FigureValue(6);
        TestHost.Run("drop 0 2 2");
        // Three 6s merge into a new 7 whose child 2 marker is active. The tap on (2,2) opens the
        // help whether or not the marker is active, records it as watched and hides the marker.
        GameObject marker = Cell(2, 2).LinkedBlock.transform.GetChild(2).gameObject;
        Assert.True(marker.activeSelf);
        marker.SetActive(onMarker);
        Assert.Contains("DHelpExplanationDialog", TestHost.Run("tap 2 2"));
        Assert.True(Preferences.HasExplosionWatched());
        Assert.False(marker.activeSelf);
    }

    [Theory]
    [InlineData(1000, false)]
    [InlineData(449, true)]
    public void GameOverOpensTheWinDialogAndContinueForCoinsClearsAnArea(int coins, bool tooFew)
    {
        Enter(3);
        // Every cell but (2,4) is packed without equal neighbours and a 7 is dealt, so the drop
        // leaves no move and ends the game.
        Fill("2,4");
        FigureValue(7);
        ScoreController.SetBalance(40);
        BestScoreController.SetBalance(40);
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured to check the leaderboard report line, then restored.
        Console.SetOut(log);
        TestHost.Run("drop 0 2 4");
        Console.SetOut(console);
        Assert.Equal(GameStatePixmania.TitleScreen, G.CurrentState);
        Assert.Contains("WinDialog", Host.View());
        Assert.Contains("score 40 reported to LEADERBOARD_ID_CLASSIC", log.ToString());
        Assert.True(Audio.Instance.AudioGameOver.isPlaying);

        CurrencyController.CreditBalance(coins);
        // Continuing costs 450: with 449 coins it opens the shop and spends nothing. With 1000
        // coins the price then doubles to 900.
        string view = TestHost.Run("call UIBoosterManager OnContinueButtonClick");
        Assert.Equal(tooFew, view.Contains("ShopDialog"));
        if (tooFew)
        {
            Assert.Equal(GameStatePixmania.TitleScreen, G.CurrentState);
            Assert.Equal(449, CurrencyController.GetBalance());
            return;
        }
        TestHost.Run("call Dialog Close", "wait 1");
        Assert.Equal(GameStatePixmania.PlayerTurn, G.CurrentState);
        Assert.Equal(900, UIBoosterManager.Instance.continuePrice);
        // The paid continue clears part of the board, adds 21 to the score and swaps the game-over
        // sound for the spend sound.
        Assert.Equal(40 + 21, ScoreController.GetBalance());
        Assert.True(Audio.Instance.AudioSpendCoins.isPlaying);
        Assert.False(Audio.Instance.AudioGameOver.isPlaying);
        // With 450 of the 1000 spent, the balance above 550 must match the free cells less three.
        Assert.Equal(CurrencyController.GetBalance() - 550 + 3, Cells().Count(mb => !mb.IsOccupied));
    }

    [Theory]
    [InlineData(3, "", true)]
    [InlineData(1, "0,2 4,2", true)]
    [InlineData(1, "0,2 1,2", false)]
    [InlineData(3, "0,2", false)]
    public void TheGameEndsWhenNoFigureFits(int seed, string free, bool over)
    {
        Enter(seed);
        // Fill leaves only the cells in free, and forcing CheckMoreSteps decides at once. Seed 3's
        // single 2 is stopped only by a full board. Seed 1's pair fits (0,2), (1,2) but not the
        // separate cells (0,2) and (4,2).
        Fill(free);
        G.ChangeState(GameStatePixmania.CheckMoreSteps);
        Assert.Equal(over, TestHost.Run("wait 0").Contains("WinDialog"));
        Assert.Equal(over ? GameStatePixmania.TitleScreen : GameStatePixmania.PlayerTurn, G.CurrentState);
    }

    [Fact]
    public void BoostersBounceWhenTheNextFigureWouldFillTheBoardWithoutAMerge()
    {
        Enter(3);
        // Two cells stay free and a 7 is dealt, so after the drop one free cell remains. The
        // booster button rises above its start and is back after five seconds.
        Fill("2,4 0,2");
        FigureValue(7);
        Transform button = UIBoosterManager.Instance.Booster1ButtonGO.transform;
        Vector3 start = button.position;
        TestHost.Run("drop 0 2 4");
        Assert.Single(G.NextFigureList);
        Assert.True(button.position.y > start.y + 0.1f);
        TestHost.Run("wait 5");
        Assert.Equal(start, button.position);
    }
}
