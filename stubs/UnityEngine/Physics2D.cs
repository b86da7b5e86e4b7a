// Stand-in for the Unity engine (UnityEngine): 2D physics reduced to what the scripts query, point
// hits on box colliders.
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        internal virtual bool Contains(Vector2 point)
        {
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        // The box is size x the transform's scale around offset, turned with the transform.
        internal override bool Contains(Vector2 point)
        {
            Vector3 scale = transform.lossyScale;
            if (scale.x == 0f || scale.y == 0f) return false;
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return Math.Abs(local.x - offset.x) <= size.x / 2f && Math.Abs(local.y - offset.y) <= size.y / 2f;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class Physics2D
    {
        // Only a zero direction is supported: the hit is the enabled collider of an active object
        // that contains the point, the most recently created one where several do.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            if (direction.x != 0f || direction.y != 0f) throw new NotSupportedException("Only point casts (Vector2.zero direction) are supported.");
            Collider2D best = null;
            foreach (Behaviour b in Engine.behaviours)
            {
                if (!(b is Collider2D c) || c.destroyed || !c.enabled || !c.owner.activeInHierarchy) continue;
                if ((ReferenceEquals(best, null) || c.serial > best.serial) && c.Contains(origin)) best = c;
            }
            return new RaycastHit2D { collider = best };
        }
    }
}
