using UnityEngine;

// Forwards a click on its object to Target as the message functionName, with the clicked object.
public class UICallback : MonoBehaviour
{
	public MonoBehaviour Target;
	public string functionName;

	void OnClick()
	{
		if (Target != null)
		{
			Target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
