// Stand-in for EB Sparx's TuningManager: offline the server sends no tuning, so targets keep the values they have.
using System.Reflection;

namespace EB.Sparx
{
	public class TuningManager
	{
		public void Apply(object target, string key) { }
		public void Apply(object target, FieldInfo field, string key) { }
	}
}
