using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a program through the host on fresh preferences, as a new install would.
/// </summary>
public static class TestHost
{
    static TestHost()
    {
        string path = Path.Combine(Path.GetTempPath(), "PlayerPrefs-tests-" + Environment.ProcessId + ".txt");
        Environment.SetEnvironmentVariable("PLAYERPREFS", path);
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(path);
    }

    public static string Start(string program, int seed = 1)
    {
        PlayerPrefs.DeleteAll();
        Preferences.Init();
        Preferences.DemoStep = 0;
        return Host.Boot(program, seed);
    }

    /// <summary>
    /// Enters a block-game mode with the tutorial watched and the how-to-play dialog closed.
    /// </summary>
    public static void EnterBlock(GameMode mode, int form = 0, int seed = 1)
    {
        Start("block", seed);
        Preferences.MarkDemoWatched();
        Prefs.selectedFigureForm = form;
        Run("call HomeController OnClickModeButton " + (int)mode, "call Dialog Close");
    }

    /// <summary>
    /// Puts a block on cell i,j as a loaded game does, with its bomb armed at that count if given.
    /// </summary>
    public static Bomb Put(int i, int j, int value, int bomb = 0)
    {
        MapBlock cell = Game.Instance.Map[i, j].GetComponent<MapBlock>();
        cell.IsOccupied = true;
        cell.LinkedBlock = Game.Instance.BuildBlock(value);
        cell.LinkedBlock.transform.position = cell.Center;
        cell.LinkedBlock.GetComponent<BlockProperties>().Position = cell.Position;
        Bomb b = cell.LinkedBlock.GetComponent<Bomb>();
        if (bomb > 0)
        {
            b.countDownCurrent = bomb;
            b.OccupyBlock();
            Game.Instance.bombList.Add(b);
        }
        return b;
    }

    public static string Run(params string[] commands)
    {
        string view = null;
        foreach (string command in commands)
        {
            view = Host.Execute(command);
        }
        return view;
    }
}
