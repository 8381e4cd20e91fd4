using UnityEngine;

// A game mode tile of the matchmaking screen: its title and its icon, loaded by name.
public class GameModeItemScript : MonoBehaviour
{
	private string _iconPath;

	public void SetIcon(string icon, EB.Action onReady)
	{
		_iconPath = "gamemodes_ui/" + icon;
		TexturePoolManager.Instance.LoadTexture(_iconPath, delegate(Texture2D tex)
		{
			if (tex != null && this != null)
			{
				EB.Util.FindComponent<UITexture>(gameObject).mainTexture = tex;
			}
			if (onReady != null)
				onReady();
		});
	}

	public void SetText(string text)
	{
		EB.Util.FindComponent<UILabel>(gameObject).text = EB.Localizer.GetString(text);
	}

	void OnDestroy()
	{
		if (_iconPath != null)
			TexturePoolManager.Instance.ReleaseTexture(_iconPath);
	}
}
