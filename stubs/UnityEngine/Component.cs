// Stand-in for UnityEngine.Component and Behaviour: shortcuts to the GameObject, enabled flag.
namespace UnityEngine
{
	public class Component : Object
	{
		/// <summary>
		/// This is a plain settable field here, while Unity's Component.gameObject is read-only.
		/// </summary>
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string t) { return gameObject.GetComponent(t); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string m, object arg = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(m, arg, o); }
		public void SendMessage(string m, SendMessageOptions o) { gameObject.SendMessage(m, o); }
		public void BroadcastMessage(string m, object arg = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) { gameObject.BroadcastMessage(m, arg, o); }
		public void BroadcastMessage(string m, SendMessageOptions o) { gameObject.BroadcastMessage(m, o); }
		public void SendMessageUpwards(string m, object arg = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) { gameObject.SendMessageUpwards(m, arg, o); }
		public void SendMessageUpwards(string m, SendMessageOptions o) { gameObject.SendMessageUpwards(m, null, o); }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		internal override void Kill()
		{
			if (dead) return;
			// Destroying a Transform removes its whole GameObject here, while Unity refuses to
			// destroy a Transform and logs an error.
			if (this is Transform) { gameObject.Kill(); return; }
			dead = true;
			Engine.Gone(this);
			gameObject.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledField = true;
		public bool enabled
		{
			get { return enabledField; }
			set
			{
				if (enabledField == value) return;
				enabledField = value;
				Engine.Refresh(gameObject, this);
			}
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
