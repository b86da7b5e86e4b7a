using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens dialogs from one prefab per DialogType and keeps track of the ones that are open.
/// </summary>
public class DialogController : MonoBehaviour
{
    public static DialogController instance;

    /// <summary>
    /// Indexed by DialogType.
    /// </summary>
    public Dialog[] baseDialogs;

    public event Action onDialogsOpened;

    List<Dialog> openDialogs = new List<Dialog>();

    void Awake()
    {
        instance = this;
    }

    public void ShowDialog(DialogType type, DialogShow option)
    {
        if (option == DialogShow.DONT_SHOW_IF_OTHERS_SHOWING && IsDialogShowing())
        {
            return;
        }

        Dialog dialog = Instantiate(baseDialogs[(int)type].gameObject).GetComponent<Dialog>();
        dialog.gameObject.SetActive(true);
        openDialogs.Add(dialog);

        if (onDialogsOpened != null)
        {
            onDialogsOpened();
        }
    }

    public bool IsDialogShowing()
    {
        openDialogs.RemoveAll(dialog => dialog == null);
        return openDialogs.Count > 0;
    }

    /// <summary>
    /// Returns true when the dialog was one this controller opened.
    /// </summary>
    public bool Forget(Dialog dialog)
    {
        return openDialogs.Remove(dialog);
    }
}
