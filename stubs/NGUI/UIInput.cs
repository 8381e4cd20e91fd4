// Stand-in for NGUI's UIInput: a text field keeping its text (shown by the label below it) and a character validator.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate char Validator(string currentText, char nextChar);

	public Validator validator;
	[SerializeField] string mText = "";

	public string text
	{
		get { return mText; }
		set
		{
			mText = value;
			UILabel label = GetComponentInChildren<UILabel>();
			if (label != null) label.text = value;
		}
	}
}
