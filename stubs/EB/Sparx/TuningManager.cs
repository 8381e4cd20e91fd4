// Stand-in for EB Sparx's TuningManager: the server's tuning is plain data beside it (tuning.json, key to value); a field whose key it holds takes that value (a table or record read by its tags), the rest keep theirs.
using System.Collections;
using System.IO;
using System.Reflection;

namespace EB.Sparx
{
	public class TuningManager
	{
		readonly Hashtable _values = (Hashtable)JSON.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "tuning.json")));

		public void Apply(object target, string key) { }

		public void Apply(object target, FieldInfo field, string key)
		{
			if (_values.ContainsKey(key)) field.SetValue(target, Serialization.Read(_values[key], field.FieldType, field.GetValue(target)));
		}
	}
}
