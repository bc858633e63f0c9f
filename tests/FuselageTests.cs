using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FuselageTests
{
	[Fact]
	public void LaunchImpulseSetsSpeedAndGravityPullsDown()
	{
		PlayerLoop.Reset();
		GameObject plane = new GameObject("Plane");
		plane.transform.position = new Vector3(0f, 500f, 0f);
		Rigidbody body = plane.AddComponent<Rigidbody>();
		body.mass = 2f;
		plane.AddComponent<FuselageScript>().initialVelocity = new Vector3(0f, 0f, 100f);

		for (int i = 0; i < 5; i++) PlayerLoop.RunFrame();

		Assert.Equal(50f, body.velocity.z, 3);
		Assert.Equal(-9.81f * 0.1f, body.velocity.y, 3);
		Assert.Equal(50f * 0.1f, plane.transform.position.z, 3);
		Assert.True(plane.transform.position.y < 500f);
	}
}
