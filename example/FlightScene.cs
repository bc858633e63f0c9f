/*
 * Builds a flight scene from GameObjects, then drives it frame by frame from command-line words
 * and prints what it shows. Build must run first: it fills the static Plane and TimeSlider that
 * Main reads, and each object joins PlayerLoop.Objects through the GameObject constructor, which
 * is how RunFrame and Physics.Simulate find it. In Main, a whole number runs that many frames and
 * prints the HUD once per scene second. A "slider=v" word moves the time slider, a "name=v" word
 * holds an input axis, and any other word presses a key for one frame. At the end it prints each
 * built object, the count of spawned copies and the time scale.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the flight scene in code, as a designer would in the editor, and plays it on the input
/// given on the command line.
/// </summary>
public static class FlightScene
{
	public static GameObject Plane;
	public static Slider TimeSlider;

	public static void Main(string[] args)
	{
		// Only the first word can pick the classic surfaces, and it is then dropped: "classic 100"
		// gives classic true and input {"100"}, while "100 classic" runs 100 frames and then
		// presses a key named classic.
		bool classic = args.FirstOrDefault() == "classic";
		// With no words left, the scene runs 500 frames, which is 10 s of scene time at a 0.02 s
		// step.
		string[] input = args.Skip(classic ? 1 : 0).DefaultIfEmpty("500").ToArray();
		Build(classic);
		// The scene starts before any input is read.
		PlayerLoop.RunFrame();
		float nextHud = 1f;
		foreach (string word in input)
		{
			// A word is tried as a frame count before the split is used, so "slider=2" and
			// "name=0.5" fall through to the branches below, while a word with two '=' signs
			// splits into three parts and is pressed as a key.
			string[] pair = word.Split('=');
			if (int.TryParse(word, out int frames))
			{
				for (int i = 0; i < frames; i++)
				{
					PlayerLoop.RunFrame();
					// Time.time is a running sum of float steps and can land a hair below a whole
					// second, so the tolerance keeps the printout on that frame rather than the
					// next.
					if (Time.time < nextHud - 0.0001f) continue;
					Console.WriteLine($"-- HUD at {Time.time:F1} s: speed, altitude, angle of attack, sideslip");
					Plane.SendMessage("OnGUI");
					nextHud += 1f;
				}
			}
			else if (pair.Length == 2 && pair[0] == "slider") TimeSlider.value = float.Parse(pair[1]);
			else if (pair.Length == 2) Input.SetAxis(pair[0], float.Parse(pair[1]));
			else Input.PressKey(word);
		}
		foreach (GameObject o in PlayerLoop.Objects.Where(o => !o.name.EndsWith("(Clone)")))
		{
			Camera camera = o.GetComponent<Camera>();
			LineRenderer line = o.GetComponent<LineRenderer>();
			Console.WriteLine($"{o.name} {o.transform.position}" + (camera ? $" camera enabled: {camera.enabled}" : "") + (line ? $" line enabled: {line.enabled}" : ""));
		}
		Console.WriteLine($"Debris(Clone) x {PlayerLoop.Objects.Count(o => o.name.EndsWith("(Clone)"))}");
		Console.WriteLine($"Time.timeScale {Time.timeScale}");
	}

	/// <summary>
	/// The plane with its surfaces, engine, gear and winch; the cameras, sky, spawner, airflow
	/// and updraft zones and the time-scale slider. With classic the surfaces are ChildWingScript.
	/// </summary>
	public static void Build(bool classic)
	{
		Plane = new GameObject("Plane");
		Plane.transform.position = new Vector3(0f, 500f, 0f);
		Rigidbody body = Plane.AddComponent<Rigidbody>();
		body.mass = 500f;
		body.inertiaTensor = new Vector3(1000f, 1500f, 800f);
		// Physics.Simulate skips bodies that have no Collider, so without this box the plane would
		// never enter the airflow or updraft zones.
		Plane.AddComponent<BoxCollider>().size = new Vector3(8f, 2f, 8f);
		Plane.AddComponent<FuselageScript>().initialVelocity = new Vector3(0f, 0f, 50f);

		GameObject crate = new GameObject("Crate");
		crate.transform.position = new Vector3(0f, 480f, 0f);
		Rigidbody crateBody = crate.AddComponent<Rigidbody>();
		crateBody.mass = 50f;
		crateBody.useGravity = false;
		crateBody.velocity = new Vector3(0f, 0f, 50f);
		Plane.AddComponent<LineRenderer>();
		WinchScript winch = Plane.AddComponent<WinchScript>();
		winch.winchForce = 500;
		winch.targetTransform = crate.transform;
		winch.targetRigidBody = crateBody;

		// Surface returns dynamic, so the fields set below are bound at run time against whichever
		// wing script was added; a field that one script lacks fails only on that path, with a
		// RuntimeBinderException.
		dynamic left = Surface(Part("LeftWing", Plane, new Vector3(-3f, 0f, 0f), new Vector3(-4.3f, 0f, 0f)), classic, 4f);
		left.leftWing = left.leftSideRoot = true;
		left.aileronPower = 1f;
		left.MovingBit = Part("Flap", left.gameObject, new Vector3(-0.5f, 0f, -1f), Vector3.zero);
		dynamic right = Surface(Part("RightWing", Plane, new Vector3(3f, 0f, 0f), new Vector3(-4.3f, 0f, 0f)), classic, 4f);
		right.rightWing = right.rightSideRoot = true;
		right.aileronPower = 1f;
		dynamic elevator = Surface(Part("Elevator", Plane, new Vector3(0f, 0f, -5f), Vector3.zero), classic, 1.5f);
		elevator.elevator = true;
		elevator.elevatorPower = 2f;
		dynamic rudder = Surface(Part("Rudder", Plane, new Vector3(0f, 1f, -5f), new Vector3(0f, 0f, 90f)), classic, 1f);
		rudder.rudder = true;
		rudder.rudderPower = 2f;

		GameObject gear = Part("Gear", Plane, new Vector3(0f, -1f, 0.5f), Vector3.zero);
		gear.AddComponent<GearController>();
		GameObject wheel = Part("Wheel", gear, new Vector3(0f, -0.5f, 0f), Vector3.zero);
		wheel.AddComponent<WheelCollider>();
		if (!classic)
		{
			dynamic gearSurface = Surface(gear, false, 0.3f);
			gearSurface.landingGear = true;
			gearSurface.MovingBit = wheel;
		}

		Engine engine = Part("Engine", Plane, new Vector3(0f, 0f, 2f), Vector3.zero).AddComponent<Engine>();
		engine.EnginePower = 0.8f;
		engine.parentRB = body;

		Camera chase = new GameObject("ChaseCamera").AddComponent<Camera>();
		CameraControllerChase controller = chase.gameObject.AddComponent<CameraControllerChase>();
		controller.LookAt = Plane.transform;
		controller.LookAtRB = body;
		Camera still = new GameObject("StillCamera").AddComponent<Camera>();
		still.transform.position = new Vector3(50f, 520f, 200f);
		ActiveCameraController cameras = chase.gameObject.AddComponent<ActiveCameraController>();
		cameras.cam1 = chase;
		cameras.cam2 = still;

		SCS sky = new GameObject("Sky").AddComponent<SCS>();
		sky.Player = Plane.transform;
		sky.CloudsSpeed = 2f;

		GameObject debris = new GameObject("Debris");
		debris.transform.position = new Vector3(0f, 0f, 300f);
		debris.AddComponent<Rigidbody>();
		GameObject spawner = new GameObject("Spawner");
		spawner.transform.position = debris.transform.position;
		spawner.AddComponent<Spawner>().entity = debris;

		// At about 50 m/s along z from z 0, the plane reaches the airflow box (z 120 to 180) near
		// 2.4 s and the updraft box (z 270 to 330) near 5.4 s; both boxes span y 400 to 600 and x
		// -50 to 50.
		GameObject airflow = Zone("AirflowZone", 150f);
		airflow.tag = "Airflow";
		airflow.AddComponent<AirflowAffector>().airflow = new Vector3(0f, -2f, 0f);
		Zone("Updraft", 300f).AddComponent<Pusher>().power = 1500f;

		TimeSlider = new GameObject("TimeSlider").AddComponent<Slider>();
		UIDebug ui = TimeSlider.gameObject.AddComponent<UIDebug>();
		ui.timeSlider = TimeSlider;
		ui.initialTimeScale = 1f;
	}

	public static GameObject Part(string name, GameObject parent, Vector3 localPosition, Vector3 localAngles)
	{
		GameObject part = new GameObject(name);
		// SetParent keeps the world pose, and the new object still sits at the origin, so the
		// local pose must be set afterwards; set before, it would be read as a world pose and
		// converted.
		part.transform.SetParent(parent.transform);
		part.transform.localPosition = localPosition;
		part.transform.localRotation = Quaternion.Euler(localAngles);
		return part;
	}

	/// <summary>A wing script on the part, pushing its parent's rigidbody, logging under the part's name.</summary>
	public static dynamic Surface(GameObject part, bool classic, float area)
	{
		dynamic wing = part.AddComponent(classic ? typeof(ChildWingScript) : typeof(ChildWingScriptRevised));
		wing.wingSurface = area;
		// The part must have a parent that carries a Rigidbody; a part with no parent throws a
		// NullReferenceException here.
		wing.parentRB = part.transform.parent.GetComponent<Rigidbody>();
		wing.LiftCoefficientFileName = "LiftCoefficient";
		wing.DragCoefficientFileName = "DragCoefficient";
		wing.LogFileName = part.name;
		// Space softens the deflection: the revised script multiplies by this, the classic divides.
		wing.subtleModePower = classic ? 2f : 0.5f;
		return wing;
	}

	private static GameObject Zone(string name, float z)
	{
		GameObject zone = new GameObject(name);
		zone.transform.position = new Vector3(0f, 500f, z);
		BoxCollider box = zone.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(100f, 200f, 60f);
		return zone;
	}
}
