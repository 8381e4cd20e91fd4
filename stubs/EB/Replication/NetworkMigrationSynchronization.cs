// Stand-in for EB Replication's NetworkMigrationSynchronization: how a view's state moves to a new host.
namespace EB.Replication
{
	public enum NetworkMigrationSynchronization { None, Reliable, ReliableDeltaCompressed, Server, InstantiationOnly }
}
