/*
 * Tests the three in-game boosters of the block game through TestHost command strings and the
 * UIBoosterManager singleton. Booster 1 throws a queued figure away, booster 2 removes one tapped
 * block, and booster 3 removes a tapped block with every block of the same value. Each test starts
 * a mode, usually through Enter, which reads every booster's explanation and credits coins. It
 * then presses a booster and checks the armed state, the button scale, the balance and the new
 * price label. Later presses only arm if the explanation was already shown.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BoosterTests
{
    static UIBoosterManager Boosters => UIBoosterManager.Instance;

    /// <summary>
    /// Returns the text TestHost.Run prints for the click, which tests search for dialog names such
    /// as ShopDialog.
    /// </summary>
    static string Press(int booster) => TestHost.Run("call UIBoosterManager OnBooster" + booster + "ButtonClick");

    /// <summary>Enters a mode with the tutorial watched, the boosters' explanations read and 1000 coins.</summary>
    static void Enter(GameMode mode, int form = 0)
    {
        TestHost.EnterBlock(mode, form);
        // A booster's first press opens its explanation instead of arming it, so pressing and
        // closing all three makes later presses arm straight away.
        for (int booster = 1; booster <= 3; booster++)
        {
            Press(booster);
            TestHost.Run("call Dialog Close");
        }
        CurrencyController.CreditBalance(1000);
    }

    static GameObject At(int i, int j) => Game.Instance.Map[i, j].GetComponent<MapBlock>().LinkedBlock;

    [Fact]
    public void FirstPressExplainsThenPressesArmAndCancelAndAnotherBoosterWaits()
    {
        TestHost.Start("block");
        // Only the demo is marked watched, so booster 1's first press must still explain it rather
        // than arm.
        Preferences.MarkDemoWatched();
        TestHost.Run("call HomeController OnClickModeButton 0", "call Dialog Close");

        Assert.Contains("dialogs: BoosterExplanationDialog", Press(1));
        Assert.Equal(1, Prefs.selectedBoosterId);
        Assert.False(Boosters.UIBoosterTutorialQuestionImage1.activeSelf);
        Assert.True(Boosters.UIBoosterTutorialQuestionImage2.activeSelf);
        Assert.Equal(UIBoosterManager.BoosterState.None, Boosters.boosterState);
        TestHost.Run("call Dialog Close");
        // With no coins the second press opens the shop; only after the credit below does a press
        // arm the booster and shrink its button to 0.85.
        Assert.Contains("dialogs: ShopDialog", Press(1));
        TestHost.Run("call Dialog Close");
        Press(2);
        TestHost.Run("call Dialog Close");

        CurrencyController.CreditBalance(1000);
        Press(1);
        Assert.Equal(UIBoosterManager.BoosterState.GamersBoosterTurnBooster1, Boosters.boosterState);
        Assert.Equal(0.85f, Boosters.Booster1ButtonGO.transform.localScale.x);
        // While booster 1 is armed, pressing booster 2 is ignored: the state stays on booster 1
        // and the hammer stays off.
        Press(2);
        Assert.Equal(UIBoosterManager.BoosterState.GamersBoosterTurnBooster1, Boosters.boosterState);
        Assert.False(Game.Instance.HammerON);
        Press(1);
        // Pressing the armed booster again cancels it, restores the button scale, removes the
        // trash-bin marker and charges nothing, so the balance stays at the 1000 credited.
        Assert.Equal(UIBoosterManager.BoosterState.None, Boosters.boosterState);
        Assert.Equal(1f, Boosters.Booster1ButtonGO.transform.localScale.x);
        Assert.False(Game.Instance.TrashBinON);
        Assert.Null(Game.Instance.NextFigureList[0].transform.Find("TrashBin"));
        Assert.Equal(1000, CurrencyController.GetBalance());
    }

    [Fact]
    public void TrashBinThrowsTheTappedFigureAwayAndDealsANewOne()
    {
        Enter(GameMode.MODE_CLASSIC);
        GameObject figure = Game.Instance.NextFigureList[0];
        Press(1);
        Assert.NotNull(figure.transform.Find("TrashBin"));

        Vector3 p = figure.transform.GetChild(0).position;
        // Tapping the armed figure's first block discards it. The balance falls from 1000 to 900
        // and the label reads 200, so the booster cost 100 and its price doubled.
        TestHost.Run($"down {p.x} {p.y}", $"up {p.x} {p.y}");
        Assert.True(figure == null);
        Assert.Single(Game.Instance.NextFigureList);
        Assert.Null(Game.Instance.NextFigureList[0].transform.Find("TrashBin"));
        Assert.Equal(900, CurrencyController.GetBalance());
        Assert.Equal("200", Boosters.booster1PriceText.text);
        Assert.StartsWith("0,1,450,200,200,300|", PlayerPrefs.GetString("save0_0"));
    }

    [Fact]
    public void HammerRemovesTheTappedBlockWithItsBomb()
    {
        Enter(GameMode.MODE_BOMB);
        GameObject kept = TestHost.Put(1, 1, 2).gameObject;
        GameObject bombed = TestHost.Put(3, 3, 4, 5).gameObject;
        Press(2);
        // Arming the hammer activates child 4 on every placed block; removing the tapped block
        // empties bombList and deactivates child 4 on the others again.
        Assert.True(kept.transform.GetChild(4).gameObject.activeSelf);
        Assert.True(bombed.transform.GetChild(4).gameObject.activeSelf);

        TestHost.Run("tap 3 3");
        Assert.Null(At(3, 3));
        Assert.Empty(Game.Instance.bombList);
        Assert.False(kept.transform.GetChild(4).gameObject.activeSelf);
        // 1000 → 800 with a 400 label: the hammer cost 200, then doubled.
        Assert.Equal(800, CurrencyController.GetBalance());
        Assert.Equal("400", Boosters.booster2PriceText.text);
        Assert.Equal(UIBoosterManager.BoosterState.None, Boosters.boosterState);
        Assert.Equal(1f, Boosters.Booster2ButtonGO.transform.localScale.x);
    }

    [Fact]
    public void BombRemovesTheTappedBlockAndEveryBlockOfItsValue()
    {
        Enter(GameMode.MODE_CLASSIC);
        TestHost.Put(1, 1, 2);
        TestHost.Put(3, 3, 2);
        TestHost.Put(2, 2, 3);
        Press(3);
        // Tapping (1,1) removes both 2s but keeps the 3 at (2,2); 1000 → 700 with a 600 label
        // means the bomb cost 300, then doubled.
        TestHost.Run("tap 1 1");
        Assert.Null(At(1, 1));
        Assert.Null(At(3, 3));
        Assert.Equal(3, At(2, 2).GetComponent<BlockProperties>().Value);
        Assert.Equal(700, CurrencyController.GetBalance());
        Assert.Equal("600", Boosters.booster3PriceText.text);
        Assert.Equal(UIBoosterManager.BoosterState.None, Boosters.boosterState);
    }

    [Theory]
    [InlineData(2)]
    [InlineData(3)]
    public void HammerAndBombCancelThemselvesOnAnEmptyBoard(int booster)
    {
        Enter(GameMode.MODE_CLASSIC);
        // With no block to hit, the press disarms at once, keeps the button at full scale and
        // charges nothing.
        Press(booster);
        Assert.Equal(UIBoosterManager.BoosterState.None, Boosters.boosterState);
        Assert.False(Game.Instance.HammerON || Game.Instance.BombON);
        Assert.Equal(1f, (booster == 2 ? Boosters.Booster2ButtonGO : Boosters.Booster3ButtonGO).transform.localScale.x);
        Assert.Equal(1000, CurrencyController.GetBalance());
    }

    [Theory]
    [InlineData(2)]
    [InlineData(3)]
    public void TappingAQueuedFigureLeavesTheBoardAndCoinsAlone(int booster)
    {
        // On form 1, tapping the first queued figure while hammer or bomb is armed must leave the
        // block at (0,0), spend nothing and keep the booster armed.
        Enter(GameMode.MODE_CLASSIC, 1);
        GameObject block = TestHost.Put(0, 0, 2).gameObject;
        Press(booster);
        Vector3 p = Game.Instance.NextFigureList[0].transform.GetChild(0).position;
        TestHost.Run($"down {p.x} {p.y}", $"up {p.x} {p.y}");
        Assert.Equal(block, At(0, 0));
        Assert.Equal(1000, CurrencyController.GetBalance());
        Assert.NotEqual(UIBoosterManager.BoosterState.None, Boosters.boosterState);
    }
}
