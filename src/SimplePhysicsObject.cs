/*
 * Creates a Farseer body for this game object in Awake and lets the physics simulation drive its
 * transform. The body is a rectangle or a circle sized from size, optionally scaled by the
 * transform, and is added to the shared FSWorldComponent world with the inspector's mass, type,
 * friction and restitution. Every LateUpdate copies the body's position and rotation back onto the
 * transform. The body's UserData points back to the game object, and OnDestroy removes the body
 * from the world while that world still reports itself valid.
 */
using UnityEngine;
using FarseerPhysics.Dynamics;

public class SimplePhysicsObject : MonoBehaviour {
	public enum ShapeType
	{
		kBox, kCircle
	}

	public ShapeType _eShapeType 	= ShapeType.kBox;
	
	public Vector2 	size;
	public bool 	modulateByTransformScale;

	public float 	mass 			= 1.0f;
	public float 	restitution 	= 0.0f;
	public float 	friction;
	public BodyType bodyType 		= BodyType.Dynamic;
	public bool 	_killAtFloor 	= true;
	private Body	_body;

	public float RenderZ {
		get;set;
	}
	
	// -------------------------------------------------------------------------
	void Awake()
	{
		// Scaling happens once, in Awake, so later scale changes do not resize the body; a box of
		// size (2,1) under local scale (3,2) becomes 6 by 2.
		if (modulateByTransformScale)
		{
			size.x *= transform.localScale.x;
			size.y *= transform.localScale.y;
		}
		
		switch (_eShapeType)
		{
		case ShapeType.kBox:
			_body = FarseerPhysics.Factories.BodyFactory.CreateRectangle(FSWorldComponent.PhysicsWorld, size.x, size.y, 1.0f);
			break;
		case ShapeType.kCircle:
			// For circles only size.x is used, as the radius; size.y is ignored.
			_body = FarseerPhysics.Factories.BodyFactory.CreateCircle(FSWorldComponent.PhysicsWorld, size.x, 1.0f);
			break;
		}
		// Mass is assigned after creation, replacing whatever mass the factory derived from the
		// density of 1 passed above.
		_body.Mass = mass;

		_body.BodyType 	= bodyType;
		_body.Position 	= FSHelper.Vector3ToFVector2(transform.position);
		_body.Rotation 	= transform.eulerAngles.z * Mathf.Deg2Rad;
		_body.Friction 	= friction;
		_body.Restitution = restitution;
		
		// With _killAtFloor set, an ObjectKiller component is attached to the same object.
		if (_killAtFloor)
		{
			gameObject.AddComponent<ObjectKiller>();
		}
		
		_body.UserData = gameObject;
	}
	
	void OnDestroy()
	{
		// Removal is skipped when the world component is not valid, and _body is cleared so a
		// repeated call does nothing.
		if (_body != null && FSWorldComponent.IsValid)
		{
			FSWorldComponent.PhysicsWorld.RemoveBody(_body);
			_body = null;
		}
	}

	// -------------------------------------------------------------------------
	void LateUpdate()
	{
		if (_body != null)
		{
			// The body is in metres on a 2D plane with no depth, so x and y come from the body
			// while z comes from RenderZ.
			Vector3 pos 	= transform.position;
			pos.x 			= _body.Position.X;
			pos.y 			= _body.Position.Y;
			pos.z 			= RenderZ;

			// Only the z angle follows the body; the x and y Euler angles of the current rotation
			// are kept.
			Vector3 euler 	= transform.rotation.eulerAngles;
			euler.z 		= _body.Rotation * Mathf.Rad2Deg;
			
			transform.position 	= pos;
			transform.rotation 	= Quaternion.Euler(euler);
		}
	}

	// -------------------------------------------------------------------------
	void SetZ(float z)
	{
		this.RenderZ 	= z;
	}


	// -------------------------------------------------------------------------
	public Body PhysicsBody { 
		get { return _body; }
	}
}
