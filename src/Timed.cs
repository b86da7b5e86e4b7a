using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Clock of timed mode. It runs while enabled and the game is not over; at zero it ends the game.
/// </summary>
public class Timed : MonoBehaviour
{
    public float maxTime = 60f;
    public float currentTime = 60f;

    public float addTimeByMerge = 3f;

    public Text timeText;

    void Update()
    {
        if (Game.Instance == null || Game.Instance.CurrentState == GameStatePixmania.TitleScreen)
        {
            return;
        }

        currentTime -= Time.deltaTime;
        if (currentTime <= 0)
        {
            currentTime = 0;
            enabled = false;
            Game.Instance.typeGameOver = TypeGameOver.TIME_IS_OVER;
            Game.Instance.ChangeState(GameStatePixmania.GameOver);
        }

        UpdateTimeText();
    }

    public void AddTimeByCountLine(int countLine)
    {
        currentTime = Mathf.Min(currentTime + addTimeByMerge * countLine, maxTime);
        UpdateTimeText();
    }

    public void SetTimeOnHalfOfMaxTime()
    {
        currentTime = maxTime / 2;
        UpdateTimeText();
    }

    void UpdateTimeText()
    {
        timeText.text = ((int)currentTime).ToString();
    }
}
