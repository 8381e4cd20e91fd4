// Stand-in for EB's Serialization: fills objects from parsed JSON by their [EB.Serializable] tags (or member names).
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace EB
{
	[AttributeUsage(AttributeTargets.All)]
	public class SerializableAttribute : Attribute
	{
		public string Tag;
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class NoSerializeAttribute : Attribute
	{
	}

	public static class Serialization
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static bool Deserialize<T>(object data, ref T obj)
		{
			if (data == null) return false;
			obj = (T)Read(data, typeof(T), obj);
			return true;
		}

		internal static object Read(object data, Type t, object existing)
		{
			if (data == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsInstanceOfType(data)) return data;
			if (t.IsEnum) return data is string ? Enum.Parse(t, (string)data, true) : Enum.ToObject(t, Convert.ToInt64(data, CultureInfo.InvariantCulture));
			if (t == typeof(SafeInt)) return (SafeInt)Convert.ToInt32(data, CultureInfo.InvariantCulture);
			if (t == typeof(SafeFloat)) return (SafeFloat)Convert.ToSingle(data, CultureInfo.InvariantCulture);
			if (t.IsPrimitive || t == typeof(string) || t == typeof(decimal)) return Convert.ChangeType(data, t, CultureInfo.InvariantCulture);
			if (t.IsArray)
			{
				IList src = (IList)data;
				Array a = Array.CreateInstance(t.GetElementType(), src.Count);
				for (int i = 0; i < src.Count; i++) a.SetValue(Read(src[i], t.GetElementType(), null), i);
				return a;
			}
			if (typeof(IList).IsAssignableFrom(t))
			{
				IList l = (IList)Activator.CreateInstance(t);
				Type e = t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
				foreach (object v in (IList)data) l.Add(Read(v, e, null));
				return l;
			}
			object o = existing ?? Activator.CreateInstance(t);
			Fill(o, (IDictionary)data);
			return o;
		}

		static void Fill(object o, IDictionary data)
		{
			for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (MemberInfo m in t.GetMembers(Flags | BindingFlags.DeclaredOnly))
				{
					FieldInfo f = m as FieldInfo;
					PropertyInfo p = m as PropertyInfo;
					if ((f == null && p == null) || m.IsDefined(typeof(NoSerializeAttribute), true)) continue;
					SerializableAttribute attr = (SerializableAttribute)Attribute.GetCustomAttribute(m, typeof(SerializableAttribute));
					if (attr == null && (f == null || !f.IsPublic)) continue;
					if (p != null && !p.CanWrite) continue;
					string key = attr != null && attr.Tag != null ? attr.Tag : m.Name;
					if (!data.Contains(key)) continue;
					if (f != null) f.SetValue(o, Read(data[key], f.FieldType, f.GetValue(o)));
					else p.SetValue(o, Read(data[key], p.PropertyType, p.CanRead ? p.GetValue(o) : null));
				}
			}
		}
	}
}
