// Stand-in for UnityEngine.Debug: writes each line to the Console and to Engine.Log.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(string s)
		{
			Console.WriteLine(s);
			Engine.Log.Add(s);
		}
		public static void Log(object m) { Write(m == null ? "Null" : m.ToString()); }
		public static void LogWarning(object m) { Write("Warning: " + m); }
		public static void LogError(object m) { Write("Error: " + m); }
		public static void LogException(Exception e) { Write("Exception: " + e); }
		/// <summary>
		/// Draws nothing here; Unity draws it in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
	}
}
