/*
 * Maps a tile weight to a display Color by looking up a hex string in a static table and parsing
 * it with ColorUtility. The keys are the powers of two from 2 up to 4194304.
 */
using System.Collections.Generic;
using UnityEngine;

public class FigureColors {

    private static Dictionary<int, string> colorsDictionary;

    /// <summary>
    /// A key not in the table falls back to the entry for 2, so a weight of 0 or 3 gets the same
    /// color as 2. The color is parsed from whichever string the lookup left in colorString.
    /// </summary>
    public static Color GetColorByKey(int key) {
        Color color;
        string colorString = string.Empty;
        if (colorsDictionary.TryGetValue(key, out colorString)) {
            ColorUtility.TryParseHtmlString(colorString, out color);
        } else {
            colorsDictionary.TryGetValue(2, out colorString);
        }
        ColorUtility.TryParseHtmlString(colorString, out color);
        return color;
    }

    /// <summary>
    /// Runs once, before GetColorByKey first touches the table; Add throws on a duplicate key, so
    /// each weight keeps a single entry.
    /// </summary>
    static FigureColors () {
        colorsDictionary = new Dictionary<int, string> ();
        colorsDictionary.Add(2, "#0bc2ff");
        colorsDictionary.Add(4, "#a46aff");
        colorsDictionary.Add(8, "#3ade37");
        colorsDictionary.Add(16, "#3a7fff");
        colorsDictionary.Add(32, "#fdba16");
        colorsDictionary.Add(64, "#ff404a");
        colorsDictionary.Add(128, "#b92fff");
        colorsDictionary.Add(256, "#ff328e");
        colorsDictionary.Add(512, "#ff52dc");
        colorsDictionary.Add(1024, "#b1dd2d");
        colorsDictionary.Add(2048, "#ff9c25");

        colorsDictionary.Add(4096, "#038dff");
        colorsDictionary.Add(8192, "#5d25ff");
        colorsDictionary.Add(16384, "#0eb90d");
        colorsDictionary.Add(32768, "#0e35ff");
        colorsDictionary.Add(65536, "#fb7b05");
        colorsDictionary.Add(131072, "#ff1014");
        colorsDictionary.Add(262144, "#790bff");
        colorsDictionary.Add(524288, "#ff0c43");
        colorsDictionary.Add(1048576, "#ff17b5");

        colorsDictionary.Add(2097152, "#6db70b");
        colorsDictionary.Add(4194304, "#ff5008");
    }
}
