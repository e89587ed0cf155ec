// Stand-in for Unity's Transform and RectTransform, for running the game's scripts without the engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentInternal;
        internal List<Transform> children = new List<Transform>();
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        public Transform parent => parentInternal;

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

        internal Vector3 lossyScaleInternal
        {
            get
            {
                if (parentInternal == null) return localScaleValue;
                Vector3 p = parentInternal.lossyScaleInternal;
                return new Vector3(p.x * localScaleValue.x, p.y * localScaleValue.y, p.z * localScaleValue.z);
            }
        }

        public Quaternion rotation
        {
            get { return parentInternal == null ? localRotationValue : Quaternion.MultiplyInternal(parentInternal.rotation, localRotationValue); }
            set { localRotationValue = parentInternal == null ? value : Quaternion.MultiplyInternal(Quaternion.InverseInternal(parentInternal.rotation), value); }
        }

        public Vector3 position
        {
            get
            {
                if (parentInternal == null) return localPositionValue;
                Vector3 s = parentInternal.lossyScaleInternal;
                Vector3 scaled = new Vector3(s.x * localPositionValue.x, s.y * localPositionValue.y, s.z * localPositionValue.z);
                return parentInternal.position + parentInternal.rotation * scaled;
            }
            set
            {
                if (parentInternal == null) { localPositionValue = value; return; }
                Vector3 local = Quaternion.InverseInternal(parentInternal.rotation) * (value - parentInternal.position);
                Vector3 s = parentInternal.lossyScaleInternal;
                localPositionValue = new Vector3(Divide(local.x, s.x), Divide(local.y, s.y), Divide(local.z, s.z));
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
                localScaleValue = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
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
            localRotationValue = Quaternion.MultiplyInternal(localRotationValue, Quaternion.Euler(xAngle, yAngle, zAngle));
        }

        internal void CopyPlacementTo(Transform other)
        {
            other.localPositionValue = localPositionValue;
            other.localRotationValue = localRotationValue;
            other.localScaleValue = localScaleValue;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        // Offsets set the size and centre relative to the anchors, as Unity's do.
        public Vector2 offsetMin
        {
            set
            {
                Vector2 max = offsetMaxValue;
                offsetMinValue = value;
                sizeDelta = max - value;
                anchoredPosition = new Vector2((value.x + max.x) * 0.5f, (value.y + max.y) * 0.5f);
            }
        }

        public Vector2 offsetMax
        {
            set
            {
                Vector2 min = offsetMinValue;
                offsetMaxValue = value;
                sizeDelta = value - min;
                anchoredPosition = new Vector2((value.x + min.x) * 0.5f, (value.y + min.y) * 0.5f);
            }
        }

        private Vector2 offsetMinValue, offsetMaxValue;

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
