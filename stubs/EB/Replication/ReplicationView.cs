// Stand-in for the ReplicationView script: the View component put on networked objects.
public class ReplicationView : EB.Replication.View
{
}
