// Stand-in for Unity's Transform and RectTransform (hierarchy and its math): not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform par;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 lp = new Vector3(0, 0, 0), ls = new Vector3(1, 1, 1);
		Quaternion lr = new Quaternion(0, 0, 0, 1);
		protected Transform() { }

		public Transform parent { get { return par; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.par != null) t = t.par; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		/// <summary>
		/// In Unity the engine sets hasChanged to true whenever position, rotation, scale or parent
		/// change; in this stub it is a plain property that changes only when code assigns it.
		/// </summary>
		public bool hasChanged { get; set; }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == (object)par) return;
			for (Transform a = p; a != null; a = a.par) if (a == (object)this) { Debug.LogError("SetParent: a transform cannot be its own ancestor"); return; }
			Vector3 wp = position, wsc = lossyScale; Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			string scene = root.go.sceneName;
			if (par != null) par.children.Remove(this);
			par = p;
			if (p == null) go.sceneName = scene;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) {
				position = wp; rotation = wr;
				Vector3 ps = p != null ? p.lossyScale : new Vector3(1, 1, 1);
				ls = new Vector3(Div(wsc.x, ps.x), Div(wsc.y, ps.y), Div(wsc.z, ps.z));
			}
			bool now = go.activeInHierarchy;
			if (!was && now) CoreLife.Activate(go); else if (was && !now) CoreLife.Deactivate(go);
		}
		public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null, true); }
		/// <summary>
		/// A transform without a parent gives 0 here, whereas Unity returns its index among the
		/// root objects of its scene.
		/// </summary>
		public int GetSiblingIndex() { return par != null ? par.children.IndexOf(this) : 0; }
		/// <summary>
		/// Without a parent this returns and changes nothing, whereas Unity reorders the transform
		/// among the root objects of its scene.
		/// </summary>
		public void SetSiblingIndex(int index) { if (par == null) return; par.children.Remove(this); par.children.Insert(Math.Max(0, Math.Min(index, par.children.Count)), this); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.par) if (t == (object)p) return true; return false; }
		public Transform Find(string n) {
			Transform t = this;
			foreach (string part in n.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.go.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = CoreMath.Norm(value); } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return CoreMath.ToEuler(lr); } set { lr = CoreMath.Euler(value.x, value.y, value.z); } }
		public Vector3 position {
			get { return par == null ? lp : par.TransformPoint(lp); }
			set { lp = par == null ? value : par.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return par == null ? lr : CoreMath.Mul(par.rotation, lr); }
			set { lr = CoreMath.Norm(par == null ? value : CoreMath.Mul(CoreMath.Inv(par.rotation), value)); }
		}
		public Vector3 eulerAngles { get { return CoreMath.ToEuler(rotation); } set { rotation = CoreMath.Euler(value.x, value.y, value.z); } }
		/// <summary>
		/// Scale is multiplied axis by axis down the hierarchy, and rotation is not taken into
		/// account; Unity derives lossyScale from the world matrix, so under rotated parents with
		/// non-uniform scale the two can differ.
		/// </summary>
		public Vector3 lossyScale { get { Vector3 p = par != null ? par.lossyScale : new Vector3(1, 1, 1); return new Vector3(p.x * ls.x, p.y * ls.y, p.z * ls.z); } }
		public Vector3 right { get { return CoreMath.Rot(rotation, new Vector3(1, 0, 0)); } set { rotation = CoreMath.FromTo(new Vector3(1, 0, 0), value); } }
		public Vector3 up { get { return CoreMath.Rot(rotation, new Vector3(0, 1, 0)); } set { rotation = CoreMath.FromTo(new Vector3(0, 1, 0), value); } }
		public Vector3 forward { get { return CoreMath.Rot(rotation, new Vector3(0, 0, 1)); } set { rotation = CoreMath.Look(value, new Vector3(0, 1, 0)); } }
		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 q = CoreMath.Add(CoreMath.Rot(lr, new Vector3(p.x * ls.x, p.y * ls.y, p.z * ls.z)), lp);
			return par == null ? q : par.TransformPoint(q);
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 q = par == null ? p : par.InverseTransformPoint(p);
			q = CoreMath.Rot(CoreMath.Inv(lr), CoreMath.Sub(q, lp));
			return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformDirection(Vector3 d) { return CoreMath.Rot(rotation, d); }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection(Vector3 d) { return CoreMath.Rot(CoreMath.Inv(rotation), d); }
		public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }
		public Vector3 TransformVector(Vector3 v) { return CoreMath.Sub(TransformPoint(v), TransformPoint(new Vector3(0, 0, 0))); }
		public Vector3 InverseTransformVector(Vector3 v) { return CoreMath.Sub(InverseTransformPoint(v), InverseTransformPoint(new Vector3(0, 0, 0))); }

		public void Translate(Vector3 t) { Translate(t, Space.Self); }
		public void Translate(Vector3 t, Space relativeTo) { position = CoreMath.Add(position, relativeTo == Space.World ? t : TransformDirection(t)); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 t, Transform relativeTo) { position = CoreMath.Add(position, relativeTo != null ? relativeTo.TransformDirection(t) : t); }
		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo) { Turn(CoreMath.Euler(eulers.x, eulers.y, eulers.z), relativeTo); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo) { Turn(CoreMath.AngleAxis(angle, axis), relativeTo); }
		void Turn(Quaternion q, Space relativeTo) { if (relativeTo == Space.Self) localRotation = CoreMath.Mul(lr, q); else rotation = CoreMath.Mul(q, rotation); }
		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = CoreMath.AngleAxis(angle, axis);
			position = CoreMath.Add(point, CoreMath.Rot(q, CoreMath.Sub(position, point)));
			rotation = CoreMath.Mul(q, rotation);
		}
		public void LookAt(Transform target) { LookAt(target.position, new Vector3(0, 1, 0)); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, new Vector3(0, 1, 0)); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 d = CoreMath.Sub(worldPosition, position);
			if (CoreMath.Dot(d, d) > 1e-12f) rotation = CoreMath.Look(d, worldUp);
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
	}

	public sealed class RectTransform : Transform {
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100, 100), pivot = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// Here anchoredPosition is just the x and y of localPosition, whatever the anchors are; in
		/// Unity it is measured from the anchor reference point, so the two agree only when that
		/// point sits on the parent's pivot.
		/// </summary>
		public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
		Vector2 ParentSize() {
			if (parent is RectTransform p) { Rect r = p.rect; return new Vector2(r.width, r.height); }
			return new Vector2(Screen.width, Screen.height);
		}
		public Rect rect {
			get {
				Vector2 ps = ParentSize();
				float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x, h = sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}
		public Vector2 offsetMin {
			get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
			set { Vector2 max = offsetMax; SetOffsets(value, max); }
		}
		public Vector2 offsetMax {
			get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y)); }
			set { Vector2 min = offsetMin; SetOffsets(min, value); }
		}
		void SetOffsets(Vector2 min, Vector2 max) {
			sizeDelta = new Vector2(max.x - min.x, max.y - min.y);
			anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size) {
			Vector2 ps = ParentSize();
			if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - (anchorMax.x - anchorMin.x) * ps.x, sizeDelta.y);
			else sizeDelta = new Vector2(sizeDelta.x, size - (anchorMax.y - anchorMin.y) * ps.y);
		}
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size) {
			// The inset is ignored and the anchors are left as they are; Unity's method moves both
			// anchors to the given edge, places the rectangle at the inset from that edge and then
			// sets the size.
			SetSizeWithCurrentAnchors(edge == Edge.Left || edge == Edge.Right ? Axis.Horizontal : Axis.Vertical, size);
		}
		public void GetWorldCorners(Vector3[] corners) {
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.x, r.y, 0)); corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0));
			corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0)); corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0));
		}
	}

	// Rotation math on the fields alone, so the transform does not rest on which Quaternion members exist.
	internal static class CoreMath {
		internal static Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		internal static Vector3 Sub(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		internal static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		internal static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		internal static Vector3 Unit(Vector3 v) { float m = (float)Math.Sqrt(Dot(v, v)); return m > 1e-6f ? new Vector3(v.x / m, v.y / m, v.z / m) : new Vector3(0, 0, 0); }
		internal static Quaternion Mul(Quaternion a, Quaternion b) {
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		internal static Quaternion Inv(Quaternion q) { float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w; if (n < 1e-12f) n = 1; return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
		internal static Quaternion Norm(Quaternion q) { float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w); return n < 1e-6f ? new Quaternion(0, 0, 0, 1) : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n); }
		internal static Vector3 Rot(Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Cross(u, v); t = new Vector3(2 * t.x, 2 * t.y, 2 * t.z);
			Vector3 c = Cross(u, t);
			return new Vector3(v.x + q.w * t.x + c.x, v.y + q.w * t.y + c.y, v.z + q.w * t.z + c.z);
		}
		internal static Quaternion AngleAxis(float deg, Vector3 axis) {
			axis = Unit(axis); float h = deg * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(h);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
		}
		// Unity's order: z, then x, then y (q = qy * qx * qz).
		internal static Quaternion Euler(float x, float y, float z) {
			return Mul(Mul(AngleAxis(y, new Vector3(0, 1, 0)), AngleAxis(x, new Vector3(1, 0, 0))), AngleAxis(z, new Vector3(0, 0, 1)));
		}
		internal static Vector3 ToEuler(Quaternion q) {
			q = Norm(q);
			double sx = 2.0 * (q.w * q.x - q.y * q.z);
			sx = Math.Max(-1.0, Math.Min(1.0, sx));
			double x = Math.Asin(sx), y, z;
			if (Math.Abs(sx) > 0.99999) { y = Math.Atan2(2.0 * (q.w * q.y - q.x * q.z), 1.0 - 2.0 * (q.y * q.y + q.z * q.z)); z = 0; }
			else {
				y = Math.Atan2(2.0 * (q.w * q.y + q.x * q.z), 1.0 - 2.0 * (q.x * q.x + q.y * q.y));
				z = Math.Atan2(2.0 * (q.w * q.z + q.x * q.y), 1.0 - 2.0 * (q.x * q.x + q.z * q.z));
			}
			return new Vector3(Wrap(x * Mathf.Rad2Deg), Wrap(y * Mathf.Rad2Deg), Wrap(z * Mathf.Rad2Deg));
		}
		static float Wrap(double a) { a %= 360.0; if (a < 0) a += 360.0; return (float)(a >= 359.9999 ? 0 : a); }
		internal static Quaternion FromTo(Vector3 a, Vector3 b) {
			a = Unit(a); b = Unit(b);
			float d = Dot(a, b);
			if (d < -0.999999f) { Vector3 ax = Cross(new Vector3(1, 0, 0), a); if (Dot(ax, ax) < 1e-6f) ax = Cross(new Vector3(0, 1, 0), a); return AngleAxis(180f, ax); }
			Vector3 c = Cross(a, b);
			return Norm(new Quaternion(c.x, c.y, c.z, 1 + d));
		}
		internal static Quaternion Look(Vector3 forward, Vector3 up) {
			Vector3 f = Unit(forward), r = Unit(Cross(up, f));
			if (Dot(r, r) < 1e-6f) return FromTo(new Vector3(0, 0, 1), f);
			Vector3 u = Cross(f, r);
			float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z, tr = m00 + m11 + m22;
			if (tr > 0) { float s = (float)Math.Sqrt(tr + 1) * 2; return Norm(new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s)); }
			if (m00 > m11 && m00 > m22) { float s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2; return Norm(new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s)); }
			if (m11 > m22) { float s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2; return Norm(new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s)); }
			float s2 = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2;
			return Norm(new Quaternion((m02 + m20) / s2, (m12 + m21) / s2, 0.25f * s2, (m10 - m01) / s2));
		}
	}
}
