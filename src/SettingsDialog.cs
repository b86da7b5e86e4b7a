/*
 * Lets the player pick figure numbering 0, 1 or 2, which is stored in
 * Prefs.selectedFigureNumbering. On start, the toggle matching the stored value is switched on and
 * the shadow images are updated. Each pick stores its id and updates the shadows again.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsDialog : Dialog
{
    public Toggle toggleCircle;
    public Toggle toggleSquare;
    public Toggle toggleHex;

    public Image toggleCircleShadowImage;
    public Image toggleSquareShadowImage;

    protected override void Start()
    {
        base.Start();
        SwitchToggle();
        UpdateToggleCircleShadowImage();
    }

    void SwitchToggle()
    {
        // A stored value outside 0 to 2 switches on no toggle.
        switch (Prefs.selectedFigureNumbering)
        {
            case 0:
                toggleCircle.isOn = true;
                break;
            case 1:
                toggleSquare.isOn = true;
                break;
            case 2:
                toggleHex.isOn = true;
                break;
            default:
                break;
        }
    }

    public void OnQuitClick()
    {
        Sound.instance.PlayButton(Sound.Button.Default);
        Close();
    }

    public void OnSelectFigureClick(int id)
    {
        Sound.instance.PlayButton(Sound.Button.Default);
        Prefs.selectedFigureNumbering = id;
        UpdateToggleCircleShadowImage();
    }

    /// <summary>
    /// Turns both shadows on, then turns off the shadow of the selected option. For example, 1
    /// leaves the circle shadow on and the square shadow off. Value 2 has no shadow image of its
    /// own, so both shadows stay on.
    /// </summary>
    void UpdateToggleCircleShadowImage()
    {
        int numb = Prefs.selectedFigureNumbering;
        toggleCircleShadowImage.enabled = true;
        toggleSquareShadowImage.enabled = true;
        switch (numb)
        {
            case 0:
                toggleCircleShadowImage.enabled = false;
                break;
            case 1:
                toggleSquareShadowImage.enabled = false;
                break;
            // Intentionally empty: the hex option has no shadow image to hide.
            case 2:

                break;
        }
    }
}
