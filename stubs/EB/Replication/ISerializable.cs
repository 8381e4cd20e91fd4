// Stand-in for EB Replication's ISerializable: a value that writes itself to and reads itself from a BitStream.
namespace EB.Replication
{
	public interface ISerializable
	{
		void Serialize(BitStream bs);
	}
}
