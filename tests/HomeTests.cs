/*
 * Tests the home screen and the settings and dialogs it opens, using TestHost commands and the
 * Prefs and Preferences stores. They cover form paging and the board it gives, the stored
 * figure-shape choice as drawn by both the block and the link game, how-to-play panel switching,
 * leaderboard reporting per mode, and the stored mute flag. Console output is captured where a
 * report is printed.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HomeTests
{
    static GameObject Named(string name)
    {
        // Several objects can share a name; the last one whose parent is active in the hierarchy
        // is taken, so the copy on the visible page is checked.
        return Engine.Objects().Last(go => go.name == name && go.transform.parent != null && go.transform.parent.gameObject.activeInHierarchy);
    }

    static Transform FirstQueuedBlock()
    {
        // First block of the first queued figure, where shape sprites and number or dot children
        // are read.
        return Game.Instance.NextFigureList[0].transform.GetChild(0);
    }

    [Fact]
    public void TheFormPagesAreClampedAndTheNextGameIsPlayedOnThatBoard()
    {
        TestHost.Start("block");
        Preferences.MarkDemoWatched();
        Prefs.SetHTPTutorialStateByType(GameMode.MODE_CLASSIC, true);
        // Numbering 1 draws values as dots, so the DotsList child for the current shape is checked
        // below.
        Prefs.selectedFigureNumbering = 1;

        // Two NextPage calls still end on form 1, so paging stops at the last form. That board has
        // 25 cells, against 19 on the hex form.
        TestHost.Run("call HomeController NextPage", "call HomeController NextPage");

        Assert.Equal(1, Prefs.selectedFigureForm);
        Assert.True(Named("SquareFormName").activeSelf);
        Assert.False(Named("HexFormName").activeSelf);
        TestHost.Run("call HomeController OnClickModeButton 0");
        Assert.Equal(25, Game.Instance.Map.Cast<GameObject>().Count(cell => cell != null));
        Assert.StartsWith("Square", FirstQueuedBlock().GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(FirstQueuedBlock().Find("DotsList").Find("Square").gameObject.activeSelf);

        // Leaving through pause to home and paging back twice stops at form 0 and the hex board.
        TestHost.Run("call MainController OnClickPauseButton", "call PauseDialog OnHomeClick",
            "call HomeController PreviousPage", "call HomeController PreviousPage");

        Assert.Equal(0, Prefs.selectedFigureForm);
        Assert.True(Named("HexFormName").activeSelf);
        Assert.False(Named("SquareFormName").activeSelf);
        TestHost.Run("call HomeController OnClickModeButton 0");
        Assert.Equal(19, Game.Instance.Map.Cast<GameObject>().Count(cell => cell != null));
        Assert.StartsWith("Hex", FirstQueuedBlock().GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(FirstQueuedBlock().Find("DotsList").Find("Hex").gameObject.activeSelf);
    }

    [Theory]
    [InlineData(1, 0)]
    [InlineData(2, 1)]
    [InlineData(0, 2)]
    public void SettingsStartOnTheStoredShapeAndTheGamesDrawTheChosenOne(int stored, int chosen)
    {
        TestHost.Start("block");
        Prefs.selectedFigureNumbering = stored;

        TestHost.Run("show SettingsDialog");

        SettingsDialog settings = UnityEngine.Object.FindObjectOfType<SettingsDialog>();
        // Toggles open on the stored shape. The circle and square shadow images are enabled
        // exactly when that shape is not the one selected.
        Assert.Equal(new[] { stored == 0, stored == 1, stored == 2 }, new[] { settings.toggleCircle.isOn, settings.toggleSquare.isOn, settings.toggleHex.isOn });
        Assert.Equal(new[] { stored != 0, stored != 1 }, new[] { settings.toggleCircleShadowImage.enabled, settings.toggleSquareShadowImage.enabled });

        TestHost.Run("call SettingsDialog OnSelectFigureClick " + chosen, "call SettingsDialog OnQuitClick");

        Assert.Equal(chosen, Prefs.selectedFigureNumbering);
        Assert.Equal(new[] { chosen != 0, chosen != 1 }, new[] { settings.toggleCircleShadowImage.enabled, settings.toggleSquareShadowImage.enabled });
        Assert.False(settings.gameObject.activeSelf);
        TestHost.Run("call HomeController OnClickModeButton 0");
        // Choice 0 shows the number text; any other choice shows the dots list.
        Assert.Equal(chosen == 0, FirstQueuedBlock().Find("NumberText").gameObject.activeSelf);
        Assert.Equal(chosen != 0, FirstQueuedBlock().Find("DotsList").gameObject.activeSelf);

        // The link game, booted afterwards, must draw tile (2,2) with figuresSprites[chosen], the
        // same choice.
        Host.Boot("link", 1);
        TestHost.Run("call HomeController OnClickModeButton 0");

        MapTile tile = MapManager.instance.mapTiles[2, 2];
        Assert.Same(tile.figuresSprites[chosen], tile.spriteRendererFigure.sprite);
    }

    [Fact]
    public void HowToPlayListsTheModesShowsEachOneAndOpensAgainAfterClosing()
    {
        TestHost.Start("block");

        // The dialog opens on panel 1. Each mode button switches to panel 2 with only that mode's
        // page, and back returns to panel 1. Closing leaves no dialog, and the button opens it
        // again.
        TestHost.Run("call HomeController OnClickHTPButton");

        HTPDialog htp = UnityEngine.Object.FindObjectOfType<HTPDialog>();
        Assert.True(htp.UIHTPPanel1.activeSelf);
        Assert.False(htp.UIHTPPanel2.activeSelf);
        TestHost.Run("call HTPDialog OnClickHTPTimed");
        Assert.Equal(new[] { false, true, false, true }, new[] { htp.UIHTPPanel1.activeSelf, htp.UIHTPPanel2.activeSelf, htp.UIHTPClassic.activeSelf, htp.UIHTPTimed.activeSelf });
        TestHost.Run("call HTPDialog OnClickHTPBackPanel1Button", "call HTPDialog OnClickHTPBomb");
        Assert.Equal(new[] { false, true, false, true }, new[] { htp.UIHTPPanel1.activeSelf, htp.UIHTPPanel2.activeSelf, htp.UIHTPTimed.activeSelf, htp.UIHTPBomb.activeSelf });
        TestHost.Run("call HTPDialog OnClickHTPBackPanel1Button");
        Assert.True(htp.UIHTPPanel1.activeSelf);
        Assert.False(htp.UIHTPPanel2.activeSelf);

        Assert.Contains("dialogs: none", TestHost.Run("call HTPDialog Close"));
        Assert.Contains("dialogs: CanvasHTP", TestHost.Run("call HomeController OnClickHTPButton"));
    }

    [Theory]
    [InlineData(GameMode.MODE_CLASSIC, "LEADERBOARD_ID_CLASSIC")]
    [InlineData(GameMode.MODE_3_BLOCKS, "LEADERBOARD_ID_3_BLOCKS")]
    [InlineData(GameMode.MODE_TIMED, "LEADERBOARD_ID_TIMED")]
    [InlineData(GameMode.MODE_BOMB, "LEADERBOARD_ID_BOMB")]
    [InlineData(GameMode.MODE_2048, "LEADERBOARD_ID_CLASSIC")]
    public void TheLeaderboardShowsEachScoreOnItsModesBoard(GameMode mode, string board)
    {
        TestHost.Start("block");
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // The finally restores the console even when an assertion fails.
        try
        {
            // Offsetting by the mode number gives each case a distinct score. MODE_2048 is
            // expected on the classic board.
            int score = 1000000 + (int)mode;
            GSControler.instance.ReportScore(score, mode);
            TestHost.Run("call HomeController UILeaderBoard");

            Assert.Contains("score " + score + " reported to " + board, output.ToString());
            Assert.Contains("leaderboards:", output.ToString());
            Assert.Contains("  " + board + ": ", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WithTheStoredMuteFlagNoSourcePlays(bool muted)
    {
        TestHost.Start("block");
        Preferences.MarkDemoWatched();
        Prefs.SetHTPTutorialStateByType(GameMode.MODE_TIMED, true);
        // The flag is stored before Preferences.Init, so the run covers the value as loaded at
        // start.
        PlayerPrefs.SetInt("muted", muted ? 1 : 0);
        Preferences.Init();

        // Two drops, a 60-second wait, closing the dialog, then pausing and resuming give the
        // button, game-over and other sources a chance to play. All must stay silent when muted.
        TestHost.Run("call HomeController OnClickModeButton 2", "drop 0 2 2", "drop 0 2 0", "wait 60",
            "call Dialog Close", "call MainController OnClickPauseButton", "call PauseDialog OnContinueClick");

        Assert.Equal(!muted, Sound.instance.buttonSource.isPlaying);
        Assert.Equal(!muted, Audio.Instance.AudioGameOver.isPlaying);
        Assert.Equal(!muted, UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Any(source => source.isPlaying && source != Sound.instance.buttonSource && source != Audio.Instance.AudioGameOver));
    }
}
