// Engine stand-in: Transform (hierarchy, local and world position/rotation/scale, Find by path) and RectTransform
// (anchors, pivot, size, anchored position, rect and world corners, as Unity's layout defines them).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        protected Transform() { }

        internal virtual void CopyTo(Transform other)
        {
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
        }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Multiplies local scales per axis and ignores rotation. Unity derives lossyScale from the
        /// world matrix, so under a rotated parent with non-uniform scale the two can give
        /// different values.
        /// </summary>
        public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            local = Quaternion.Inverse(m_LocalRotation) * (local - m_LocalPosition);
            return new Vector3(Div(local.x, m_LocalScale.x), Div(local.y, m_LocalScale.y), Div(local.z, m_LocalScale.z));
        }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }
        public void SetSiblingIndex(int index)
        {
            // A transform with no parent is left where it is. Unity's SetSiblingIndex on a root
            // object reorders it among the scene's root objects instead.
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(Mathf.Clamp(index, 0, m_Parent.m_Children.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public IEnumerator GetEnumerator() { return m_Children.ToList().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform a child of itself or its children"); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Detach();
            if (p != null) AttachTo(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                if (m_Parent != null)
                {
                    Vector3 ps = m_Parent.lossyScale;
                    m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                }
                else m_LocalScale = scale;
            }
            GameObject go = gameObject;
            if (p != null && !p.gameObject.m_IsAsset && go.m_IsAsset) Engine.Register(go);
            else Engine.RefreshLive(go);
        }
        internal void Detach()
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = null;
        }
        internal void AttachTo(Transform p)
        {
            m_Parent = p;
            p.m_Children.Add(this);
        }

        /// <summary>Finds a child by name or path; on a blank-backed object a missing child is made blank.</summary>
        public Transform Find(string n)
        {
            Transform t = FindExisting(n);
            // Unity's Find never creates objects and gives null for any missing child. Here a
            // blank-backed object makes the missing path parts instead.
            if (t != null || !gameObject.m_BlankBacked || string.IsNullOrEmpty(n)) return t;
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = cur.m_Children.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    if (!cur.gameObject.m_BlankBacked) return null;
                    next = Blanks.MakeChild(cur, part, cur.gameObject.m_BlankDepth);
                }
                cur = next;
            }
            return cur;
        }
        internal Transform FindExisting(string n)
        {
            if (n == null) return null;
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                if (part == "") continue;
                if (part == "..") { cur = cur.m_Parent; if (cur == null) return null; continue; }
                cur = cur.m_Children.FirstOrDefault(c => c.name == part);
                if (cur == null) return null;
            }
            return cur;
        }
    }

    public class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100, 100);

        protected RectTransform() { }

        internal override void CopyTo(Transform other)
        {
            base.CopyTo(other);
            RectTransform rt = other as RectTransform;
            if (rt == null) return;
            rt.m_AnchorMin = m_AnchorMin; rt.m_AnchorMax = m_AnchorMax; rt.m_Pivot = m_Pivot; rt.m_SizeDelta = m_SizeDelta;
        }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { Keep(() => m_AnchorMin = value); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { Keep(() => m_AnchorMax = value); } }
        public Vector2 pivot { get { return m_Pivot; } set { Keep(() => m_Pivot = value); } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { Keep(() => m_SizeDelta = value); } }
        void Keep(Action change) { Vector2 a = anchoredPosition; change(); anchoredPosition = a; }

        Rect ParentRect { get { RectTransform p = m_Parent as RectTransform; return p == null ? new Rect(0, 0, 0, 0) : p.rect; } }
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
                return pr.min + Vector2.Scale(pr.size, a);
            }
        }
        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference; }
            set { Vector2 p = AnchorReference + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }
        public Rect rect
        {
            get
            {
                Vector2 size;
                if (m_Parent is RectTransform) size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                else if (gameObject != null && gameObject.m_Components.Any(c => c.GetType().Name == "Canvas")) size = new Vector2(Screen.width, Screen.height);
                else size = m_SizeDelta;
                return new Rect(-Vector2.Scale(m_Pivot, size), size);
            }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 a = anchoredPosition;
                m_SizeDelta -= offset;
                anchoredPosition = a + Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 a = anchoredPosition;
                m_SizeDelta += offset;
                anchoredPosition = a + Vector2.Scale(offset, m_Pivot);
            }
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
