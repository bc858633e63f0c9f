/*
 * Tests the classic ChildWingScript and ChildWingScriptRevised. Each test builds a fuselage with
 * SceneTests.Plane and attaches surfaces through FlightScene. It then advances PlayerLoop and
 * reads the force on the body with SceneTests.Push. Input's SetAxis and PressKey drive controls,
 * gear and logging. Theories run both scripts through dynamic or reflected access to the fields
 * they share. Tests that touch global state, such as the current culture or files under
 * Assets/Resources and TestLogs, set that state up themselves.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The wing surfaces of both scripts on a fuselage, and the rules that their forces rest on.</summary>
public class WingTests
{
	// A surface at the fuselage's centre, tilted up by incidence, on a fuselage flying level at
	// speed through a sideways airflow that slips it by slip degrees; the force that it gives
	// once it has seen a frame of motion.
	private static Vector3 WingForce(bool classic, float incidence, float area, float altitude = 0f, float speed = 100f, float slip = 0f, string root = null)
	{
		Rigidbody body = SceneTests.Plane(speed, altitude: altitude);
		// The sideways part is the forward speed times tan(slip), so the air meets the surface
		// slip degrees off its heading. For example, speed 100, incidence 5 and slip 12.5 give
		// about -99.62 × 0.2217 ≈ -22.1; slip 0 gives no sideways part.
		body.GetComponent<FuselageScript>().ambientAirflow = new Vector3(-speed * MathF.Cos(incidence * Mathf.Deg2Rad) * MathF.Tan(slip * Mathf.Deg2Rad), 0f, 0f);
		object surface = FlightScene.Surface(FlightScene.Part("Wing", body.gameObject, Vector3.zero, new Vector3(-incidence, 0f, 0f)), classic, area);
		// root names a bool field such as leftSideRoot, set by reflection before the first frame.
		if (root != null) surface.GetType().GetField(root).SetValue(surface, true);
		PlayerLoop.RunFrame();
		return SceneTests.Push(body);
	}

	// A level surface of 1 m² at the fuselage's centre.
	private static dynamic LevelSurface(Rigidbody body, bool classic, string name = "Wing") =>
		FlightScene.Surface(FlightScene.Part(name, body.gameObject, Vector3.zero, Vector3.zero), classic, 1f);

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SurfacePushesItsParentUpAndBackByTheTables(bool classic)
	{
		Vector3 force = WingForce(classic, 5f, 1f);

		// Lift from the forward speed, at the table's 0.5 for 5 degrees; drag from the whole
		// speed, at 98% of the angle: 4.9 degrees, between the table's 0.02 and 0.03.
		float forward = 100f * MathF.Cos(5f * Mathf.Deg2Rad);
		// forward ≈ 99.62, so lift ≈ 0.306 × 9924 ≈ 3039 N within 30. A drag coefficient of 0.0298
		// gives about -182.5 N along z, within 2.
		Assert.Equal(0.5f * 0.5f * 1.225f * forward * forward * 1f, force.y, 30f);
		Assert.Equal(-(0.02f + 0.98f * 0.01f) * 0.5f * 1.225f * 100f * 100f * 1f, force.z, 2f);
	}

	[Theory]
	[InlineData("elevator", "Vertical", -1)]
	[InlineData("leftWing", "Horizontal", -1)]
	[InlineData("rightWing", "Horizontal", 1)]
	[InlineData("rudder", "Rudder", -1)]
	public void ControlsDeflectTheirSurfaceAndSpaceSoftensIt(string surface, string axis, int lift)
	{
		Rigidbody body = SceneTests.Plane(50f);
		ChildWingScriptRevised wing = LevelSurface(body, false);
		// surface names the bool field to switch on: elevator, leftWing, rightWing or rudder.
		typeof(ChildWingScriptRevised).GetField(surface).SetValue(wing, true);
		wing.elevatorPower = wing.aileronPower = wing.rudderPower = 2f;
		// Only aileron cases get a flap, so only they run the rotation check below. For the others
		// MovingBit stays null, which Unity's bool conversion treats as false.
		if (surface.EndsWith("Wing")) wing.MovingBit = FlightScene.Part("Flap", wing.gameObject, Vector3.zero, Vector3.zero);
		PlayerLoop.RunFrame();

		// Later readings subtract this hands-off force, so the level surface's own lift drops out
		// and only the control's share remains.
		float handsOff = SceneTests.Push(body).y;
		Input.SetAxis(axis, -1f);
		float full = SceneTests.Push(body).y - handsOff;
		// The exact local rotation the flap must take at full deflection.
		if (wing.MovingBit) Assert.Equal(Quaternion.Euler(-73.2f, 93.017f, -93.688f), wing.MovingBit.transform.localRotation);
		// Space is held with the stick still at full. It must shrink the change below 90% without
		// flipping its sign.
		Input.SetAxis("Space", 1f);
		float soft = SceneTests.Push(body).y - handsOff;

		// With axis -1, the elevator, left aileron and rudder push down while the right aileron
		// pushes up.
		Assert.Equal(lift, Math.Sign(full));
		Assert.Equal(lift, Math.Sign(soft));
		Assert.True(Math.Abs(soft) < Math.Abs(full) * 0.9f);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ControlAuthorityFadesWithSpeed(bool classic)
	{
		// The change from full down stick is divided by speed². Pure dynamic-pressure scaling
		// would then give equal values at every speed, so a smaller value at higher speed means
		// authority fades.
		float Deflection(float speed)
		{
			Rigidbody body = SceneTests.Plane(speed);
			dynamic wing = LevelSurface(body, classic);
			wing.elevator = true;
			wing.elevatorPower = 2f;
			PlayerLoop.RunFrame();
			float handsOff = SceneTests.Push(body).y;
			Input.SetAxis("Vertical", -1f);
			return (handsOff - SceneTests.Push(body).y) / (speed * speed);
		}

		Assert.InRange(Deflection(90f), 0.01f, Deflection(30f) * 0.5f);
		// For the revised script only, the control has no effect at 110 m/s, within ±0.01.
		if (!classic) Assert.InRange(Deflection(110f), -0.01f, 0.01f);
	}

	[Fact]
	public void GRetractsAndLowersTheGear()
	{
		Rigidbody body = SceneTests.Plane(50f);
		GameObject gear = FlightScene.Part("Gear", body.gameObject, Vector3.zero, Vector3.zero);
		ChildWingScriptRevised surface = FlightScene.Surface(gear, false, 0.3f);
		surface.landingGear = true;
		// The wheel is placed 0.5 m below the gear part.
		surface.MovingBit = FlightScene.Part("Wheel", gear, new Vector3(0f, -0.5f, 0f), Vector3.zero);
		PlayerLoop.RunFrame();

		Assert.NotEqual(0f, SceneTests.Push(body).magnitude);
		// With the gear down after one frame, the wheel sits 0.15 m lower than placed and the gear
		// adds force.
		Assert.Equal(-0.65f, surface.MovingBit.transform.localPosition.y, 4);
		// Each press of g toggles the gear. Retracted, it gives no force and the wheel returns to
		// -0.5.
		Input.PressKey("g");
		Assert.Equal(0f, SceneTests.Push(body).magnitude);
		Assert.Equal(-0.5f, surface.MovingBit.transform.localPosition.y, 4);
		Input.PressKey("g");
		Assert.NotEqual(0f, SceneTests.Push(body).magnitude);
		Assert.Equal(-0.65f, surface.MovingBit.transform.localPosition.y, 4);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void PTogglesTheFlightLog(bool classic)
	{
		Rigidbody body = SceneTests.Plane(50f);
		// The part's name sets the log file, TestLogs/LogTest.txt, and also appears as a line in
		// the log.
		dynamic wing = LevelSurface(body, classic, "LogTest");
		wing.printPeriod = 0.1f;
		Directory.CreateDirectory("TestLogs");
		// The old file is deleted so that only this run's records are counted.
		File.Delete("TestLogs/LogTest.txt");
		Input.SetAxis("Vertical", -1f);
		Input.SetAxis("Rudder", 1f);

		// p turns logging on for 50 frames and the second p turns it off. The next 50 frames must
		// add nothing, so the separator count stays within 8 to 11.
		Input.PressKey("p");
		for (int i = 0; i < 50; i++) PlayerLoop.RunFrame();
		Input.PressKey("p");
		for (int i = 0; i < 50; i++) PlayerLoop.RunFrame();

		string log = File.ReadAllText("TestLogs/LogTest.txt");
		Assert.InRange(Regex.Matches(log, "-----\n").Count, 8, 11);
		Assert.Contains("LogTest\n", log);
		Assert.Contains("Lift Force:", log);
		// Vertical -1 logs as pitching up and Rudder +1 as yawing right. Horizontal is left
		// untouched, so no roll line may appear.
		Assert.Contains("Pitching Up", log);
		Assert.Contains("Yawing Right", log);
		Assert.DoesNotContain("Rolling", log);
	}

	[Fact]
	public void AirflowZoneSetsTheAirflowThatSurfacesFeelUntilAnyTriggerIsLeft()
	{
		Rigidbody body = SceneTests.Plane(50f);
		// The fuselage gets its own collider so that it can meet the triggers.
		body.gameObject.AddComponent<BoxCollider>();
		FuselageScript fuselage = body.GetComponent<FuselageScript>();
		fuselage.ambientAirflow = new Vector3(0f, 0f, -1f);
		LevelSurface(body, false);
		GameObject airflow = new GameObject("Airflow");
		airflow.tag = "Airflow";
		// The zone is 100 m long, so the plane stays inside across all frames. The other box is 6
		// m long and ends 3 m from the centre.
		airflow.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 100f);
		airflow.AddComponent<AirflowAffector>().airflow = new Vector3(0f, -10f, 0f);
		GameObject other = new GameObject("Other");
		other.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 6f);
		foreach (BoxCollider box in new[] { airflow, other }.Select(o => o.GetComponent<BoxCollider>())) box.isTrigger = true;

		PlayerLoop.RunFrame();
		Assert.Equal(-10f, fuselage.airflow.y);
		float inside = SceneTests.Push(body).y;
		// Still in the airflow zone when the small one is left, at 3 m.
		PlayerLoop.RunFrame();
		PlayerLoop.RunFrame();
		// After leaving the small trigger, the fuselage's airflow returns to ambient, although the
		// plane is still inside the zone.
		Assert.Equal(new Vector3(0f, 0f, -1f), fuselage.airflow);
		Assert.True(inside > SceneTests.Push(body).y + 100f);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void LookupInterpolatesByTheStoredAnglesAndHoldsTheEnds(bool classic)
	{
		// A table whose coefficient is its angle, read where the decimal separator is a comma.
		File.WriteAllLines("Assets/Resources/Ramp.txt", Enumerable.Range(-18, 37).Select(i => $"{i * 5},{i * 5}.0"));
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The table is written with '.' decimals while the culture expects ',' decimals and uses
		// '.' for grouping. The asserts therefore check that reading the table does not follow the
		// current culture.
		CultureInfo.CurrentCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator = ",";
		CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator = ".";
		Func<float, float>[] lookups = { new ChildWingScriptRevised.Coefficient("Ramp").GetCoefficient };
		if (classic)
		{
			// Load is non-public, so it is called by reflection once for each bool value. Both the
			// lift and the drag lookups are then checked.
			PlayerLoop.Reset();
			ChildWingScript wing = new GameObject("Wing").AddComponent<ChildWingScript>();
			Func<string, object[], object> call = (name, arguments) =>
				typeof(ChildWingScript).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(wing, arguments);
			call("Load", new object[] { true, "Ramp" });
			call("Load", new object[] { false, "Ramp" });
			lookups = new Func<float, float>[]
			{
				x => (float)call("GetLiftCoefficient", new object[] { x }),
				x => (float)call("GetDragCoefficient", new object[] { x }),
			};
		}

		foreach (Func<float, float> lookup in lookups)
		{
			// 7.5 lies midway between the stored 5 and 10, so linear interpolation gives 7.5. The
			// inputs -100 and 95 lie outside the table and take its end values.
			Assert.Equal(7.5f, lookup(7.5f), 4);
			Assert.Equal(-42.5f, lookup(-42.5f), 4);
			Assert.Equal(-90f, lookup(-90f));
			Assert.Equal(-90f, lookup(-100f));
			Assert.Equal(90f, lookup(90f));
			Assert.Equal(90f, lookup(95f));
		}
		CultureInfo.CurrentCulture = culture;
	}

	[Fact]
	public void MissingTableIsLogged()
	{
		// Printed captures what the action writes to the log.
		Assert.Contains("Problem loading Coefficient", SceneTests.Printed(() => new ChildWingScriptRevised.Coefficient("Missing")));

		// A classic surface also stops pushing.
		Rigidbody body = SceneTests.Plane(50f);
		// The drag file name is changed after creation. The next frame must log the problem and
		// leave the body with no force.
		LevelSurface(body, true).DragCoefficientFileName = "Missing";
		Assert.Contains("Problem loading Missing", SceneTests.Printed(PlayerLoop.RunFrame));
		Assert.Equal(0f, SceneTests.Push(body).magnitude);
	}

	[Fact]
	public void DensityFallsWithAltitude()
	{
		float seaLevel = WingForce(false, 5f, 1f).y;

		// 3500 m halves sea-level lift. At 7000 and 9000 m lift is about zero, and at -500 m it
		// equals sea level, so density is held at both ends.
		Assert.Equal(seaLevel / 2f, WingForce(false, 5f, 1f, 3500f).y, 5f);
		Assert.Equal(0f, WingForce(false, 5f, 1f, 7000f).y, 1f);
		Assert.Equal(0f, WingForce(false, 5f, 1f, 9000f).y, 1f);
		Assert.Equal(seaLevel, WingForce(false, 5f, 1f, -500f).y, 5f);
	}

	[Fact]
	public void LiftIsHeldWithinEachScriptsLimits()
	{
		// At area 10, the unheld lift would be about 30,390 N. The revised script holds it to
		// ±4000, while the classic one holds upward lift at 7500 yet lets downward lift pass
		// -20000.
		Assert.Equal(4000f, WingForce(false, 5f, 10f).y, 1f);
		Assert.Equal(-4000f, WingForce(false, -5f, 10f).y, 1f);
		Assert.Equal(7500f, WingForce(true, 5f, 10f).y, 1f);
		Assert.True(WingForce(true, -5f, 10f).y < -20000f);
	}

	[Theory]
	[InlineData(false, 1f - 12.5f / 45f)]
	[InlineData(true, 0.5f)]
	public void RootSurfaceLosesLiftInASideslipTowardsItsSide(bool classic, float leftFactor)
	{
		float lift = WingForce(classic, 5f, 1f).y;

		// Negative slip makes the airflow's x positive. A revised left root keeps 1 - 12.5/45 ≈
		// 0.72 of its lift and a classic one keeps 0.5; a right root keeps 0.5 in both.
		Assert.Equal(leftFactor, WingForce(classic, 5f, 1f, slip: -12.5f, root: "leftSideRoot").y / lift, 2);
		Assert.Equal(0.5f, WingForce(classic, 5f, 1f, slip: 12.5f, root: "rightSideRoot").y / lift, 2);
	}
}
