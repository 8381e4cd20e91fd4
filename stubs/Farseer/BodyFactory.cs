// Stand-in for Farseer's BodyFactory: a body with one rectangle, circle or ellipse fixture.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Factories
{
	public static class BodyFactory
	{
		public static Body CreateRectangle(World world, float width, float height, float density)
		{
			return Create(world, new PolygonShape(PolygonTools.CreateRectangle(width * 0.5f, height * 0.5f), density));
		}

		public static Body CreateCircle(World world, float radius, float density)
		{
			return Create(world, new CircleShape(radius, density));
		}

		public static Body CreateEllipse(World world, float xRadius, float yRadius, int edges, float density)
		{
			return Create(world, new PolygonShape(PolygonTools.CreateEllipse(xRadius, yRadius, edges), density));
		}

		static Body Create(World world, Shape shape)
		{
			Body body = new Body(world);
			body.CreateFixture(shape);
			return body;
		}
	}
}
