// Stand-in for EB's Debug: forwards to UnityEngine.Debug, formatting {0}-style arguments when given.
namespace EB
{
	public static class Debug
	{
		static object Text(object msg, object[] args)
		{
			return args.Length > 0 && msg is string ? string.Format((string)msg, args) : msg;
		}

		public static void Log(object msg, params object[] args)
		{
			UnityEngine.Debug.Log(Text(msg, args));
		}

		public static void LogWarning(object msg, params object[] args)
		{
			UnityEngine.Debug.LogWarning(Text(msg, args));
		}

		public static void LogError(object msg, params object[] args)
		{
			UnityEngine.Debug.LogError(Text(msg, args));
		}
	}
}
