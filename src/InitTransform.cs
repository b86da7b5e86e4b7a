/*
 * Records the object's world position, local scale and rotation in Awake; UpdateTransformByInit
 * puts them back, and Init records them again.
 */
using UnityEngine;

public class InitTransform : MonoBehaviour {

    private Vector3 startPosition;
    private Vector3 startLocalScale;
    private Quaternion startRotation;

    private void Awake () {
        startPosition = transform.position;
        startLocalScale = transform.localScale;
        startRotation = transform.rotation;
    }

    private void Init () {
        startPosition = transform.position;
        startLocalScale = transform.localScale;
        startRotation = transform.rotation;
    }

    /// <summary>
    /// Restores the transform to the values recorded last.
    /// </summary>
    public void UpdateTransformByInit () {
        transform.position = startPosition;
        transform.localScale = startLocalScale;
        transform.rotation = startRotation;
    }

}
