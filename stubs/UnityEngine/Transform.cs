// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, local/world space, UI rects).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        internal virtual Vector3 GetLocalPosition() { return localPos; }
        internal virtual void SetLocalPosition(Vector3 v) { localPos = v; }

        internal void CopyLocal(Transform s)
        {
            localPos = s.localPos; localRot = s.localRot; localScl = s.localScl;
            RectTransform a = s as RectTransform, b = this as RectTransform;
            if (a != null && b != null) {
                b.anchorMin = a.anchorMin; b.anchorMax = a.anchorMax; b.anchoredPosition = a.anchoredPosition;
                b.sizeDelta = a.sizeDelta; b.pivot = a.pivot;
            }
        }

        // stand-in: put `other` (the new Transform of the same object) in this one's place
        internal void ReplaceWith(Transform other)
        {
            other.parentRef = parentRef;
            if (parentRef != null) parentRef.children[parentRef.children.IndexOf(this)] = other;
            other.children = children;
            foreach (Transform c in children) c.parentRef = other;
            children = new List<Transform>();
            parentRef = null;
        }

        public Transform parent { get { return parentRef; } set { SetParent(value, true); } }

        public Transform root
        {
            get {
                Transform t = this;
                while (t.parentRef != null) t = t.parentRef;
                return t;
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            SetParentRaw(p);
            if (worldPositionStays) {
                position = pos; rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(ps.x != 0 ? scale.x / ps.x : 0, ps.y != 0 ? scale.y / ps.y : 0, ps.z != 0 ? scale.z / ps.z : 0);
            }
        }

        // stand-in: re-parent keeping local values, with the activation messages Unity sends
        internal void SetParentRaw(Transform p)
        {
            if (p == parentRef) return;
            GameObject go = gameObject;
            bool was = go.activeInHierarchy;
            SceneManagement.SceneData scene = root.gameObject.sceneData;
            if (parentRef != null) parentRef.children.Remove(this);
            parentRef = p;
            if (p != null) { p.children.Add(this); go.MoveToScene(null); }
            else if (!go.isTemplate) go.MoveToScene(scene ?? SceneManagement.SceneManager.ActiveSceneData);
            bool now = go.activeInHierarchy;
            if (was != now) go.ActivationChanged(now);
        }

        public int GetSiblingIndex() { return parentRef != null ? parentRef.children.IndexOf(this) : 0; }

        public void SetSiblingIndex(int index)
        {
            if (parentRef == null) return;
            parentRef.children.Remove(this);
            parentRef.children.Insert(Math.Min(index, parentRef.children.Count), this);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/')) {
                Transform found = null;
                foreach (Transform c in t.children) if (c.gameObject.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        /// <summary>
        /// Iterates a copy of the child list taken at this call, while Unity walks the live
        /// children by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // ---- space ----

        public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentRef != null ? parentRef.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentRef != null ? parentRef.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parentRef != null ? parentRef.rotation * localRot : localRot; }
            set { localRot = parentRef != null ? Quaternion.Inverse(parentRef.rotation) * value : value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            // Multiplies the scales per axis and ignores rotation, while Unity derives lossyScale
            // from the world matrix, so parents that are rotated and scaled unevenly give other
            // values there.
            get { return parentRef != null ? Vector3.Scale(parentRef.lossyScale, localScl) : localScl; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localRot * Vector3.Scale(localScl, p) + localPosition;
            return parentRef != null ? parentRef.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentRef != null ? parentRef.InverseTransformPoint(p) : p;
            return Vector3.Scale(Inv(localScl), Quaternion.Inverse(localRot) * (v - localPosition));
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 r = parentRef != null ? parentRef.InverseTransformVector(v) : v;
            return Vector3.Scale(Inv(localScl), Quaternion.Inverse(localRot) * r);
        }

        static Vector3 Inv(Vector3 s) { return new Vector3(s.x != 0 ? 1 / s.x : 0, s.y != 0 ? 1 / s.y : 0, s.z != 0 ? 1 / s.z : 0); }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }

    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition = Vector2.zero;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        Rect ParentRect()
        {
            RectTransform p = parentRef as RectTransform;
            if (p != null) return p.rect;
            if (parentRef == null) return new Rect(0, 0, Screen.width, Screen.height);
            return new Rect(0, 0, 0, 0);
        }

        // the anchor reference point in the parent's local space
        Vector2 AnchorRef()
        {
            Rect r = ParentRect();
            return new Vector2(r.x + r.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x),
                               r.y + r.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
        }

        internal override Vector3 GetLocalPosition()
        {
            if (parentRef == null) return new Vector3(Screen.width * pivot.x, Screen.height * pivot.y, localPos.z);
            Vector2 a = AnchorRef() + anchoredPosition;
            return new Vector3(a.x, a.y, localPos.z);
        }

        internal override void SetLocalPosition(Vector3 v)
        {
            localPos = v;
            if (parentRef != null) anchoredPosition = new Vector2(v.x, v.y) - AnchorRef();
        }

        public Rect rect
        {
            get {
                float w, h;
                if (parentRef == null) { w = Screen.width; h = Screen.height; }
                else {
                    Rect r = ParentRect();
                    w = r.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                    h = r.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                }
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect r = ParentRect();
            Vector2 s = sizeDelta;
            // With no parent this stub subtracts from the screen size, as ParentRect gives it,
            // while Unity takes the parent size as zero when there is no parent RectTransform.
            if (axis == Axis.Horizontal) s.x = size - r.width * (anchorMax.x - anchorMin.x);
            else s.y = size - r.height * (anchorMax.y - anchorMin.y);
            sizeDelta = s;
        }

    }
}
