// Stand-in for the Unity engine: Transform (hierarchy, Find by path, local and world position and rotation)
// and RectTransform, which every object here carries as its transform, as uGUI objects do in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 scale = Vector3.one;

        internal void CopyLocal(Transform src) { localPos = src.localPos; localRot = src.localRot; scale = src.scale; }

        internal Transform root { get { Transform t = this; while (t.parent != null) t = t.parent; return t; } }
        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position; Quaternion r = rotation;
            GameObject.ChangeHierarchy(this, () =>
            {
                parentTransform?.children.Remove(this);
                parentTransform = parent;
                parent?.children.Add(this);
            });
            // Only position and rotation are kept; Unity also adjusts the local scale so the world
            // scale stays.
            if (worldPositionStays) { position = p; rotation = r; }
        }
        public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null, true); }
        /// <summary>
        /// A root object stays where it is here; Unity would reorder it among the scene's roots.
        /// </summary>
        public void SetAsFirstSibling() { if (parent != null) { parent.children.Remove(this); parent.children.Insert(0, this); } }
        public void SetAsLastSibling() { if (parent != null) { parent.children.Remove(this); parent.children.Add(this); } }

        /// <summary>Finds a child by name or by a path such as "a/b", inactive children included.</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return t;
        }
        public Transform FindChild(string name) { return Find(name); }

        Vector3 lossyScale { get { return parent == null ? scale : Scale(parent.lossyScale, scale); } }
        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }
        public Vector3 position
        {
            get { return parent == null ? localPos : parent.position + parent.rotation * Scale(parent.lossyScale, localPos); }
            set
            {
                if (parent == null) { localPos = value; return; }
                Vector3 s = parent.lossyScale, v = Quaternion.Inverse(parent.rotation) * (value - parent.position);
                localPos = new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
            }
        }
        public Quaternion rotation
        {
            get { return parent == null ? localRot : Quaternion.Multiply(parent.rotation, localRot); }
            set { localRot = parent == null ? value : Quaternion.Multiply(Quaternion.Inverse(parent.rotation), value); }
        }
        public Vector3 eulerAngles { get { return ToEuler(rotation); } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }
        public Vector3 localEulerAngles { get { return ToEuler(localRot); } set { localRot = Quaternion.Euler(value.x, value.y, value.z); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { forward = Vector3.Cross(value, Vector3.up); } }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
        public void Rotate(Vector3 eulerAngles) { localRot = Quaternion.Multiply(localRot, Quaternion.Euler(eulerAngles.x, eulerAngles.y, eulerAngles.z)); }

        static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        /// <summary>Euler angles in degrees, in Unity's Z-X-Y order, each in [0, 360).</summary>
        static Vector3 ToEuler(Quaternion q)
        {
            float sx = Math.Clamp(2 * (q.w * q.x - q.y * q.z), -1f, 1f);
            double x = Math.Asin(sx), y = Math.Atan2(2 * (q.w * q.y + q.x * q.z), 1 - 2 * (q.x * q.x + q.y * q.y)),
                z = Math.Atan2(2 * (q.w * q.z + q.x * q.y), 1 - 2 * (q.x * q.x + q.z * q.z));
            Func<double, float> deg = r => (float)((r * 180 / Math.PI + 360) % 360);
            return new Vector3(deg(x), deg(y), deg(z));
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The size is sizeDelta alone, as in Unity only when the anchors meet at one point;
        /// otherwise Unity adds the parent's anchor span.
        /// </summary>
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
    }
}
