// Replacement for ZKWCryptoPlayerPrefs.CPlayerPrefs, encrypted preferences: the values are stored
// unencrypted through PlayerPrefs under the same keys.
using UnityEngine;

namespace ZKWCryptoPlayerPrefs
{
    public static class CPlayerPrefs
    {
        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }
    }
}
