/*
 * Boots each program on fresh preferences and enters mode 0: the block program goes from the home
 * scene to a 19-cell board, all empty, with one tutorial figure queued at angle 0, and the link
 * program opens a 5-by-5 tile board that has a move available, in the GamersTurn state.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BlockProgramOpensAHexBoardWithTheFirstTutorialFigure()
    {
        Assert.Contains("scene 0 (home)", TestHost.Start("block"));

        string view = TestHost.Run("call HomeController OnClickModeButton 0");

        Assert.Contains("scene 1 (block game)", view);
        Assert.Equal(19, Game.Instance.Map.Cast<GameObject>().Count(cell => cell != null));
        Assert.All(Game.Instance.Map.Cast<GameObject>().Where(cell => cell != null), cell => Assert.False(cell.GetComponent<MapBlock>().IsOccupied));
        Assert.Single(Game.Instance.NextFigureList);
        Assert.Contains("next figure 0: 1  angle 0", view);
    }

    [Fact]
    public void LinkProgramOpensAFiveByFiveBoardWithAMove()
    {
        TestHost.Start("link");

        string view = TestHost.Run("call HomeController OnClickModeButton 0");

        Assert.Contains("scene 1 (link game)", view);
        Assert.Equal(25, MapManager.instance.mapTiles.Length);
        Assert.True(MapManager.instance.CheckMoreSteps());
        Assert.Equal(GameState.GamersTurn, GameManager.Instance.CurrentState);
    }
}
