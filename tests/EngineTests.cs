/*
 * Checks that AlignWith, given a camera as its Target, turns its own object within one Engine.Run
 * step so that its forward matches the camera's, first after a 90° yaw and then after a 30° pitch.
 */
using UnityEngine;
using Xunit;

public class EngineTests
{
	[Fact]
	public void AlignWithTurnsToFaceAsTheCameraDoesEachFrame()
	{
		World.Reset();
		GameObject cam = new GameObject("Camera");
		AlignWith sign = new GameObject("Sign").AddComponent<AlignWith>();
		sign.Target = cam.AddComponent<Camera>();

		cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		Engine.Run(1);
		Assert.Equal(0f, (sign.transform.forward - cam.transform.forward).magnitude, 4);

		cam.transform.rotation = Quaternion.Euler(30f, 0f, 0f);
		Engine.Run(1);
		Assert.Equal(0f, (sign.transform.forward - cam.transform.forward).magnitude, 4);
	}
}
