using UnityEngine;

/// <summary>
/// The link game's first tutorial: one field after another, a field a move, then it goes away.
/// </summary>
public class UITutorial : MonoBehaviour
{
    public static UITutorial Instance;

    public GameObject[] fields;

    int currentField;

    void Awake()
    {
        Instance = this;
    }

    public void Init()
    {
        Prefs.firstTutorialPanelRunningState = true;
        ShowField(0);
    }

    public void NextField()
    {
        if (currentField + 1 < fields.Length)
        {
            ShowField(currentField + 1);
            return;
        }

        Prefs.firstTutorialPanelRunningState = false;
        Destroy(gameObject);
    }

    void ShowField(int index)
    {
        currentField = index;
        for (int i = 0; i < fields.Length; i++)
        {
            fields[i].SetActive(i == index);
        }
    }
}
