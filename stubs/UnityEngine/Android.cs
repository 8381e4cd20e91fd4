// Stand-in for UnityEngine's Android bridge (AndroidJavaClass, AndroidJavaObject): there is no Java VM here, so nothing is found.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public T Call<T>(string method, params object[] args) { return default(T); }
		public T GetStatic<T>(string field) { return default(T); }
		public void CallStatic(string method, params object[] args) { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}
}
