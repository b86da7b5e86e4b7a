// Stand-in for the Unity engine (UnityEngine): Transform, the parent/child tree with local position,
// rotation and scale; world values are worked out through the whole parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps local position, rotation and scale for each node and works out world values by walking
    /// up the parent chain. Reparenting goes through Engine.ChangeActivation and by default
    /// restores the world values afterwards.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value.Normalized(); }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Vector3 position
        {
            get { return ReferenceEquals(parentTransform, null) ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPositionValue = ReferenceEquals(parentTransform, null) ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parentTransform, null) ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotation = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        // World rotation as angles in 0..360.
        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return ReferenceEquals(parentTransform, null) ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
        }

        // A point given in this transform's space, in world space.
        internal Vector3 TransformPoint(Vector3 point)
        {
            // TransformPoint and InverseTransformPoint are internal in this stub, while Unity
            // makes them public.
            Vector3 p = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
            return ReferenceEquals(parentTransform, null) ? p : parentTransform.TransformPoint(p);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = ReferenceEquals(parentTransform, null) ? point : parentTransform.InverseTransformPoint(point);
            return Vector3.Divide(Quaternion.Inverse(localRotationValue) * (p - localPositionValue), localScaleValue);
        }

        // Setting the parent keeps the world position, rotation and scale.
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            if (ReferenceEquals(parent, parentTransform)) return;
            for (Transform t = parent; !ReferenceEquals(t, null); t = t.parentTransform)
                if (ReferenceEquals(t, this)) return;
            Engine.ChangeActivation(owner, () =>
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                if (!ReferenceEquals(parentTransform, null)) parentTransform.children.Remove(this);
                parentTransform = null;
                if (!ReferenceEquals(parent, null)) AttachTo(parent);
                if (!worldPositionStays) return;
                position = worldPosition;
                rotation = worldRotation;
                localScale = ReferenceEquals(parent, null) ? worldScale : Vector3.Divide(worldScale, parent.lossyScale);
            });
        }

        internal void AttachTo(Transform parent)
        {
            parentTransform = parent;
            parent.children.Add(this);
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotationValue * Quaternion.Euler(eulers);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // A direct child by name, active or not.
        public Transform Find(string name)
        {
            // Names are compared whole against direct children only, unlike Unity, where a name
            // such as "a/b" is followed as a path down the hierarchy.
            foreach (Transform child in children)
                if (child.owner.name == name) return child;
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }
}
