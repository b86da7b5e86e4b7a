/*
 * Plays a staggered bounce hint on three gameplay booster buttons, moving each up and back down
 * twice with iTween. AnimateBoosters records each button's rest position on its first call, then
 * starts a coroutine that launches the hint on each button 0.15 seconds apart. Each button's final
 * tween calls OnAnimateHintComplete, which, like a repeat AnimateBoosters call, uses ResetPosition
 * to stop the tweens and snap the buttons back. The isRunning flag gates that reset.
 */
using UnityEngine;
using System.Collections;

public class BoostersAnimation : MonoBehaviour
{
	private static BoostersAnimation _instance;

	// Instance
	public static BoostersAnimation Instance {
		// Finds the component in the scene on first access and caches it.
		get {
			if (_instance == null)
             _instance = FindObjectOfType<BoostersAnimation>();
			return _instance;
		}
	}


	public Vector3 beginPoint1;
	public Vector3 beginPoint2;
	public Vector3 beginPoint3;

    [Space(3)]
    [Header("UI Buttons in GamePlayScreen:")]
	public GameObject Booster1ButtonGO;
	public GameObject Booster2ButtonGO;
	public GameObject Booster3ButtonGO;

    private bool wasInitBeginPoins;
    private bool isRunning;

    public void AnimateBoosters ()
    {
        // Positions are captured only once so that later calls never record a mid-animation spot;
        // later calls instead stop a running hint and restore the saved positions.
        if (!wasInitBeginPoins)
        {
            wasInitBeginPoins = true;

            beginPoint1 = Booster1ButtonGO.transform.position;
            beginPoint2 = Booster2ButtonGO.transform.position;
            beginPoint3 = Booster3ButtonGO.transform.position;
        }
        else
            ResetPosition();

        isRunning = true;
        StartCoroutine(AnimateBoostersCoroutine());
    }

    private IEnumerator AnimateBoostersCoroutine()
    {
        AnimateHint(Booster1ButtonGO, beginPoint1);
        yield return new WaitForSeconds(0.15f);
        AnimateHint(Booster2ButtonGO, beginPoint2);
        yield return new WaitForSeconds(0.15f);
        AnimateHint(Booster3ButtonGO, beginPoint3);
    }

	private void AnimateHint (GameObject go, Vector3 beginPoint)
	{
        float moveDuration = 1f; // length of one animation stage in seconds (stages: move up, move down)
        float delayDuration = 0.8f; // length of notification CD in seconds before next animation

        // The peak is half a unit above wherever the button sits now.
        Vector3 endPoint = go.transform.position + Vector3.up * 0.5f;
        Vector3 middlePoint = CUtils.GetMiddlePoint(beginPoint, endPoint, 0f);

        Vector3[] vectors1 = {
            beginPoint,
            middlePoint,
            endPoint,
        };
        Vector3[] vectors2 = {
            endPoint,
            middlePoint,
            beginPoint,
        };
			
        iTween.MoveTo(go, iTween.Hash("path", vectors1, "time", moveDuration, "easeType", iTween.EaseType.easeInBounce));
        iTween.MoveTo(go, iTween.Hash("path", vectors2, "time", moveDuration, "delay", moveDuration + 0.05f, "easeType", iTween.EaseType.easeOutBounce));

        // Each stage takes 1 second plus a 0.05 second gap, so the second rise starts at
        // 2*1.05+0.8 = 2.9 s and the final descent at 3.95 s, ending about 4.95 s after launch.
        iTween.MoveTo(go, iTween.Hash("path", vectors1, "time", moveDuration, "delay",  2 * (moveDuration + 0.05f) + delayDuration, "easeType", iTween.EaseType.easeInBounce));

        // Only this last descent asks for the completion callback, sent to this component's object
        // rather than to the button.
        iTween.MoveTo(go, iTween.Hash("path", vectors2, "time", moveDuration, "delay",  3 * (moveDuration + 0.05f) + delayDuration, "easeType", iTween.EaseType.easeOutBounce, "oncomplete","OnAnimateHintComplete", "oncompletetarget", gameObject));
    }

    private void OnAnimateHintComplete()
    {
        ResetPosition();
        isRunning = false;
    }

    public void ResetPosition()
    {
        if (isRunning)
        {
            iTween.Stop(Booster1ButtonGO);
            iTween.Stop(Booster2ButtonGO);
            iTween.Stop(Booster3ButtonGO);

            Booster1ButtonGO.transform.position = beginPoint1;
            Booster2ButtonGO.transform.position = beginPoint2;
            Booster3ButtonGO.transform.position = beginPoint3;
        }
    }
}
