/*
 * Represents one grid cell. It holds a weight, draws it as text sized by character count, and
 * colours the figure from FigureColors by weight. Awake caches the text renderers, rolls a
 * starting weight of 2, 4 or 8, and picks sprites by Prefs.selectedFigureNumbering. MapManager
 * drives the rest: the explode methods mark the cell dead for the collapse, InitNew refills it,
 * and the position and scale saved by InitDefaultPosition are restored before each animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapTile : MonoBehaviour
{
    public static float FLY_TIME_TO_TARGETGO = 0.3f;
    public static int[] INIT_WEIGHT = new int[] { 2, 4, 8 };
    public static float SCALE_TIME_FOR_HAMMER_BOOSTER = 0.2f;

    public int weight;
    public Color color;
    public int row;
    public int column;
    /// <summary>
    /// Set when the cell's weight has been consumed. MapManager.AnimExplode moves weights into dead
    /// cells or refills them.
    /// </summary>
    public bool dead;
    public bool Occupied;
    /// <summary>
    /// Cells of drop for the next fall animation, set back to 0 once the tween starts.
    /// </summary>
    public int needFlyColumns = 0;

    public TextMesh textMesh;
    public TextMesh textMeshShadow;

    MeshRenderer textMeshRenderer, textMeshRendererShadow;

    public List<Sprite> figuresSprites = new List<Sprite>();
    public List<Sprite> figuresShadowSprites = new List<Sprite>();
    public List<Sprite> substrateSprites = new List<Sprite>();

    public SpriteRenderer spriteRendererFigure;
    public SpriteRenderer spriteRendererShadow;
    public SpriteRenderer spriteRendererFigureSubstrate;

    Vector3 defaultPosition;
    Vector3 defaultLocalScale;

    private void Awake()
    {
        textMeshRenderer = textMesh.GetComponent<MeshRenderer>();
        textMeshRendererShadow = textMeshShadow.GetComponent<MeshRenderer>();

        InitNew();

        // INIT
        int selectedFigureNumbering = Prefs.selectedFigureNumbering;
        // The sprite lists are indexed by the selected figure numbering, so each list needs an
        // entry for every option.
        spriteRendererFigure.sprite = figuresSprites[selectedFigureNumbering];
        spriteRendererShadow.sprite = figuresShadowSprites[selectedFigureNumbering];
        spriteRendererFigureSubstrate.sprite = substrateSprites[selectedFigureNumbering];
    }

    public void InitNew()
    {
        // Random.Range with int arguments excludes the upper bound, so any of the three values can
        // come out.
        weight = INIT_WEIGHT[Random.Range(0, INIT_WEIGHT.Length)];

        UpdateWeightAndColor();

        dead = false;
    }

    public void UpdateWeightAndColor()
    {
        string weightStrValue = string.Empty;
        // Up to 2048 the full number is shown. Above that the K/M short form is used, so 4096
        // shows as 4K.
        if (weight <= 2048)
        {
            weightStrValue = weight.ToString();
        }
        else
        {
            weightStrValue = MapTile.GetWeightForTextMesh(weight);
        }

        // Font size falls by 100 per extra character: 500 for one or two characters, down to 100
        // for six or more.
        if (weightStrValue.Length < 3)
        {
            textMesh.fontSize = 500;
            textMeshShadow.fontSize = 500;
        }
        else if (weightStrValue.Length == 3)
        {
            textMesh.fontSize = 400;
            textMeshShadow.fontSize = 400;
        }
        else if (weightStrValue.Length == 4)
        {
            textMesh.fontSize = 300;
            textMeshShadow.fontSize = 300;
        }
        else if (weightStrValue.Length == 5)
        {
            textMesh.fontSize = 200;
            textMeshShadow.fontSize = 200;
        }
        else if (5 < weightStrValue.Length)
        {
            textMesh.fontSize = 100;
            textMeshShadow.fontSize = 100;
        }

        textMesh.text = weightStrValue;
        textMeshShadow.text = weightStrValue;

        color = FigureColors.GetColorByKey(weight);


        spriteRendererFigure.color = color;
    }

    #region MapTile
    public void Explode(GameObject targetGO)
    {
        // The chain's target keeps its weight and is drawn at sorting order 3, above the flying
        // tiles, until the fly time ends; then it drops back to 1.
        if (targetGO != this.gameObject)
        {
            dead = true;

            // Dead tiles fly onto the target. MapManager later snaps them back to their stored
            // positions.
            Vector3[] path = new Vector3[] { this.transform.position, targetGO.transform.position };
            iTween.MoveTo(this.gameObject, iTween.Hash(
           "path", path,
           "time", FLY_TIME_TO_TARGETGO));
        }
        else
        {
            spriteRendererFigure.sortingOrder = 3;
            textMeshRenderer.sortingOrder = 3;

            Invoke("OnExplodeAnimComplete", FLY_TIME_TO_TARGETGO);
        }
    }

    public void OnExplodeAnimComplete()
    {
        spriteRendererFigure.sortingOrder = 1;
        textMeshRenderer.sortingOrder = 1;
    }
    #endregion

    public void ExplodeByHammerBooster()
    {
        dead = true;

        iTween.ScaleTo(this.gameObject, iTween.Hash("scale", Vector3.zero, "time", SCALE_TIME_FOR_HAMMER_BOOSTER));
    }

    public void ExplodeByShuffleBooster()
    {
        // Shrinks to zero, refreshes the label at that point, then after a 0.1 s pause grows back
        // to the stored scale, so the new weight appears while the tile is hidden.
        iTween.ScaleTo(this.gameObject, iTween.Hash("scale", Vector3.zero, "time", SCALE_TIME_FOR_HAMMER_BOOSTER, "oncomplete", "OnExplodeByShuffleBoosterComplete"));
        iTween.ScaleTo(this.gameObject, iTween.Hash("scale", defaultLocalScale, "time", SCALE_TIME_FOR_HAMMER_BOOSTER, "delay", SCALE_TIME_FOR_HAMMER_BOOSTER + 0.1f));
    }

    public void OnExplodeByShuffleBoosterComplete()
    {
        UpdateWeightAndColor();
    }

    public void InitDefaultPosition()
    {
        defaultPosition = this.transform.position;
        defaultLocalScale = this.transform.localScale;
    }

    public void SetDefaultPosition()
    {
        // Stopping the tween first keeps a running animation from moving the tile after the reset.
        iTween.Stop(this.gameObject);

        this.transform.position = defaultPosition;
        this.transform.localScale = defaultLocalScale;
    }

    public void ShowSubstrate()
    {
        spriteRendererFigureSubstrate.enabled = true;
    }

    public void HideSubstrate()
    {
        spriteRendererFigureSubstrate.enabled = false;
    }

    public static string GetWeightForTextMesh(int value)
    {
        // Integer division truncates, so 1500000 gives 1M and 4096 gives 4K. Values under 1000 are
        // returned as plain digits.
        string result = value.ToString();

        int thousandth = 1000;
        int million = thousandth * thousandth;

        if (value >= million)
        {
            result = Mathf.FloorToInt(value / million) + "M";
        }
        else if (value >= thousandth)
        {
            result = Mathf.FloorToInt(value / thousandth) + "K";
        }

        return result;
    }
}
