using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the player's chain in the link game. A press on a tile starts it; moving onto a free
/// neighbour (4 directions) of equal weight, or from the third tile on of double weight, adds it;
/// moving back onto the previous tile drops the last one. Releasing merges a chain of two or more
/// into its last tile.
/// </summary>
public class LineDrawer : MonoBehaviour
{
    public static LineDrawer instance;

    public List<Vector3> mapTilePositions = new List<Vector3>();

    List<MapTile> chain = new List<MapTile>();

    void Awake()
    {
        instance = this;
    }

    public void UpdateLineDrawer()
    {
        if (DialogController.instance != null && DialogController.instance.IsDialogShowing())
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            ClearChain();
            MapTile mapTile = GetMapTileUnderMouse();
            if (mapTile != null)
            {
                AddToChain(mapTile);
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (chain.Count >= 2)
            {
                List<MapTile> mapTileList = new List<MapTile>(chain);
                ClearChain();
                MapManager.instance.Explode(mapTileList);
            }
            else
            {
                ClearChain();
            }
        }
        else if (Input.GetMouseButton(0) && chain.Count > 0)
        {
            MapTile mapTile = GetMapTileUnderMouse();
            MapTile last = chain[chain.Count - 1];
            if (mapTile == null || mapTile == last)
            {
                return;
            }

            if (chain.Count >= 2 && mapTile == chain[chain.Count - 2])
            {
                chain.RemoveAt(chain.Count - 1);
                last.Occupied = false;
                last.HideSubstrate();
                return;
            }

            bool isNeighbour = Mathf.Abs(mapTile.row - last.row) + Mathf.Abs(mapTile.column - last.column) == 1;
            bool isWeightFit = mapTile.weight == last.weight || (chain.Count >= 2 && mapTile.weight == last.weight * 2);
            if (isNeighbour && isWeightFit && !mapTile.Occupied)
            {
                AddToChain(mapTile);
            }
        }
    }

    void AddToChain(MapTile mapTile)
    {
        chain.Add(mapTile);
        mapTile.Occupied = true;
        mapTile.ShowSubstrate();
    }

    void ClearChain()
    {
        foreach (MapTile mapTile in chain)
        {
            mapTile.Occupied = false;
        }
        MapManager.instance.HideSubstrateInMapTileList(chain);
        chain.Clear();
    }

    /// <summary>
    /// The tile whose position is nearest the mouse, within half a cell.
    /// </summary>
    MapTile GetMapTileUnderMouse()
    {
        if (mapTilePositions.Count < 2)
        {
            return null;
        }

        Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        float halfCell = Vector2.Distance(mapTilePositions[0], mapTilePositions[1]) / 2;

        int nearestIndex = -1;
        float nearestDistance = halfCell;
        for (int i = 0; i < mapTilePositions.Count; i++)
        {
            float distance = Vector2.Distance(point, mapTilePositions[i]);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearestIndex = i;
            }
        }

        if (nearestIndex < 0)
        {
            return null;
        }

        return MapManager.instance.GetMapTileByOneIndex(nearestIndex);
    }
}
