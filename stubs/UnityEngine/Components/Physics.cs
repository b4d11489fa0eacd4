// Stand-in for Unity's physics (Rigidbody, MeshCollider, PhysicMaterial, Physics, RaycastHit, Collision): not Unity's code.
// There is no level geometry: a Rigidbody integrates its forces, velocity and gravity; nothing collides.
using System;

namespace UnityEngine {
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public class PhysicMaterial : Object {
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		/// <summary>There is no level geometry, so a ray hits nothing.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
			hitInfo = default(RaycastHit);
			return false;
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
			if (isKinematic) { force = torque = Vector3.zero; return; }
			velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			angularVelocity += torque / mass * dt;
			force = torque = Vector3.zero;
			velocity *= 1f / (1f + drag * dt);
			angularVelocity *= 1f / (1f + angularDrag * dt);
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			transform.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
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
		protected override Bounds LocalBounds() { return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds(); }
	}
}
