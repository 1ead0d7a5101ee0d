// Stand-in for the Unity engine: Transform (hierarchy, local and world position, rotation and
// scale, direction conversions, Rotate) and RectTransform (anchoredPosition, a rect the host sizes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] internal Vector3 localPositionField;
        [NonSerialized] internal Quaternion localRotationField = Quaternion.identity;
        [NonSerialized] internal Vector3 localScaleField = Vector3.one;

        public Transform parent => parentField;

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentField != null) t = t.parentField;
                return t;
            }
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            var before = Engine.ActiveStates(gameObject);
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parentField != null ? parentField.lossyScale : Vector3.one;
                localScaleField = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.ActiveChanged(before);
        }

        internal void SetParentRaw(Transform p)
        {
            if (parentField != null) parentField.children.Remove(this);
            else Engine.Roots.Remove(gameObject);
            parentField = p;
            if (p != null) p.children.Add(this);
            else Engine.Roots.Add(gameObject);
        }

        // Hands hierarchy and pose over to a replacement transform (AddComponent<RectTransform>).
        internal void MoveTo(Transform other)
        {
            other.Attach(gameObject);
            other.parentField = parentField;
            if (parentField != null) parentField.children[parentField.children.IndexOf(this)] = other;
            other.children.AddRange(children);
            foreach (var c in children) c.parentField = other;
            other.localPositionField = localPositionField;
            other.localRotationField = localRotationField;
            other.localScaleField = localScaleField;
            Engine.Components.Remove(this);
            Engine.Components.Add(other);
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentField) if (t == p) return true;
            return false;
        }

        public void SetAsLastSibling()
        {
            // A root transform returns at once and keeps its place, whereas Unity also moves a
            // root object to the end of its scene's root order.
            if (parentField == null) return;
            parentField.children.Remove(this);
            parentField.children.Add(this);
        }

        /// <summary>
        /// Matches only direct children whose name equals n exactly; Unity's Transform.Find also
        /// takes a slash-separated path such as "a/b" and walks down one level per part.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (var c in children) if (c.name == n) return c;
            return null;
        }

        // ---------------- Local pose ----------------
        public Vector3 localPosition { get => localPositionField; set => localPositionField = value; }
        public Quaternion localRotation { get => localRotationField; set => localRotationField = value; }
        public Vector3 localScale { get => localScaleField; set => localScaleField = value; }
        public Vector3 localEulerAngles
        {
            get => localRotationField.eulerAngles;
            set => localRotationField = Quaternion.Euler(value);
        }

        // ---------------- World pose ----------------
        public Vector3 position
        {
            get => parentField == null ? localPositionField : parentField.TransformPoint(localPositionField);
            set => localPositionField = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotationField : parentField.rotation * localRotationField;
            set => localRotationField = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 lossyScale => parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPositionField + localRotationField * Vector3.Scale(localScaleField, p);
            return parentField == null ? local : parentField.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentField == null ? p : parentField.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotationField) * (inParent - localPositionField);
            return new Vector3(Div(v.x, localScaleField.x), Div(v.y, localScaleField.y), Div(v.z, localScaleField.z));
        }

        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotationField = localRotationField * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotationField = localRotationField * q;
            else rotation = q * rotation;
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }

    public class RectTransform : Transform
    {
        [NonSerialized] private Vector2 size = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            // Reads plain local x and y and writes them back with z kept; Unity measures
            // anchoredPosition from the anchor reference point instead of using localPosition
            // directly.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// The rect comes from a size the host sets, 100 by 100 unless changed, and is always
        /// centred on the origin as for a pivot of 0.5, 0.5; Unity derives it from anchors,
        /// sizeDelta and pivot.
        /// </summary>
        public Rect rect => new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);

        internal Vector2 Size { get => size; set => size = value; }
        internal void CopyFrom(RectTransform other) => size = other.size;
    }
}
