// Stand-in for EB Replication's View: a networked object's identity; RPCs call the named method on its GameObject's scripts.
using UnityEngine;

namespace EB.Replication
{
	public class View : MonoBehaviour
	{
		public ViewId viewId;
		public uint instantiatorId, ownerId;
		public Component observed;
		public NetworkStateSynchronization stateSynchronization;
		public NetworkMigrationSynchronization migrationSynchronization;

		public bool isMine { get { return true; } }
		public Sparx.Player ownerPlayer { get { Sparx.Game g = Sparx.Hub.Instance.GameManager.Game; return g != null ? g.GetPlayer(ownerId) : null; } }

		protected void Awake()
		{
			instantiatorId = ownerId = Manager.Instantiator;
			viewId = new ViewId(instantiatorId, ++Manager.views);
		}

		public void RPC(string method, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.Others) return;
			foreach (MonoBehaviour b in GetComponents<MonoBehaviour>()) Manager.Call(b, method, args);
		}
	}
}
