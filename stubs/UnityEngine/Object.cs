// Stand-in for UnityEngine.Object: name, destroy (null when destroyed), instantiate by cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal int id = ++nextId;
		internal bool dead;
		string _name;
		public virtual string name { get { return _name; } set { _name = value; } }
		public HideFlags hideFlags;
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = (object)a == null || a.dead, bn = (object)b == null || b.dead;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && dead; }
		public override int GetHashCode() { return id; }

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float t)
		{
			if (o != null) Engine.destroys.Add(new KeyValuePair<Object, float>(o, Time.time + t));
		}
		public static void DestroyImmediate(Object o) { if (o != null) o.Kill(); }
		internal virtual void Kill() { dead = true; }
		internal virtual Object Copy() { return (Object)MemberwiseClone(); }
		/// <summary>
		/// This does nothing here, while Unity marks the object so that loading a level leaves it
		/// in place.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { }

		public static Object FindObjectOfType(Type t)
		{
			Object[] a = FindObjectsOfType(t);
			return a.Length > 0 ? a[0] : null;
		}
		public static Object[] FindObjectsOfType(Type t)
		{
			List<Object> r = new List<Object>();
			foreach (GameObject g in Engine.scene)
				if (g.activeInHierarchy)
				{
					if (t.IsInstanceOfType(g)) r.Add(g);
					foreach (Component c in g.components) if (t.IsInstanceOfType(c)) r.Add(c);
				}
			Object[] a = (Object[])Array.CreateInstance(t, r.Count);
			r.CopyTo(a);
			return a;
		}

		public static Object Instantiate(Object original) { return Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

		// A clone of a GameObject (or of a component's GameObject) is a new root, at the given or the original's world place.
		static Object Clone(Object o, Vector3? position, Quaternion? rotation)
		{
			GameObject src = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
			if (src == null)
			{
				// This is a memberwise copy, so arrays and lists, such as a mesh's vertices, stay
				// shared with the original unless the class overrides Copy as Material does.
				// Unity's copy is independent.
				Object c = o.Copy();
				c.id = ++nextId;
				c.name = o.name + "(Clone)";
				return c;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject g = CloneTree(src, map);
			g.name = src.name + "(Clone)";
			foreach (KeyValuePair<object, object> p in map)
				if (p.Key is Component && !(p.Key is Transform)) CopyFields(p.Key, p.Value, map, 0);
			g.transform.localPosition = position ?? src.transform.position;
			g.transform.localRotation = rotation ?? src.transform.rotation;
			g.Enter();
			return (Object)map[o];
		}

		static GameObject CloneTree(GameObject s, Dictionary<object, object> map)
		{
			GameObject g = new GameObject(s.name, true);
			map[s] = g;
			g.tag = s.tag; g.layer = s.layer; g.activeSelf = s.activeSelf;
			Transform st = s.transform, t = g.transform;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			map[st] = t;
			foreach (Component c in s.components)
				if (c != st)
				{
					Component n = (Component)Activator.CreateInstance(c.GetType(), true);
					if (c is Behaviour) ((Behaviour)n).enabledField = ((Behaviour)c).enabledField;
					g.Attach(n);
					map[c] = n;
				}
			foreach (Transform ch in st.children)
			{
				GameObject c = CloneTree(ch.gameObject, map);
				c.prefab = false;
				c.transform.SetParent(t, false);
			}
			return g;
		}

		static Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		static List<FieldInfo> Fields(Type t)
		{
			List<FieldInfo> l;
			if (fieldCache.TryGetValue(t, out l)) return l;
			l = new List<FieldInfo>();
			// Backing fields of auto-properties, whose names start with "<", are copied too, while
			// Unity's serializer leaves them out unless they are marked with [field:
			// SerializeField].
			for (Type b = t; b != typeof(MonoBehaviour) && b != typeof(Behaviour) && b != typeof(Component) && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.Name.StartsWith("<") || f.IsDefined(typeof(SerializeField), true)))
						l.Add(f);
			return fieldCache[t] = l;
		}

		static void CopyFields(object s, object d, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in Fields(s.GetType()))
			{
				object v = f.GetValue(s);
				if (Copy(ref v, map, depth)) f.SetValue(d, v);
			}
		}

		static bool Copy(ref object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType) return true;
			object m;
			if (v is Object) { if (map.TryGetValue(v, out m)) v = m; return true; }
			if (depth > 7) return false;
			Type t = v.GetType();
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++)
				{
					object e = a.GetValue(i);
					if (!Copy(ref e, map, depth + 1)) return false;
					a.SetValue(e, i);
				}
				v = a;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
				{
					object x = e;
					if (!Copy(ref x, map, depth + 1)) return false;
					n.Add(x);
				}
				v = n;
				return true;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(v is IEnumerable))
			{
				object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
				CopyFields(v, n, map, depth + 1);
				v = n;
				return true;
			}
			return false;
		}
	}

	public enum HideFlags { HideAndDontSave = 13 }
}
