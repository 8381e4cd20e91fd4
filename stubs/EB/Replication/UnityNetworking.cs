// Stand-in for Unity's networking names used with EB Replication: the RPC attribute, RPC modes, state sync modes, NetworkView.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute { }

	public enum RPCMode { Server, Others, All, AllBuffered }

	public enum NetworkStateSynchronization { Off, ReliableDeltaCompressed, Unreliable }

	public class NetworkView : Behaviour
	{
		public Component observed;
		// A local game: every view belongs to this machine.
		public bool isMine = true;
	}
}
