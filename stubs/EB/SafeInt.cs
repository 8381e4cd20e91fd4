// Stand-in for EB's SafeInt: an int value type (the original hid it from memory scanners).
namespace EB
{
	public struct SafeInt
	{
		int _value;

		public SafeInt(int value)
		{
			_value = value;
		}

		public static implicit operator SafeInt(int v)
		{
			return new SafeInt(v);
		}

		public static implicit operator int(SafeInt v)
		{
			return v._value;
		}

		public override string ToString()
		{
			return _value.ToString();
		}
	}
}
