// Stand-in for UnityEngine.GameObject: components, activation, messages, lookup by name and tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool prefab, inScene;
		bool _active = true;
		public string tag = "Untagged";
		public int layer;
		public Transform transform;
		public GameObject gameObject { get { return this; } }

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			prefab = asset;
			transform = new Transform();
			Attach(transform);
		}
		public GameObject(string name) : this(name, true) { Enter(); }
		public GameObject(string name, params Type[] types) : this(name)
		{
			foreach (Type t in types) AddComponent(t);
		}

		// A prefab made here joins the scene (a clone or a new object).
		internal void Enter()
		{
			prefab = false;
			Engine.Refresh(this);
		}
		internal bool InScene { get { return !transform.root.gameObject.prefab; } }

		public bool activeSelf { get { return _active; } internal set { _active = value; } }
		public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool v)
		{
			if (_active == v) return;
			_active = v;
			Engine.Refresh(this);
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}
		public Component AddComponent(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t, true);
			FillSerialized(c, 0);
			Attach(c);
			Engine.Refresh(this, c);
			return c;
		}
		// As Unity's serializer does: a serialized array (of a type it serializes), list or [Serializable] class field (or array element) is never null.
		static void FillSerialized(object o, int depth)
		{
			if (depth > 6) return;
			foreach (System.Reflection.FieldInfo f in o.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
			{
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
				Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
				bool custom = t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && (t.GetConstructor(Type.EmptyTypes) != null || t.Assembly != typeof(string).Assembly)
					&& (!t.IsGenericType || t.GetGenericTypeDefinition() == typeof(List<>));
				object v = f.GetValue(o);
				if (f.FieldType.IsArray && (custom || !t.IsClass || t == typeof(string) || typeof(Object).IsAssignableFrom(t)))
				{
					if (v == null) f.SetValue(o, v = Array.CreateInstance(t, 0));
					Array a = (Array)v;
					for (int i = 0; custom && i < a.Length; i++)
					{
						if (a.GetValue(i) == null) a.SetValue(New(t), i);
						FillSerialized(a.GetValue(i), depth + 1);
					}
				}
				else if (custom)
				{
					if (v == null) f.SetValue(o, v = New(t));
					FillSerialized(v, depth + 1);
				}
			}
		}
		// Unity makes a class without a parameterless constructor without running one.
		static object New(Type t)
		{
			return t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (!c.dead && c is T) return (T)(object)c;
			return default(T);
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (!c.dead && c.GetType().Name == type) return c;
			return null;
		}
		public T[] GetComponents<T>() { return components.FindAll(c => !c.dead && c is T).ConvertAll(c => (T)(object)c).ToArray(); }

		void Collect<T>(bool inactive, List<T> l, bool first)
		{
			if (!inactive && !activeInHierarchy) return;
			foreach (Component c in components)
				if (!c.dead && c is T)
				{
					l.Add((T)(object)c);
					if (first) return;
				}
			foreach (Transform ch in transform.children)
			{
				ch.gameObject.Collect(inactive, l, first);
				if (first && l.Count > 0) return;
			}
		}
		public T GetComponentInChildren<T>()
		{
			List<T> l = new List<T>();
			Collect(false, l, true);
			return l.Count > 0 ? l[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> l = new List<T>();
			Collect(includeInactive, l, false);
			return l.ToArray();
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SendMessage(string m, object arg = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
		{
			if (!Engine.Send(this, m, arg) && o == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + m + " has no receiver!");
		}
		public void SendMessage(string m, SendMessageOptions o) { SendMessage(m, null, o); }
		public void BroadcastMessage(string m, object arg = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
		{
			if (!Broadcast(m, arg) && o == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + m + " has no receiver!");
		}
		public void BroadcastMessage(string m, SendMessageOptions o) { BroadcastMessage(m, null, o); }
		bool Broadcast(string m, object arg)
		{
			if (!activeInHierarchy) return false;
			bool r = Engine.Send(this, m, arg);
			foreach (Transform c in transform.children.ToArray()) r |= c.gameObject.Broadcast(m, arg);
			return r;
		}
		public void SendMessageUpwards(string m, object arg = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
		{
			bool r = false;
			for (Transform p = transform; p != null; p = p.parent) r |= Engine.Send(p.gameObject, m, arg);
			if (!r && o == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessageUpwards " + m + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] p = name.TrimStart('/').Split(new char[] { '/' }, 2);
				foreach (GameObject g in Engine.scene)
					if (g.transform.parent == null && g.name == p[0] && g.activeInHierarchy)
					{
						if (p.Length == 1) return g;
						Transform t = g.transform.Find(p[1]);
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			foreach (GameObject g in Engine.scene) if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}

		internal override void Kill()
		{
			if (dead) return;
			foreach (Transform c in transform.children.ToArray()) c.gameObject.Kill();
			foreach (Component c in components.ToArray()) if (c != transform) c.Kill();
			dead = transform.dead = true;
			if (transform.parent != null) transform.parent.children.Remove(transform);
			Engine.scene.Remove(this);
		}
	}
}
