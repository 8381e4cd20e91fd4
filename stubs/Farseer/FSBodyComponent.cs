// Stand-in for the Farseer Unity bridge's FSBodyComponent: a static body at the object's place that the object follows.
using FarseerPhysics.Dynamics;
using UnityEngine;

public class FSBodyComponent : MonoBehaviour
{
	public Body PhysicsBody;

	void Awake()
	{
		PhysicsBody = new Body(FSWorldComponent.PhysicsWorld);
		PhysicsBody.Position = transform.position.Vector3ToFVector2();
		PhysicsBody.UserData = gameObject;
	}

	void Update()
	{
		transform.position = new Vector3(PhysicsBody.Position.X, PhysicsBody.Position.Y, transform.position.z);
	}
}
