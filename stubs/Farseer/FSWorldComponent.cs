// Stand-in for the Farseer Unity bridge's FSWorldComponent: owns the physics world and steps it each fixed update.
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using UnityEngine;

public class FSWorldComponent : MonoBehaviour
{
	public static World PhysicsWorld;
	public bool Paused;

	public static bool IsValid { get { return PhysicsWorld != null; } }

	void Awake()
	{
		PhysicsWorld = new World(new FVector2(0f, -9.82f));
	}

	void FixedUpdate()
	{
		if (!Paused && IsValid) PhysicsWorld.Step(Time.fixedDeltaTime);
	}

	// The world is emptied of its bodies; removing one later is harmless.
	public static void Destroy()
	{
		foreach (Body b in PhysicsWorld.BodyList.ToArray()) PhysicsWorld.RemoveBody(b);
	}
}
