// Stand-in for EB's EBUI_Transition: how one screen part moves in or out (a slide from an offset).
using System;
using UnityEngine;

[Serializable]
public class EBUI_Transition
{
	public enum TransitionTypes
	{
		Slide,
	}

	public TransitionTypes transitionType;
	public float duration = 0.3f;
	public float delay;
	public Vector3 offset = new Vector3(0f, -800f, 0f);
}
