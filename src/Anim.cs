/*
 * Pairs a GameObject with X and Y; the one-argument constructor leaves both at zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class Anim
{
    public GameObject Obj;
    public int X;
    public int Y;

    public Anim(GameObject o, int x, int y)
    {
        this.Obj = o;
        this.X = x;
        this.Y = y;
    }

    public Anim(GameObject o)
    {
        this.Obj = o;
    }
}
