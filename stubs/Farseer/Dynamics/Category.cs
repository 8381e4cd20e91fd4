// Stand-in for Farseer's collision Category flags, BodyType and the event delegates.
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
	[System.Flags]
	public enum Category
	{
		None = 0,
		Cat1 = 1, Cat2 = 2, Cat3 = 4, Cat5 = 16, Cat6 = 32, Cat7 = 64, Cat9 = 256, Cat10 = 512,
		/// <summary>
		/// Farseer defines Cat1 to Cat31 and All, and no Terrain.
		/// </summary>
		Terrain = Cat2
	}

	public enum BodyType { Static, Kinematic, Dynamic }

	public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);
	public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);
	public delegate float RayCastCallback(Fixture fixture, FVector2 point, FVector2 normal, float fraction);
}
