// Stand-in for NGUI's TypewriterEffect: reveals its label's text a few characters per second of unscaled time, then removes itself.
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
	public int charsPerSecond = 40;
	UILabel mLabel;
	string mText;
	float mShown;

	void Update()
	{
		if (mLabel == null)
		{
			mLabel = GetComponent<UILabel>();
			mText = mLabel.text;
		}
		mShown += charsPerSecond * Time.Step;
		int n = Mathf.Min(mText.Length, Mathf.FloorToInt(mShown));
		mLabel.text = mText.Substring(0, n);
		if (n == mText.Length) Destroy(this);
	}
}
