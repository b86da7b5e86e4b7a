using UnityEngine;

/// <summary>
/// Base of every dialog. A dialog opened by DialogController is destroyed on Close; one placed in a
/// scene is only hidden, so it can be shown again.
/// </summary>
public class Dialog : MonoBehaviour
{
    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    public void Close()
    {
        if (DialogController.instance != null && DialogController.instance.Forget(this))
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
