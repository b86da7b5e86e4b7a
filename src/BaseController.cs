using UnityEngine;

/// <summary>
/// Base of the scene controllers. Preferences are written out when the app goes to the background.
/// </summary>
public class BaseController : MonoBehaviour
{
    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    public virtual void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            PlayerPrefs.Save();
        }
    }
}
