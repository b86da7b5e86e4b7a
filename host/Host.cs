/*
 * Boots one of two games in code and then drives it from text commands, standing in for the
 * engine's player loop and input. Boot sets the shared Program value, registers the home builder
 * as scene 0 and the chosen game builder as scene 1, loads scene 0 and runs frames. Execute splits
 * each line into words, and Run turns them into mouse, key or reflective method calls. Tap, Drop
 * and Link step frames themselves through Press and Release. After a successful command a second
 * of frames runs, and View renders the scene, scores, board and boosters as text. CellPosition and
 * View read Program, so Boot must run before Execute.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does what Unity does for the game: boots it, loads the scenes, runs frames and feeds the
/// player's input, read as commands.
/// </summary>
public static class Host
{
    /// <summary>
    /// Appended to every error reply, together with the current view.
    /// </summary>
    public const string Usage =
        "commands: call TYPE METHOD [INT] | show NAME | down X Y | move X Y | up X Y | tap I J | drop F I J | " +
        "link I J I J ... | key KEY | wait S | pause | resume | quit";

    /// <summary>
    /// Set only by Boot; CellPosition, View and the board views branch on it.
    /// </summary>
    public static string Program { get; private set; }

    /// <summary>
    /// Starts the block program or the link program on the home screen.
    /// </summary>
    public static string Boot(string program, int? seed)
    {
        // Only these two names are accepted, so scene 1 is always one of the two builders below.
        if (program != "block" && program != "link")
        {
            throw new ArgumentException("program: block or link");
        }

        Program = program;
        // Invariant culture keeps ToString output such as the "0.##" positions in BlockView the
        // same on every machine, for example "1.5" and never "1,5".
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.Reset();
        // Without a seed the tick count is used, so runs differ; with a seed the
        // UnityEngine.Random sequence repeats from run to run.
        UnityEngine.Random.InitState(seed ?? Environment.TickCount);

        // Scene 0 is home and scene 1 the game; CellPosition and View test Engine.Scene == 1 to
        // know a board may exist.
        Engine.RegisterScene(0, Scenes.Home);
        Engine.RegisterScene(1, program == "block" ? (Action)Scenes.Block : Scenes.Link);

        // Built inactive and activated only after all components and the Sound's buttonSource are
        // assigned, the same order Scenes uses for its roots.
        GameObject persistent = new GameObject("Persistent");
        persistent.SetActive(false);
        persistent.AddComponent<DonotDestroyOnLoad>();
        persistent.AddComponent<GSControler>();
        persistent.AddComponent<Sound>().buttonSource = persistent.AddComponent<AudioSource>();
        persistent.SetActive(true);

        // One frame runs after the load, then the same one-second run that Execute uses, before
        // the first view is returned.
        SceneManager.LoadScene(0);
        Engine.Frame();
        Engine.Run(1);
        return View();
    }

    /// <summary>
    /// Runs one command, then one second of frames, and returns the view.
    /// </summary>
    public static string Execute(string line)
    {
        // Runs of spaces or tabs count as one separator, so "tap  1   2" gives three words; a
        // blank line gives none and the reply is "no command".
        string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        string error = null;
        try
        {
            // Run returns null on success or a message to show in place of running frames.
            error = words.Length == 0 ? "no command" : Run(words);
        }
        catch (TargetInvocationException e)
        {
            // Methods invoked by Call surface their exceptions wrapped, so the inner exception is
            // the one reported.
            error = "error: " + e.InnerException;
        }
        catch (FormatException)
        {
            // Thrown by Number and Int on malformed numbers.
            error = "bad argument";
        }

        // On any error no frames run, so the game state stays as it was before the command.
        if (error != null)
        {
            return error + "; " + Usage + "\n" + View();
        }

        Engine.Run(1);
        return View();
    }

    public static void Quit()
    {
        // Persists player preferences such as scores and settings chosen during the session.
        PlayerPrefs.Save();
    }

    static string Run(string[] words)
    {
        // Each case checks its word count and returns its own usage form on a mismatch.
        switch (words[0])
        {
            case "call":
                return words.Length == 3 || words.Length == 4 ? Call(words[1], words[2], words.Length == 4 ? words[3] : null) : "call TYPE METHOD [INT]";
            case "show":
                return words.Length == 2 ? Show(words[1]) : "show NAME";
            case "down":
            case "move":
            case "up":
                // down and up set the position and the state of mouse button 0; move only sets the
                // position. No frame runs here: Execute's one-second run delivers the input.
                if (words.Length != 3) return words[0] + " X Y";
                Input.SetMousePosition(new Vector3(Number(words[1]), Number(words[2]), 0));
                if (words[0] != "move") Input.SetMouseButton(0, words[0] == "down");
                return null;
            case "tap":
                return words.Length == 3 ? Tap(Int(words[1]), Int(words[2])) : "tap I J";
            case "drop":
                return words.Length == 4 ? Drop(Int(words[1]), Int(words[2]), Int(words[3])) : "drop F I J";
            case "link":
                // Needs the command word plus at least two I J pairs, so the count is odd and at
                // least 5; "link 0 0 0 1" gives two points.
                return words.Length >= 5 && words.Length % 2 == 1 ? Link(words) : "link I J I J ...";
            case "key":
                KeyCode key;
                // The name must parse as a KeyCode member, such as Escape.
                if (words.Length != 2 || !Enum.TryParse(words[1], out key)) return "key KEY (Escape)";
                Input.PressKey(key);
                return null;
            case "wait":
                if (words.Length != 2) return "wait S";
                // These seconds come on top of the second that Execute runs afterwards.
                Engine.Run(Number(words[1]));
                return null;
            case "pause":
            case "resume":
                // pause passes true and resume passes false.
                Engine.ApplicationPause(words[0] == "pause");
                return null;
            default:
                return "unknown command: " + words[0];
        }
    }

    static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    static int Int(string word)
    {
        return int.Parse(word, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A button: a public method of the most recent active component of that type.
    /// </summary>
    static string Call(string typeName, string methodName, string argument)
    {
        // The type name is looked up in the assembly that holds Game and must derive from
        // Component.
        Type type = typeof(Game).Assembly.GetType(typeName);
        if (type == null || !typeof(Component).IsAssignableFrom(type))
        {
            return "no such component type: " + typeName;
        }

        UnityEngine.Object[] found = UnityEngine.Object.FindObjectsOfType(type);
        if (found.Length == 0)
        {
            return "no active " + typeName;
        }

        // Only methods taking no arguments, or one when an argument is given, can be matched;
        // among overloads with that count the first found wins.
        int count = argument == null ? 0 : 1;
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == count);
        if (method == null)
        {
            return typeName + " has no public method " + methodName + " taking " + count + " argument(s)";
        }

        object[] arguments = new object[count];
        if (count == 1)
        {
            // The argument is always parsed as an int and then converted. An enum parameter gets
            // the member with that value, and a float parameter gets 2.0 from "2".
            Type parameter = method.GetParameters()[0].ParameterType;
            int value = Int(argument);
            arguments[0] = parameter.IsEnum ? Enum.ToObject(parameter, value) : Convert.ChangeType(value, parameter, CultureInfo.InvariantCulture);
        }
        method.Invoke(found[found.Length - 1], arguments);
        return null;
    }

    /// <summary>
    /// A button that shows a scene object: the most recent one of that name outside the prefabs.
    /// </summary>
    static string Show(string name)
    {
        // Objects whose parent is inactive, as everything under the prefab roots is, are skipped.
        // Of the matches, the last one enumerated is taken.
        GameObject target = Engine.Objects().LastOrDefault(go => go.name == name
            && (go.transform.parent == null || go.transform.parent.gameObject.activeInHierarchy));
        if (target == null)
        {
            return "no object " + name;
        }

        // Only the object itself is activated; an inactive ancestor above its parent would still
        // keep it hidden.
        target.SetActive(true);
        return null;
    }

    static string Tap(int i, int j)
    {
        Vector3? point = CellPosition(i, j);
        if (point == null)
        {
            return "no cell " + i + "," + j;
        }

        // A frame runs after the press and after the release, so the game sees both edges at the
        // same point.
        Press(point.Value);
        Release(point.Value);
        return null;
    }

    /// <summary>
    /// Drags figure f of the queue until its first block lies on cell i,j, then lets it go.
    /// </summary>
    static string Drop(int f, int i, int j)
    {
        Vector3? target = CellPosition(i, j);
        // The figure index is bounds-checked against the queue, and the target cell must exist on
        // the block board.
        if (Game.Instance == null || f < 0 || f >= Game.Instance.NextFigureList.Count || target == null)
        {
            return "no figure " + f + " or no cell " + i + "," + j;
        }

        // Child 0 is the figure's first block, which is steered onto the cell.
        Transform block = Game.Instance.NextFigureList[f].transform.GetChild(0);
        Vector3 mouse = block.position;
        Press(mouse);
        // Each step shifts the mouse by the block's remaining offset, so lag in following is
        // corrected. For example, a block at 1,0 aimed at 3,2 moves the mouse by 2,2, and any
        // shortfall is added on the next frame. The loop stops after ten frames or once the block
        // is destroyed.
        for (int step = 0; step < 10 && block != null; step++)
        {
            mouse += target.Value - block.position;
            Input.SetMousePosition(mouse);
            Engine.Frame();
        }
        // Releases where the mouse last was.
        Release(mouse);
        return null;
    }

    public static string Link(string[] words)
    {
        // Every pair after the command word is one point, so 7 words give 3 points.
        Vector3[] points = new Vector3[(words.Length - 1) / 2];
        for (int k = 0; k < points.Length; k++)
        {
            // All pairs are resolved before any input is sent, so one bad tile leaves the mouse
            // untouched.
            Vector3? point = CellPosition(Int(words[1 + 2 * k]), Int(words[2 + 2 * k]));
            if (point == null)
            {
                return "no tile " + words[1 + 2 * k] + "," + words[2 + 2 * k];
            }
            points[k] = point.Value;
        }

        // The button is held from the first point through each later point, with one frame per
        // point, and released on the last.
        Press(points[0]);
        for (int k = 1; k < points.Length; k++)
        {
            Input.SetMousePosition(points[k]);
            Engine.Frame();
        }
        Release(points[points.Length - 1]);
        return null;
    }

    static void Press(Vector3 point)
    {
        Input.SetMousePosition(point);
        Input.SetMouseButton(0, true);
        Engine.Frame();
    }

    static void Release(Vector3 point)
    {
        Input.SetMousePosition(point);
        Input.SetMouseButton(0, false);
        Engine.Frame();
    }

    /// <summary>
    /// The centre of block-game cell i,j, or of link-game tile i,j, in the loaded board.
    /// </summary>
    static Vector3? CellPosition(int i, int j)
    {
        // The range is fixed at 0..4 in both games.
        if (i < 0 || j < 0 || i >= 5 || j >= 5)
        {
            return null;
        }

        // The block board can hold null cells; those report no position.
        if (Engine.Scene == 1 && Program == "block" && Game.Instance != null && Game.Instance.Map[i, j] != null)
        {
            return Game.Instance.Map[i, j].GetComponent<MapBlock>().Center;
        }

        if (Engine.Scene == 1 && Program == "link" && MapManager.instance != null && MapManager.instance.mapTiles != null)
        {
            // Positions are stored flat, indexed i times ySize plus j: with ySize 5, tile 2,3 is
            // entry 13.
            return LineDrawer.instance.mapTilePositions[i * MapManager.instance.ySize + j];
        }

        return null;
    }

    public static string View()
    {
        StringBuilder view = new StringBuilder();
        // The link mode is shown only inside the link game scene; everywhere else Game.CurrentMode
        // is used. A figure-form value of 0 reads as hex, and the numbering setting is clamped, so
        // out-of-range values show as circle or hex.
        view.AppendLine("scene " + Engine.Scene + (Engine.Scene == 0 ? " (home)" : " (" + Program + " game)")
            + "  mode " + (Engine.Scene == 1 && Program == "link" ? GameManager.CurrentMode : Game.CurrentMode) + "  form " + (Prefs.selectedFigureForm == 0 ? "hex" : "square")
            + "  figures " + new string[] { "circle", "square", "hex" }[Mathf.Clamp(Prefs.selectedFigureNumbering, 0, 2)]);

        // Lists the names of every active Dialog component, or "none" when there are none.
        string dialogs = string.Join(", ", UnityEngine.Object.FindObjectsOfType(typeof(Dialog)).Select(d => d.name));
        view.AppendLine("score " + ScoreController.GetBalance() + "  best " + BestScoreController.GetBalance()
            + "  coins " + CurrencyController.GetBalance() + "  dialogs: " + (dialogs.Length == 0 ? "none" : dialogs));

        if (Engine.Scene == 1 && Program == "block" && Game.Instance != null)
        {
            BlockView(view, Game.Instance);
        }
        else if (Engine.Scene == 1 && Program == "link" && GameManager.Instance != null)
        {
            LinkView(view, GameManager.Instance);
        }
        return view.ToString();
    }

    static void BlockView(StringBuilder view, Game game)
    {
        // The time left is truncated to whole seconds; the timer shows only in timed mode and the
        // move count only in bomb mode.
        view.AppendLine("state " + game.CurrentState + (Game.CurrentMode == GameMode.MODE_TIMED ? "  time left " + (int)game.timed.currentTime : "")
            + (Game.CurrentMode == GameMode.MODE_BOMB ? "  moves " + Bomb.Increment : ""));
        view.AppendLine("board (cell i,j; '.' empty, value*count an armed bomb):");
        view.AppendLine("  j\\i    0    1    2    3    4");
        // Rows print from j = 4 down to 0 so higher j appears higher, and i runs left to right in
        // each row.
        for (int j = 4; j >= 0; j--)
        {
            view.Append("   " + j + " ");
            for (int i = 0; i < 5; i++)
            {
                // A missing map cell prints blank, an empty cell prints ".", and a block prints
                // its value, with "*" and the countdown when its bomb is occupied, for example
                // "8*3".
                string cell = "";
                if (game.Map[i, j] != null)
                {
                    MapBlock mb = game.Map[i, j].GetComponent<MapBlock>();
                    cell = ".";
                    if (mb.LinkedBlock != null)
                    {
                        Bomb bomb = mb.LinkedBlock.GetComponent<Bomb>();
                        cell = mb.LinkedBlock.GetComponent<BlockProperties>().Value + (bomb.Occupied ? "*" + bomb.countDownCurrent : "");
                    }
                }
                view.Append(cell.PadLeft(5));
            }
            view.AppendLine();
        }

        for (int f = 0; f < game.NextFigureList.Count; f++)
        {
            GameObject figure = game.NextFigureList[f];
            if (figure == null)
            {
                continue;
            }
            // The values of all blocks in the figure, in child order, joined by "-", for example
            // "2-3".
            string values = string.Join("-", figure.GetComponentsInChildren<BlockProperties>().Select(b => b.Value));
            Vector3 position = figure.transform.GetChild(0).position;
            // The angle is rounded to the nearest degree and wrapped, so 359.6 prints as 0.
            view.AppendLine("next figure " + f + ": " + values + "  angle " + Mathf.FloorToInt(figure.transform.eulerAngles.z + 0.5f) % 360
                + "  first block at " + position.x.ToString("0.##") + " " + position.y.ToString("0.##"));
        }

        UIBoosterManager boosters = UIBoosterManager.Instance;
        view.AppendLine("boosters: trash bin " + boosters.booster1Price + ", hammer " + boosters.booster2Price + ", bomb " + boosters.booster3Price
            + ", continue " + boosters.continuePrice + "  armed " + boosters.boosterState);
    }

    static void LinkView(StringBuilder view, GameManager gameManager)
    {
        view.AppendLine("state " + gameManager.CurrentState);
        MapManager map = MapManager.instance;
        if (map != null && map.mapTiles != null)
        {
            view.AppendLine("tiles (i,j):");
            // One column per x index, each six characters wide, matching the tile rows below.
            view.AppendLine("  j\\i" + string.Concat(Enumerable.Range(0, map.xSize).Select(i => i.ToString().PadLeft(6))));
            for (int j = map.ySize - 1; j >= 0; j--)
            {
                view.Append("   " + j + " ");
                for (int i = 0; i < map.xSize; i++)
                {
                    view.Append(map.mapTiles[i, j].weight.ToString().PadLeft(6));
                }
                view.AppendLine();
            }
        }
        view.AppendLine("boosters: hammer " + gameManager.hammerPrice + ", shuffle " + gameManager.shufflePrice
            + ", 8888 " + gameManager.booster8888Price + ", continue " + gameManager.continuePrice);
    }
}
