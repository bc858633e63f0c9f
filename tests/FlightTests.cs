/*
 * Runs the whole scene in both modes for 250 frames and expects the plane near 500 m, 200 to 300 m
 * along z, at 40 to 60 m/s but not exactly 50, and upright.
 */
using UnityEngine;
using Xunit;

public class FlightTests
{
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TheExampleSceneFlies(bool classic)
	{
		PlayerLoop.Reset();
		FlightScene.Build(classic);
		Transform plane = FlightScene.Plane.transform;
		Rigidbody body = FlightScene.Plane.GetComponent<Rigidbody>();

		for (int i = 0; i < 250; i++) PlayerLoop.RunFrame();

		Assert.InRange(plane.position.y, 450f, 550f);
		Assert.InRange(plane.position.z, 200f, 300f);
		Assert.InRange(body.velocity.magnitude, 40f, 60f);
		Assert.NotEqual(50f, body.velocity.magnitude, 2);
		Assert.True((plane.rotation * Vector3.up).y > 0.9f, "the plane stays upright");
	}
}
