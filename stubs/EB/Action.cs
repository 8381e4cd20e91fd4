// Stand-in for EB's Action delegate types.
namespace EB
{
	public delegate void Action();
	public delegate void Action<T>(T a);
	public delegate void Action<T1, T2>(T1 a, T2 b);
	public delegate void Action<T1, T2, T3>(T1 a, T2 b, T3 c);
}
