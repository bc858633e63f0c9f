/*
 * Each test builds a small scene from scratch, runs a few frames and checks how one script
 * behaved. Scene objects, Time, Input and trigger contacts are all static, so every test starts
 * with PlayerLoop.Reset, either directly or through the Plane and Chase helpers. The assembly
 * attribute stops xUnit from running tests from different classes at the same time. Push turns one
 * frame's change in velocity into a force, and Printed captures what the HUD writes to the
 * console.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The fuselage, engine, zones, cameras, sky, spawner, slider and winch in small scenes.</summary>
public class SceneTests
{
	// A fuselage named "Plane", launched forward at the given speed, with gravity off so that the
	// forces under test show alone.
	public static Rigidbody Plane(float speed, float mass = 1000f, float altitude = 0f)
	{
		PlayerLoop.Reset();
		GameObject plane = new GameObject("Plane");
		plane.transform.position = new Vector3(0f, altitude, 0f);
		Rigidbody body = plane.AddComponent<Rigidbody>();
		body.mass = mass;
		body.useGravity = false;
		plane.AddComponent<FuselageScript>().initialVelocity = new Vector3(0f, 0f, speed);
		return body;
	}

	// The force on the body over one frame.
	public static Vector3 Push(Rigidbody body)
	{
		// Assumes a steady force and an unchanged step: for a mass of 1000, a gain of 0.02 m/s in
		// one 0.02 s step gives 1000 N.
		Vector3 before = body.velocity;
		PlayerLoop.RunFrame();
		return (body.velocity - before) * (body.mass / Time.fixedDeltaTime);
	}

	public static string Printed(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		// The finally block restores the real console even when the action throws.
		try { action(); } finally { Console.SetOut(console); }
		return output.ToString();
	}

	[Fact]
	public void FuselageIsLaunchedFallsAndShowsItsHud()
	{
		PlayerLoop.Reset();
		GameObject plane = new GameObject("Plane");
		plane.transform.position = new Vector3(0f, 500f, 0f);
		Rigidbody body = plane.AddComponent<Rigidbody>();
		body.mass = 2f;
		plane.AddComponent<FuselageScript>().initialVelocity = new Vector3(0f, 0f, 50f);
		WheelCollider wheel = FlightScene.Part("Wheel", plane, Vector3.zero, Vector3.zero).AddComponent<WheelCollider>();

		for (int i = 0; i < 5; i++) PlayerLoop.RunFrame();

		Assert.Equal(0.000001f, wheel.motorTorque);
		Assert.Equal(50f, body.velocity.z, 3);
		Assert.Equal(-9.81f * 0.1f, body.velocity.y, 3);
		Assert.True(plane.transform.position.y < 500f);
		// The HUD shows the values of the last FixedUpdate, four frames of falling.
		string[] hud = Printed(() => plane.SendMessage("OnGUI")).Split('\n', StringSplitOptions.RemoveEmptyEntries);
		// RunFrame calls FixedUpdate before Physics.Simulate, so the fifth frame's FixedUpdate saw
		// only four steps, a vertical speed of -0.7848 m/s and a height near 499.96, which the HUD
		// is expected to print as 499; Box lines come out bare and Label lines indented by two
		// spaces.
		Assert.Equal(new[] { "Measurements", "  50", "  499" }, hud.Take(3));
		// The angle of attack in degrees is atan2(0.7848, 50), about 0.90.
		Assert.Equal(Mathf.Atan2(9.81f * 0.08f, 50f) * Mathf.Rad2Deg, float.Parse(hud[3]), 3);
		Assert.Equal(0f, float.Parse(hud[4]), 3);
	}

	[Fact]
	public void EngineThrustIsAnAccelerationAlongItsForwardAndRollsTheBody()
	{
		Rigidbody body = Plane(0f, 10f);
		Engine engine = FlightScene.Part("Engine", body.gameObject, Vector3.zero, new Vector3(0f, 90f, 0f)).AddComponent<Engine>();
		engine.EnginePower = 5f;
		engine.EngineTorque = 2f;
		engine.parentRB = body;

		PlayerLoop.RunFrame();

		// A gain of 0.1 m/s in one step on a 10 kg body means EnginePower is applied as 5 m/s²
		// whatever the mass.
		Assert.Equal(5f * 0.02f, body.velocity.x, 4);
		Assert.Equal(0f, body.velocity.z, 4);
		// Turned about the engine's forward (world x) by 2 rad/s² over one step.
		Assert.Equal(2f * 0.02f * 0.02f, (body.transform.rotation * Vector3.up).z, 5);
	}

	[Fact]
	public void UpdraftPushesOnlyThePlaneEachStepInside()
	{
		Rigidbody plane = Plane(0f, 2f);
		// Simulate checks only bodies that carry a Collider, so both bodies get one; all three
		// objects sit at the origin, inside the zone's 1 m box.
		plane.gameObject.AddComponent<BoxCollider>();
		Rigidbody other = new GameObject("Other").AddComponent<Rigidbody>();
		other.useGravity = false;
		other.gameObject.AddComponent<BoxCollider>();
		GameObject zone = new GameObject("Updraft");
		zone.AddComponent<BoxCollider>().isTrigger = true;
		zone.AddComponent<Pusher>().power = 20f;

		for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();

		// Simulate integrates before it sends trigger messages, so a force added from a message
		// reaches velocity one frame later: of three frames, two count, and 2 × 20 N / 2 kg × 0.02
		// s = 0.4 m/s.
		Assert.Equal(2 * 20f / 2f * 0.02f, plane.velocity.y, 4);
		// Other has a collider, sits in the same box and has gravity off, so a zero velocity shows
		// the pusher left it alone.
		Assert.Equal(0f, other.velocity.y);
	}

	[Fact]
	public void CFlipsTheActiveCamera()
	{
		PlayerLoop.Reset();
		ActiveCameraController cameras = new GameObject("Cameras").AddComponent<ActiveCameraController>();
		cameras.cam1 = new GameObject("One").AddComponent<Camera>();
		cameras.cam2 = new GameObject("Two").AddComponent<Camera>();

		PlayerLoop.RunFrame();
		Assert.True(cameras.cam1.enabled && !cameras.cam2.enabled);
		// The stub's GetKeyDown(KeyCode.C) looks for "c", and a press lasts one frame, so the
		// cameras flip once.
		Input.PressKey("c");
		PlayerLoop.RunFrame();
		Assert.True(!cameras.cam1.enabled && cameras.cam2.enabled);
	}

	private static CameraControllerChase Chase(Vector3 velocity)
	{
		PlayerLoop.Reset();
		Rigidbody target = new GameObject("Target").AddComponent<Rigidbody>();
		target.useGravity = false;
		target.velocity = velocity;
		CameraControllerChase chase = new GameObject("Camera").AddComponent<CameraControllerChase>();
		chase.LookAt = target.transform;
		chase.LookAtRB = target;
		return chase;
	}

	[Fact]
	public void ChaseCameraOrbitsBehindItsTargetLookingAtIt()
	{
		CameraControllerChase chase = Chase(new Vector3(0f, 0f, 10f));
		Input.SetAxis("Mouse X", 90f);

		PlayerLoop.RunFrame();

		// Turned 90 degrees round, 10 m off, and 0.08 s of the target's velocity further back.
		Vector3 position = chase.transform.position - chase.LookAt.position;
		Assert.Equal(-10f, position.x, 3);
		Assert.Equal(-0.8f, position.z, 3);
		Vector3 forward = chase.transform.forward;
		Assert.Equal((-position).normalized.x, forward.x, 3);
		Assert.Equal((-position).normalized.z, forward.z, 3);
	}

	[Theory]
	[InlineData(-20f, 70f)]
	[InlineData(20f, -70f)]
	public void ChaseCameraPitchStopsAtSeventyDegrees(float mouseY, float pitch)
	{
		CameraControllerChase chase = Chase(Vector3.zero);
		// The axis stays held for all 20 frames, so the pitch reaches its stop: a negative Mouse Y
		// ends 70° up and a positive one 70° down.
		Input.SetAxis("Mouse Y", mouseY);

		for (int i = 0; i < 20; i++) PlayerLoop.RunFrame();

		// For example, 10 × sin 70° ≈ 9.397 m above the target, which stays still at the origin.
		Assert.Equal(10f * MathF.Sin(pitch * Mathf.Deg2Rad), chase.transform.position.y, 3);
		Assert.Equal(10f, chase.transform.position.magnitude, 3);
	}

	[Fact]
	public void SkyFollowsAndTurnsWithItsPlayerOnly()
	{
		PlayerLoop.Reset();
		SCS sky = new GameObject("Sky").AddComponent<SCS>();
		sky.Player = new GameObject("Player").transform;
		sky.Player.position = new Vector3(1f, 2f, 3f);
		sky.CloudsSpeed = 10f;
		SCS idle = new GameObject("Idle").AddComponent<SCS>();
		idle.CloudsSpeed = 10f;

		PlayerLoop.RunFrame();

		Assert.Equal(3f, sky.transform.position.z);
		// CloudsSpeed 10 over one 0.02 s step is a 0.2° turn about y, which moves the forward
		// axis's x from 0 to sin 0.2°.
		Assert.Equal(MathF.Sin(0.2f * Mathf.Deg2Rad), sky.transform.forward.x, 5);
		Assert.Equal(0f, idle.transform.forward.x);
		Assert.Equal(0f, idle.transform.position.z);
	}

	[Fact]
	public void SpawnerCopiesItsEntityEachFrameWithAnImpulse()
	{
		PlayerLoop.Reset();
		GameObject debris = new GameObject("Debris");
		debris.AddComponent<Rigidbody>().useGravity = false;
		Spawner spawner = new GameObject("Spawner").AddComponent<Spawner>();
		spawner.transform.position = new Vector3(5f, 5f, 5f);
		spawner.entity = debris;

		for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();

		GameObject[] clones = PlayerLoop.Objects.Where(o => o.name == "Debris(Clone)").ToArray();
		Assert.Equal(3, clones.Length);
		Assert.Equal(5f, clones.Last().transform.position.x);
		// An impulse changes velocity at once in the stub's Rigidbody, so even a copy made in the
		// last frame already moves.
		Assert.True(clones.Last().GetComponent<Rigidbody>().velocity.magnitude > 0f);
	}

	[Fact]
	public void SliderSetsTimeScaleAndPhysicsStep()
	{
		PlayerLoop.Reset();
		Slider slider = new GameObject("Slider").AddComponent<Slider>();
		UIDebug ui = slider.gameObject.AddComponent<UIDebug>();
		ui.timeSlider = slider;
		ui.initialTimeScale = 0.5f;

		PlayerLoop.RunFrame();
		Assert.Equal(0.5f, Time.timeScale);
		// 0.5 × 0.02 gives 0.01 s; PlayerLoop.Reset sets the step back to 0.02 for later tests.
		Assert.Equal(0.01f, Time.fixedDeltaTime);
		slider.value = 2f;
		// The slider's setter calls its listeners straight away, so no frame is needed: 2 × 0.02
		// gives 0.04 s.
		Assert.Equal(2f, Time.timeScale);
		Assert.Equal(0.04f, Time.fixedDeltaTime);
	}

	[Fact]
	public void WinchPullsWhileFireIsHeldThenLetsGoForGood()
	{
		PlayerLoop.Reset();
		Rigidbody crate = new GameObject("Crate").AddComponent<Rigidbody>();
		crate.mass = 10f;
		crate.useGravity = false;
		GameObject winch = new GameObject("Winch");
		winch.transform.position = new Vector3(0f, 10f, 0f);
		LineRenderer line = winch.AddComponent<LineRenderer>();
		WinchScript script = winch.AddComponent<WinchScript>();
		script.winchForce = 50;
		script.targetTransform = crate.transform;
		script.targetRigidBody = crate;

		PlayerLoop.RunFrame();
		Assert.Equal(10f, line.GetPosition(0).y);
		Assert.Equal(0f, line.GetPosition(1).y);
		Input.SetAxis("Fire1", 1f);
		PlayerLoop.RunFrame();
		// After one frame with Fire1 held, the expected speed is 2 × 50 / 10 × 0.02 = 0.2 m/s
		// upward.
		Assert.Equal(2 * 50f / 10f * 0.02f, crate.velocity.y, 4);
		Input.SetAxis("Fire1", 0f);
		PlayerLoop.RunFrame();
		PlayerLoop.RunFrame();
		Assert.False(line.enabled);
		float released = crate.velocity.y;
		Input.SetAxis("Fire1", 1f);
		PlayerLoop.RunFrame();
		// The crate has gravity off, so an unchanged velocity shows the winch no longer pulls,
		// even with Fire1 held again.
		Assert.Equal(released, crate.velocity.y);
	}
}
