// Part of the stand-in for the Unity engine: Transform, the position/rotation/scale hierarchy
// of GameObjects (local and world pose, parenting, child lookup by name or path).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        private Vector3 localPositionValue = new Vector3(0f, 0f, 0f);
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = new Vector3(1f, 1f, 1f);

        internal Transform()
        {
        }

        // ---- Local pose ----

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value; }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        // ---- World pose ----

        public Vector3 position
        {
            get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        // The world scale, as the product of the local scales (rotation skew is ignored).
        internal Vector3 lossyScale
        {
            get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
        }

        // Maps a point from this transform's local space to world space.
        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        // Maps a point from world space to this transform's local space.
        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(localRotationValue) * (inParent - localPositionValue);
            return Divide(unrotated, localScaleValue);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(
                b.x == 0f ? 0f : a.x / b.x,
                b.y == 0f ? 0f : a.y / b.y,
                b.z == 0f ? 0f : a.z / b.z);
        }

        // ---- Hierarchy ----

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentTransform))
            {
                return;
            }
            for (Transform ancestor = newParent; ancestor != null; ancestor = ancestor.parentTransform)
            {
                if (ReferenceEquals(ancestor, this))
                {
                    Debug.LogError("Cannot make '" + name + "' a child of itself or of one of its descendants.");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            SetParentRaw(newParent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScaleValue = parentTransform == null ? worldScale : Divide(worldScale, parentTransform.lossyScale);
            }
            if (!ReferenceEquals(gameObject, null))
            {
                PlayerLoop.RefreshHierarchy(gameObject);
            }
        }

        // Changes the parent link only: no pose change and no activation messages.
        internal void SetParentRaw(Transform newParent)
        {
            DetachFromParent();
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
        }

        internal void DetachFromParent()
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = null;
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index outside 0 to childCount - 1 throws the list's ArgumentOutOfRangeException
            // here, where Unity throws a UnityException saying the child is out of bounds.
            return children[index];
        }

        // Finds a direct child by name, or a descendant by a "child/grandchild" path.
        public Transform Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }
    }
}
