// Stand-in for Unity's Transform and RectTransform, for running the game's scripts without the engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentInternal;
        internal List<Transform> children = new List<Transform>();

        public Transform parent => parentInternal;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        internal Vector3 lossyScaleInternal
        {
            get
            {
                if (parentInternal == null) return localScale;
                Vector3 p = parentInternal.lossyScaleInternal;
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }

        public Quaternion rotation
        {
            get { return parentInternal == null ? localRotation : Quaternion.MultiplyInternal(parentInternal.rotation, localRotation); }
            set { localRotation = parentInternal == null ? value : Quaternion.MultiplyInternal(Quaternion.InverseInternal(parentInternal.rotation), value); }
        }

        public Vector3 position
        {
            get
            {
                if (parentInternal == null) return localPosition;
                Vector3 s = parentInternal.lossyScaleInternal;
                Vector3 scaled = new Vector3(s.x * localPosition.x, s.y * localPosition.y, s.z * localPosition.z);
                return parentInternal.position + parentInternal.rotation * scaled;
            }
            set
            {
                if (parentInternal == null) { localPosition = value; return; }
                Vector3 local = Quaternion.InverseInternal(parentInternal.rotation) * (value - parentInternal.position);
                Vector3 s = parentInternal.lossyScaleInternal;
                localPosition = new Vector3(Divide(local.x, s.x), Divide(local.y, s.y), Divide(local.z, s.z));
            }
        }

        private static float Divide(float v, float s)
        {
            return s == 0f ? 0f : v / s;
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (!child.destroyed && child.gameObject.name == part) { next = child; break; }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentInternal) return;
            GameObject go = gameObject;
            bool was = go.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScaleInternal;
            if (parentInternal != null) parentInternal.children.Remove(this);
            parentInternal = parent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScaleInternal;
                localScale = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
            }
            Engine.ActiveChanged(go, was);
        }

        private List<Transform> Siblings()
        {
            if (parentInternal != null) return parentInternal.children;
            return null;
        }

        public int GetSiblingIndex()
        {
            List<Transform> siblings = Siblings();
            return siblings == null ? Engine.RootIndex(gameObject) : siblings.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here, whereas Unity reorders root objects within their
            // scene.
            List<Transform> siblings = Siblings();
            if (siblings == null) return;
            siblings.Remove(this);
            siblings.Insert(Mathf.Max(0, System.Math.Min(index, siblings.Count)), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = Quaternion.MultiplyInternal(localRotation, Quaternion.Euler(xAngle, yAngle, zAngle));
        }

        internal void CopyPlacementTo(Transform other)
        {
            other.localPosition = localPosition;
            other.localRotation = localRotation;
            other.localScale = localScale;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// Stands for localPosition here whatever the anchors and pivot, unlike Unity, where it is
        /// the pivot's offset from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        // Offsets set the size and centre relative to the anchors, as Unity's do.
        public Vector2 offsetMin
        {
            set { SetOffsets(value, offsetMaxValue); }
        }

        public Vector2 offsetMax
        {
            set { SetOffsets(offsetMinValue, value); }
        }

        private void SetOffsets(Vector2 min, Vector2 max)
        {
            // The offsets' midpoint becomes the position here whatever the pivot; Unity puts the
            // pivot at min plus sizeDelta times pivot, which matches only for a centred pivot.
            offsetMinValue = min;
            offsetMaxValue = max;
            sizeDelta = max - min;
            anchoredPosition = new Vector2((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f);
        }

        private Vector2 offsetMinValue, offsetMaxValue;

        /// <summary>
        /// Size is sizeDelta alone here; Unity adds the parent's size times the anchor spread, so
        /// stretched anchors differ.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
