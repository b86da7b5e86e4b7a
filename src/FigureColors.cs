using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maps a tile value to its colour. Values that are not listed fall back to the colour for 2.
/// </summary>
public class FigureColors {

    private static Dictionary<int, string> colorsDictionary;

    public static Color GetColorByKey(int key) {
        Color color;
        string colorString = string.Empty;
        // The parse inside the branch is repeated below, so colorString is what sets the colour in
        // either case.
        if (colorsDictionary.TryGetValue(key, out colorString)) {
            ColorUtility.TryParseHtmlString(colorString, out color);
        } else {
            colorsDictionary.TryGetValue(2, out colorString);
        }
        ColorUtility.TryParseHtmlString(colorString, out color);
        return color;
    }

    static FigureColors () {
        Dictionary<int, string> dictionary = new Dictionary<int, string> ();
        dictionary.Add(2, "#0bc2ff");
        dictionary.Add(4, "#a46aff");
        dictionary.Add(8, "#3ade37");
        dictionary.Add(16, "#3a7fff");
        dictionary.Add(32, "#fdba16");
        dictionary.Add(64, "#ff404a");
        dictionary.Add(128, "#b92fff");
        dictionary.Add(256, "#ff328e");
        dictionary.Add(512, "#ff52dc");
        dictionary.Add(1024, "#b1dd2d");
        dictionary.Add(2048, "#ff9c25");

        dictionary.Add(4096, "#038dff");
        dictionary.Add(8192, "#5d25ff");
        dictionary.Add(16384, "#0eb90d");
        dictionary.Add(32768, "#0e35ff");
        dictionary.Add(65536, "#fb7b05");
        dictionary.Add(131072, "#ff1014");
        dictionary.Add(262144, "#790bff");
        dictionary.Add(524288, "#ff0c43");
        dictionary.Add(1048576, "#ff17b5");

        dictionary.Add(2097152, "#6db70b");
        dictionary.Add(4194304, "#ff5008");

        colorsDictionary = dictionary;
    }
}
