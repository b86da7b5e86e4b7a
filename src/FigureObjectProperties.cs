/*
 * Plain data component: two public integers, with no behaviour of its own.
 */
using UnityEngine;

public class FigureObjectProperties : MonoBehaviour
{
    public int NextFigureIndex;
    public int NextFigureRotateAngle;
}
