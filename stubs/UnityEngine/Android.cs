// Stand-in for UnityEngine's Android bridge (AndroidJavaClass, AndroidJavaObject): there is no Java VM here; the player's current activity logs each call with its arguments and answers true.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public T Call<T>(string method, params object[] args)
		{
			Debug.Log("Android: " + method + "(" + string.Join(", ", args) + ")");
			return (T)(object)true;
		}

		public T GetStatic<T>(string field) { return field == "currentActivity" ? (T)(object)new AndroidJavaObject() : default(T); }
		public void CallStatic(string method, params object[] args) { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}
}
