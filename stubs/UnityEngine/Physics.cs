// Stand-in for the Unity engine: rigid bodies, colliders and a plain physics step.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public float mass = 1f;
		public bool useGravity = true;
		public Vector3 velocity;
		public Vector3 centerOfMass;
		public Vector3 inertiaTensor = Vector3.one;
		private Vector3 angularVelocity;
		private Vector3 acceleration;
		private Vector3 angularAcceleration;

		public Vector3 position { get => transform.position; set => transform.position = value; }

		private Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
			Add(mode, force, force / mass, ref acceleration, ref velocity);

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
			AddForce(transform.TransformDirection(force), mode);

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * torque;
			Vector3 byInertia = transform.rotation * new Vector3(local.x / inertiaTensor.x, local.y / inertiaTensor.y, local.z / inertiaTensor.z);
			Add(mode, torque, byInertia, ref angularAcceleration, ref angularVelocity);
		}

		// The force also turns the body about its centre of mass.
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		// Force and Impulse are divided by mass (or inertia); Impulse and VelocityChange act at once.
		private static void Add(ForceMode mode, Vector3 raw, Vector3 byMass, ref Vector3 rate, ref Vector3 now)
		{
			if (mode == ForceMode.Force) rate += byMass;
			else if (mode == ForceMode.Acceleration) rate += raw;
			else if (mode == ForceMode.Impulse) now += byMass;
			else now += raw;
		}

		/// <summary>
		/// No drag of any kind is applied, whereas Unity's Rigidbody has an angular drag of 0.05 by
		/// default; colliders never block one another here either.
		/// </summary>
		internal void Integrate(float step)
		{
			if (useGravity) acceleration += Physics.gravity;
			velocity += acceleration * step;
			angularVelocity += angularAcceleration * step;
			acceleration = angularAcceleration = Vector3.zero;
			Vector3 centre = worldCenterOfMass + velocity * step;
			float turn = angularVelocity.magnitude * step * Mathf.Rad2Deg;
			if (turn > 0f) transform.rotation = Quaternion.AngleAxis(turn, angularVelocity) * transform.rotation;
			transform.position = centre - transform.rotation * centerOfMass;
		}
	}

	public class Collider : Component
	{
		public bool isTrigger;

		// The Rigidbody on this object or the nearest parent.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
	}

	public class WheelCollider : Collider
	{
		/// <summary>
		/// The value is only stored here; Unity's WheelCollider turns the wheel with it.
		/// </summary>
		public float motorTorque;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		private static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		// Moves every body, then tells bodies and trigger boxes (axis-aligned) when a body's position
		// enters, stays in or leaves a box.
		public static void Simulate(float step)
		{
			List<Rigidbody> bodies = PlayerLoop.Objects.Select(o => o.GetComponent<Rigidbody>()).Where(b => b != null).ToList();
			bodies.ForEach(b => b.Integrate(step));
			List<BoxCollider> triggers = PlayerLoop.Objects.SelectMany(o => o.components.OfType<BoxCollider>()).Where(c => c.isTrigger).ToList();
			foreach (Rigidbody body in bodies)
			{
				Collider own = body.GetComponent<Collider>();
				if (own == null) continue;
				foreach (BoxCollider trigger in triggers.Where(t => t.attachedRigidbody != body))
				{
					Vector3 d = body.position - trigger.transform.position;
					// Only the body's position point is tested against an axis-aligned box,
					// whereas Unity overlaps the two colliders' volumes and takes the box's
					// rotation into account.
					bool inside = Mathf.Abs(d.x) <= trigger.size.x / 2f && Mathf.Abs(d.y) <= trigger.size.y / 2f && Mathf.Abs(d.z) <= trigger.size.z / 2f;
					if (inside != touching.Contains((own, trigger)))
					{
						if (inside) touching.Add((own, trigger)); else touching.Remove((own, trigger));
						Tell(inside ? "OnTriggerEnter" : "OnTriggerExit", own, trigger);
					}
					if (inside) Tell("OnTriggerStay", own, trigger);
				}
			}
		}

		private static void Tell(string message, Collider own, Collider trigger)
		{
			own.gameObject.SendMessage(message, trigger);
			trigger.gameObject.SendMessage(message, own);
		}

		internal static void Clear() => touching.Clear();
	}
}
