// Stand-in for EB Replication's ViewId: the instantiating player (p) and a running number (n).
namespace EB.Replication
{
	public struct ViewId
	{
		public uint p, n;
		public ViewId(uint p, uint n) { this.p = p; this.n = n; }
	}
}
