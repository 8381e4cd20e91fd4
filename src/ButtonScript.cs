/*
 * A menu button. Awake saves the "Background" widget's starting colour. OnPress swaps that widget
 * between clickColor and the saved colour, and OnClick calls every onButtonClick handler with this
 * GameObject. Both do nothing while the component or the button is disabled.
 */
using UnityEngine;

// A menu button: NGUI's OnClick raises onButtonClick; the "Background" takes clickColor while pressed.
public class ButtonScript : MonoBehaviour
{
	public delegate void buttonEventHandler(GameObject caller);

	public event buttonEventHandler onButtonClick;

	public Color clickColor = Color.gray;

	private UIWidget _background;
	private Color _color;
	private bool _isEnabled = true;

	void Awake()
	{
		GameObject bg = EB.Util.GetObjectExactMatch(gameObject, "Background");
		_background = bg != null ? bg.GetComponent<UIWidget>() : null;
		if (_background != null)
		{
			_color = _background.color;
		}
	}

	void OnPress(bool isDown)
	{
		if (enabled && _isEnabled && _background != null)
		{
			_background.color = isDown ? clickColor : _color;
		}
	}

	void OnClick()
	{
		if (enabled && _isEnabled && onButtonClick != null)
		{
			onButtonClick(gameObject);
		}
	}

	/// <summary>
	/// When disabled, the background turns grey and presses leave it grey. Enabling again restores
	/// the colour saved in Awake.
	/// </summary>
	public void SetEnabled(bool isEnabled)
	{
		_isEnabled = isEnabled;
		if (_background != null)
		{
			_background.color = isEnabled ? _color : Color.gray;
		}
	}

	public void SetText(string text)
	{
		EB.Util.FindComponent<UILabel>(gameObject).text = text;
	}
}
