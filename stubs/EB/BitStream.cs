// Stand-in for EB's BitStream: the stream a view's state goes to other machines through. A local game has no other machine, so no stream is ever made; these are the members the views' OnSerializeView use.
namespace EB
{
	public class BitStream
	{
		BitStream() { }

		public bool isReading { get { return false; } }
		public bool isWriting { get { return true; } }
		public bool DataAvailable { get { return false; } }

		public void Serialize<T>(ref T v) { }
		public void SerializeFixed16(ref float v, int fracBits) { }
		public void SerializeFixed8(ref float v, int fracBits) { }
	}
}
