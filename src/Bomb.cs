using UnityEngine;

/// <summary>
/// Every block carries a bomb; only bomb mode arms one. An armed bomb shows its countdown, which
/// drops by one each move. Increment counts the moves of the game, and every fifth move may arm a
/// new bomb.
/// </summary>
public class Bomb : MonoBehaviour
{
    public static int Increment = 1;

    public int countDownStart = 9;
    public int countDownCurrent = 9;

    public bool Occupied;

    public GameObject bombObject;
    public TextMesh countDownText;

    public static bool IsCanPutBomb()
    {
        bool canPut = Increment % 5 == 0;
        Increment++;
        return canPut;
    }

    /// <summary>
    /// Arms the bomb with the count it already has, so a loaded count is kept.
    /// </summary>
    public void OccupyBlock()
    {
        Occupied = true;
        bombObject.SetActive(true);
        UpdateCountDownText();
    }

    public void FreeBlock()
    {
        Occupied = false;
        countDownCurrent = countDownStart;
        bombObject.SetActive(false);
    }

    public void Decrement()
    {
        countDownCurrent--;
        UpdateCountDownText();
    }

    public bool IsCountDownZero()
    {
        return countDownCurrent <= 0;
    }

    void UpdateCountDownText()
    {
        countDownText.text = countDownCurrent.ToString();
    }
}
