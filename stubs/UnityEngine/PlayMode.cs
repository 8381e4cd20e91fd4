// Stand-in for UnityEngine.PlayMode: how a newly played animation treats the others.
namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
}
