/*
 * Plays the game's sound effects through one scene object that Awake publishes as Audio.Instance,
 * so callers depend on it having woken first. Each Play method checks Preferences.IsMuted at the
 * moment of the call and returns silently when muted, so a change of that setting takes effect on
 * the next call.
 */
using System;
using UnityEngine;

public class Audio : MonoBehaviour
{
    /// <summary>
    /// Stays null until an Audio wakes; a later one overwrites it.
    /// </summary>
    public static Audio Instance;

    public AudioSource AudioMerge1;
    public AudioSource AudioMerge2;
    public AudioSource AudioRotate;
    public AudioSource AudioGameOver;
    public AudioSource AudioSpendCoins;

    public AudioSource AudioReturned;
    public AudioSource AudioExploded;
    public AudioSource AudioPositioned;

    private void Awake()
    {
        Instance = this;
    }

    public void PlayMerge1()
    {
        if (Preferences.IsMuted())
        {
            return;
        }

        // Integer Range excludes its upper bound, giving 0 or 1: 1 plays AudioMerge1, 0 plays
        // AudioMerge2, each about half the time.
        if (UnityEngine.Random.Range(0, 2) > 0)
        {
            AudioMerge1.Play();
        }
        else
        {
            AudioMerge2.Play();
        }
    }

    public void PlayRotate()
    {
        if (Preferences.IsMuted())
        {
            return;
        }

        AudioRotate.Play();
    }

    public void PlayGameOver()
    {
        if (Preferences.IsMuted())
        {
            return;
        }

        AudioGameOver.Play();
    }

    /// <summary>
    /// Stops even while muted, so a game-over sound that began before muting ends too.
    /// </summary>
    public void StopPlayingGameOver()
    {
        AudioGameOver.Stop();
    }

    public void PlaySpendCoins()
    {
        if (Preferences.IsMuted())
        {
            return;
        }
        AudioSpendCoins.Play();
    }

    public void PlayReturned()
    {
        if (Preferences.IsMuted())
        {
            return;
        }
        AudioReturned.Play();
    }

    public void PlayExploded()
    {
        if (Preferences.IsMuted())
        {
            return;
        }
        AudioExploded.Play();
    }

    public void PlayPositioned()
    {
        if (Preferences.IsMuted())
        {
            return;
        }
        AudioPositioned.Play();
    }
}
