// Stand-in for EB's EBUI_TransitionInfo: the intro and outro transitions of the screen part it sits on.
using UnityEngine;

public class EBUI_TransitionInfo : MonoBehaviour
{
	public EBUI_Transition transition_intro = new EBUI_Transition();
	public EBUI_Transition transition_outro = new EBUI_Transition();

	internal bool hasRest;
	internal Vector3 restPosition;
}
