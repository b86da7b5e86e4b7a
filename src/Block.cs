/*
 * Lets a player use the hammer and bomb boosters by clicking placed blocks. BlockProperties
 * records a block's value, color and map cell; a click resolves that cell through
 * Game.Instance.Map and its MapBlock, acts on the block linked there, and reports the booster use
 * to UIBoosterManager when one exists. Block1 pairs a value with its object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Block1
{
    public int Value;
    public GameObject BlockObject;
}

public class BlockProperties : MonoBehaviour
{
    public int Value;
    public Color Color;
    /// <summary>
    /// Indexes Game.Instance.Map as [X, Y].
    /// </summary>
    public Point Position;

    /// <summary>
    /// Both boosters are tried in turn on a placed block; each returns at once unless its flag is
    /// on. A queued figure's blocks (with a parent) have no cell.
    /// </summary>
    public void OnMouseDown()
    {
        if (Game.Instance == null || transform.parent != null)
        {
            return;
        }

        ApplyHammer();
        ApplyBomb();
    }

    private void ApplyHammer()
    {
        if (!Game.Instance.HammerON)
        {
            return;
        }

        GameObject item = Game.Instance.Map[Position.X, Position.Y];
        if (item == null)
        {
            return;
        }

        MapBlock mapBlock = item.GetComponent<MapBlock>();
        // An empty cell changes nothing, yet ApplyBooster2 below still runs.
        if (mapBlock.LinkedBlock != null)
        {
            Bomb bomb = mapBlock.LinkedBlock.GetComponent<Bomb>();
            bomb.FreeBlock();
            // Dropped from bombList before destruction so Game stops tracking it.
            Game.Instance.bombList.Remove(bomb);
            mapBlock.IsOccupied = false;
            Destroy(mapBlock.LinkedBlock);
            mapBlock.LinkedBlock = null;
            Game.Instance.EndHammer();
        }

        if (UIBoosterManager.Instance != null)
        {
            UIBoosterManager.Instance.ApplyBooster2();
        }
    }

    private void ApplyBomb()
    {
        if (!Game.Instance.BombON)
        {
            return;
        }

        GameObject item = Game.Instance.Map[Position.X, Position.Y];
        if (item == null)
        {
            return;
        }

        MapBlock mapBlock = item.GetComponent<MapBlock>();
        if (mapBlock.LinkedBlock != null)
        {
            // Game.ApplyBomb does the work; only linked cells reach it.
            Game.Instance.ApplyBomb(mapBlock);
        }

        if (UIBoosterManager.Instance != null)
        {
            UIBoosterManager.Instance.ApplyBooster3();
        }
    }
}
