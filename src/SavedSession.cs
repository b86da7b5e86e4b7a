/*
 * Serializable snapshot of session score, board weights and continue state.
 */
using System;
using UnityEngine;

[Serializable]
public class SavedSession
{
    public int CurrentScore;

    public int[] mapWeightList;

    public int continuePrice = 450;
    public bool isFirstUsegeContinueInCurrentSession = true;
}
