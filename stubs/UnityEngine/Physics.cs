// Stand-in for the game engine (namespace UnityEngine): plain physics. Every collider is an axis-aligned
// box; a character controller is pushed out of what it moves into and fires hits and trigger entries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public Vector3 center;

		internal virtual Vector3 LocalSize => Vector3.one;

		// The world box around the rotated, scaled local box.
		public Bounds bounds
		{
			get
			{
				Vector3 half = LocalSize * 0.5f, min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z));
					for (int a = 0; a < 3; a++)
					{
						min[a] = Math.Min(min[a], corner[a]);
						max[a] = Math.Max(max[a], corner[a]);
					}
				}
				return new Bounds(min, max);
			}
		}

		internal bool Live => enabled && gameObject.inScene && gameObject.activeInHierarchy && !destroyed;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		internal override Vector3 LocalSize => size;
	}

	public class CapsuleCollider : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;
		internal override Vector3 LocalSize => new Vector3(2 * radius, Math.Max(height, 2 * radius), 2 * radius);
	}

	public class ControllerColliderHit
	{
		public GameObject gameObject;
		public Vector3 point;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
	}

	public class CharacterController : CapsuleCollider
	{
		bool grounded;
		Vector3 mVelocity;
		readonly HashSet<Collider> touching = new HashSet<Collider>();

		public bool isGrounded => grounded;
		public Vector3 velocity => mVelocity;

		static bool Overlap(Bounds a, Bounds b, float eps = 1e-4f)
		{
			for (int i = 0; i < 3; i++)
			{
				if (a.max[i] <= b.min[i] + eps || b.max[i] <= a.min[i] + eps) return false;
			}
			return true;
		}

		/// <summary>Moves along y, x and z in turn; on each axis it stops at what it meets and never moves back.</summary>
		public void Move(Vector3 motion)
		{
			Vector3 start = transform.position, pos = start;
			List<Collider> solids = Physics.Colliders().Where(c => c != this && !c.isTrigger).ToList();
			var hits = new List<ControllerColliderHit>();
			grounded = false;
			foreach (int axis in new[] { 1, 0, 2 })
			{
				if (motion[axis] == 0) continue;
				float from = pos[axis];
				pos[axis] += motion[axis];
				transform.position = pos;
				foreach (Collider c in solids)
				{
					Bounds mine = bounds, other = c.bounds;
					if (!Overlap(mine, other)) continue;
					float offset = pos[axis] - (motion[axis] > 0 ? mine.max[axis] : mine.min[axis]);
					float contact = (motion[axis] > 0 ? other.min[axis] : other.max[axis]) + offset;
					pos[axis] = motion[axis] > 0 ? Math.Max(from, Math.Min(pos[axis], contact)) : Math.Min(from, Math.Max(pos[axis], contact));
					transform.position = pos;
					if (axis == 1 && motion.y < 0) grounded = true;
					Vector3 point = bounds.center;
					for (int a = 0; a < 3; a++) point[a] = Math.Clamp(point[a], other.min[a], other.max[a]);
					point[axis] = motion[axis] > 0 ? other.min[axis] : other.max[axis];
					hits.Add(new ControllerColliderHit { gameObject = c.gameObject, point = point });
				}
			}
			mVelocity = Time.deltaTime > 0 ? (pos - start) / Time.deltaTime : Vector3.zero;
			foreach (ControllerColliderHit hit in hits)
			{
				gameObject.components.ToList().ForEach(b => Engine.Call(b, "OnControllerColliderHit", hit));
			}
			Bounds now = bounds;
			var inside = Physics.Colliders().Where(c => c.isTrigger && c != this && Overlap(now, c.bounds, 0)).ToList();
			foreach (Collider trigger in inside.Where(t => !touching.Contains(t)))
			{
				// Only the trigger's object gets OnTriggerEnter here, and no OnTriggerExit is ever
				// sent; in Unity, the controller's object receives trigger messages as well.
				trigger.gameObject.components.ToList().ForEach(b => Engine.Call(b, "OnTriggerEnter", this));
			}
			touching.Clear();
			touching.UnionWith(inside);
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		internal static IEnumerable<Collider> Colliders() =>
			Engine.SceneObjects().SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live);

		/// <summary>
		/// A ray that starts inside a box hits it at distance 0 here; Unity's Raycast does not
		/// detect a collider whose inside holds the origin.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit { distance = float.MaxValue };
			direction = direction.normalized;
			foreach (Collider c in Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
			{
				Bounds b = c.bounds;
				float near = 0f, far = maxDistance;
				for (int a = 0; a < 3 && near <= far; a++)
				{
					if (Math.Abs(direction[a]) < 1e-8f)
					{
						if (origin[a] < b.min[a] || origin[a] > b.max[a]) near = float.MaxValue;
						continue;
					}
					float t1 = (b.min[a] - origin[a]) / direction[a], t2 = (b.max[a] - origin[a]) / direction[a];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (near <= far && near < hitInfo.distance)
				{
					hitInfo = new RaycastHit { distance = near, point = origin + direction * near, collider = c };
				}
			}
			return hitInfo.collider != null;
		}
	}
}
