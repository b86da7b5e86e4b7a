using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a task once after a delay, through a coroutine on its owner.
/// </summary>
public static class Timer
{
    public delegate void Task();

    public static void Schedule(MonoBehaviour owner, float delay, Task task, Task onCancel = null, bool repeat = false)
    {
        owner.StartCoroutine(Run(delay, task));
    }

    static IEnumerator Run(float delay, Task task)
    {
        yield return new WaitForSeconds(delay);
        task();
    }
}
