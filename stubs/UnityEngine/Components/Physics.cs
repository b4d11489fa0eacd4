// Stand-in for Unity's physics (Rigidbody, MeshCollider, PhysicMaterial, Physics, RaycastHit, Collision): not Unity's code.
// Plain box collision: an enabled MeshCollider of an active object is the box of its world bounds. A Rigidbody is a
// point at its position: it integrates its forces, velocity and gravity, rests on the top face of a solid box it comes
// down on, and gets the collision and trigger messages of the boxes it touches or is inside. No contact rotation or friction.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public class PhysicMaterial : Object {
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		internal static readonly List<MeshCollider> boxes = new List<MeshCollider>();

		/// <summary>The boxes that collide now: enabled, on active objects.</summary>
		internal static List<MeshCollider> Live() {
			boxes.RemoveAll(c => c.destroyed);
			return boxes.FindAll(c => c.enabled && c.gameObject.activeInHierarchy);
		}

		/// <summary>The nearest box the ray enters within maxDistance (a ray that starts inside a box hits it at once).</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
			hitInfo = default(RaycastHit);
			Vector3 d = direction.normalized;
			foreach (MeshCollider c in Live()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
				Bounds b = c.bounds;
				float near = 0f, far = maxDistance;
				int axis = -1;
				for (int i = 0; i < 3 && near <= far; i++) {
					if (d[i] == 0f) { if (origin[i] < b.min[i] || origin[i] > b.max[i]) near = float.MaxValue; continue; }
					float t1 = (b.min[i] - origin[i]) / d[i], t2 = (b.max[i] - origin[i]) / d[i];
					if (Math.Min(t1, t2) > near) { near = Math.Min(t1, t2); axis = i; }
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (near > far || hitInfo.collider != null && near >= hitInfo.distance) continue;
				Vector3 normal = -d;
				if (axis >= 0) { normal = Vector3.zero; normal[axis] = d[axis] > 0f ? -1f : 1f; }
				hitInfo = new RaycastHit { point = origin + d * near, normal = normal, distance = near, collider = c };
			}
			return hitInfo.collider != null;
		}
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collision {
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Rigidbody : Component {
		public float mass = 1f, drag = 0f, angularDrag = 0.05f, maxAngularVelocity = 7f;
		public bool useGravity = true, isKinematic;
		public Vector3 velocity, angularVelocity;
		Vector3 force, torque;
		List<Collider> contacts = new List<Collider>();
		// How near a solid box's top face the point still touches it.
		const float skin = 0.01f;

		public Rigidbody() { EngineLoop.FixedStep += Step; }

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 f) { force += f; }
		public void AddTorque(Vector3 t) { torque += t; }
		public void AddForceAtPosition(Vector3 f, Vector3 at) {
			force += f;
			torque += Vector3.Cross(at - transform.position, f);
		}

		// One fixed step: forces and gravity change the velocities, drag damps them, and they move the transform.
		// The inertia is taken as the mass on every axis.
		void Step(float dt) {
			if (this == null) { EngineLoop.FixedStep -= Step; return; }
			if (gameObject == null || !gameObject.activeInHierarchy) return;
			Vector3 from = transform.position;
			// A kinematic body stays where it is put and touches no solid box, but is inside its triggers.
			if (isKinematic) { force = torque = Vector3.zero; Collide(from, false); return; }
			velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			angularVelocity += torque / mass * dt;
			force = torque = Vector3.zero;
			velocity *= 1f / (1f + drag * dt);
			angularVelocity *= 1f / (1f + angularDrag * dt);
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			transform.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
			Collide(from, true);
		}

		// The highest solid top face the point came down on from above holds it; the solid boxes it touches and the
		// trigger boxes it is inside get their enter and exit messages. A box switched off or gone is dropped without one.
		void Collide(Vector3 from, bool solid) {
			List<MeshCollider> live = Physics.Live();
			Vector3 p = transform.position;
			float top = float.NegativeInfinity;
			foreach (MeshCollider c in live) {
				Bounds b = c.bounds;
				if (solid && !c.isTrigger && Over(b, p) && from.y >= b.max.y - skin && p.y <= b.max.y) top = Math.Max(top, b.max.y);
			}
			if (top > float.NegativeInfinity) {
				transform.position = p = new Vector3(p.x, top, p.z);
				if (velocity.y < 0f) velocity.y = 0f;
			}
			var now = new List<Collider>();
			foreach (MeshCollider c in live) {
				Bounds b = c.bounds;
				if (c.isTrigger ? b.Contains(p) : solid && Over(b, p) && Math.Abs(p.y - b.max.y) <= skin) now.Add(c);
			}
			contacts.RemoveAll(c => !live.Contains((MeshCollider)c));
			foreach (Collider c in contacts) if (!now.Contains(c)) Message(c, "Exit");
			foreach (Collider c in now) if (!contacts.Contains(c)) Message(c, "Enter");
			contacts = now;
		}
		static bool Over(Bounds b, Vector3 p) { return p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z; }
		void Message(Collider c, string what) {
			if (c.isTrigger) CoreMessages.Send(gameObject, "OnTrigger" + what, c, true, SendMessageOptions.DontRequireReceiver);
			else CoreMessages.Send(gameObject, "OnCollision" + what, new Collision { collider = c }, true, SendMessageOptions.DontRequireReceiver);
		}
	}

	public class Collider : Component {
		public bool enabled = true, isTrigger;
		public PhysicMaterial sharedMaterial { get; set; }
		PhysicMaterial instance;

		/// <summary>Unity's per-collider copy of the material, named "X (Instance)" ("Default (Instance)" when there is none).</summary>
		public PhysicMaterial material {
			get {
				if (instance == null || !ReferenceEquals(sharedMaterial, instance))
					sharedMaterial = instance = new PhysicMaterial((sharedMaterial != null ? sharedMaterial.name : "Default") + " (Instance)");
				return instance;
			}
			set { sharedMaterial = instance = value; }
		}

		/// <summary>World bounds of the shape's local box (see LocalBounds).</summary>
		public Bounds bounds { get { return Renderer.WorldBounds(transform, LocalBounds()); } }
		protected virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
	}

	public class MeshCollider : Collider {
		public bool convex, inflateMesh;
		public float skinWidth = 0.01f;
		public Mesh sharedMesh { get; set; }
		public MeshCollider() { Physics.boxes.Add(this); }
		protected override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds(); }
	}
}
