// Stand-in for EB Replication's ViewId: the instantiating player (p) and a running number (n).
namespace EB.Replication
{
	public struct ViewId : ISerializable
	{
		public uint p, n;
		public ViewId(uint p, uint n) { this.p = p; this.n = n; }
		public void Serialize(BitStream bs) { bs.Serialize(ref p); bs.Serialize(ref n); }
		public override string ToString() { return p + ":" + n; }
	}
}
