// Stand-in for UnityEngine's Android bridge (AndroidJavaClass, AndroidJavaObject): there is no Java VM here, so nothing is found.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public T Call<T>(string method, params object[] args) { return default(T); }
		public void Call(string method, params object[] args) { }
		public T GetStatic<T>(string field) { return default(T); }
		public T CallStatic<T>(string method, params object[] args) { return default(T); }
		public void CallStatic(string method, params object[] args) { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
