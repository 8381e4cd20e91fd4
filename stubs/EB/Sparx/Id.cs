// Stand-in for EB Sparx's Id: a user id compared by value.
namespace EB.Sparx
{
	public class Id
	{
		public readonly long Value;
		public Id(long value) { Value = value; }
		public bool Valid { get { return Value != 0; } }
		public override bool Equals(object o) { Id i = o as Id; return (object)i != null && i.Value == Value; }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public static bool operator ==(Id a, Id b) { return ReferenceEquals(a, b) || ((object)a != null && a.Equals(b)); }
		public static bool operator !=(Id a, Id b) { return !(a == b); }
		public override string ToString() { return Value.ToString(); }
	}
}
