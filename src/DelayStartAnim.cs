/*
 * Fires the "show" trigger on an Animator, found on this object or else its children, either at
 * once or after delayTime seconds, each time the object wakes or is enabled.
 */
using UnityEngine;

public class DelayStartAnim : MonoBehaviour {

    private Animator animator;

    public float delayTime;

    private void Awake () {
        animator = GetComponent<Animator> ();
        if (animator == null) {
            animator = GetComponentInChildren<Animator> ();
        }

        // Stops any playback first; a delayTime of zero or less plays at once instead of going
        // through Invoke.
        animator.StopPlayback ();

        if (delayTime > 0) {
            Invoke ("PlayAnim", delayTime);
        } else {
            PlayAnim ();
        }
    }

    private void OnEnable () {
        if (delayTime > 0) {
            Invoke ("PlayAnim", delayTime);
        } else {
            PlayAnim ();
        }
    }

    private void PlayAnim () {
        animator.SetTrigger ("show");
    }
}
