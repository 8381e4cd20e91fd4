// Stand-in for EB's SafeFloat: a float value type (the original hid it from memory scanners).
namespace EB
{
	public struct SafeFloat
	{
		float _value;

		public SafeFloat(float value)
		{
			_value = value;
		}

		public static implicit operator SafeFloat(float v)
		{
			return new SafeFloat(v);
		}

		public static implicit operator float(SafeFloat v)
		{
			return v._value;
		}

		public override string ToString()
		{
			return _value.ToString();
		}
	}
}
