/*
 * Button sound player with one AudioSource and a static instance.
 */
using UnityEngine;

public class Sound : MonoBehaviour
{
    public enum Button { Default }

    public static Sound instance;

    public AudioSource buttonSource;

    void Awake()
    {
        instance = this;
    }

    public void PlayButton(Button type)
    {
        // Uses Preferences' cached flag, loaded from PlayerPrefs in its Init, not a fresh read of
        // storage.
        if (Preferences.IsMuted())
        {
            return;
        }

        buttonSource.Play();
    }
}
