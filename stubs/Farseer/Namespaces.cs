// Stand-in for Farseer namespaces that the game imports without using anything in them (a namespace needs a type).
namespace FarseerPhysics.Dynamics.Joints
{
	public abstract class Joint { }
}

namespace FarseerPhysics.SpriteBatchExtension
{
	public static class SpriteBatchExtensions { }
}
