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
