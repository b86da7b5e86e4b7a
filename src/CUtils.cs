using UnityEngine;
using UnityEngine.SceneManagement;

public static class CUtils
{
    public static void LoadScene(int sceneIndex, bool useScreenFader = false)
    {
        SceneManager.LoadScene(sceneIndex);
    }

    public static void ShowInterstitialAd(AdmobController.InterstitialType type)
    {
        AdmobController.ShowInterstitial(type);
    }

    /// <summary>
    /// The midpoint of a and b, moved sideways (to the left of a to b) by k times their distance.
    /// </summary>
    public static Vector3 GetMiddlePoint(Vector3 a, Vector3 b, float k)
    {
        Vector3 middle = (a + b) / 2;
        Vector3 direction = b - a;
        return middle + new Vector3(-direction.y, direction.x, 0) * k;
    }
}
