using System;
using UnityEngine;

/// <summary>
/// One cell of the block board. The Temp fields hold trial placements for the game-over checks.
/// Cells sort by Position, X first, then Y.
/// </summary>
public class MapBlock : MonoBehaviour, IComparable<MapBlock>
{
    public bool IsOccupied;
    public GameObject LinkedBlock;

    public bool TempIsOccupied;
    public GameObject TempLinkedBlock;

    public Point Position;
    public Vector3 Center;

    public int CompareTo(MapBlock other)
    {
        if (other == null)
        {
            return 1;
        }

        if (Position.X != other.Position.X)
        {
            return Position.X.CompareTo(other.Position.X);
        }

        return Position.Y.CompareTo(other.Position.Y);
    }
}
