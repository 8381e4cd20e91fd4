using UnityEngine;

// The emotes the local player can show above its robot (sprite names from the "emotes" text asset, one a line).
public class EmoteManager
{
	private const string kEmotePrefab = "hud/emote";

	private static EmoteManager _instance;
	public static EmoteManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new EmoteManager();
			}
			return _instance;
		}
	}

	public string[] Emotes;

	private GameObject _active;

	private EmoteManager()
	{
		TextAsset asset = EB.Assets.Load<TextAsset>("emotes");
		Emotes = asset.text.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
		EB.Assets.Unload(asset);
	}

	// Shows the emote above the local player's robot, replacing the one still showing.
	public void SpawnEmote(string emoteName)
	{
		if (_active != null)
		{
			Object.Destroy(_active);
		}
		Player player = LevelData.Instance.GetPlayer(EB.Replication.Manager.LocalPlayerId);
		_active = (GameObject)Object.Instantiate(EB.Assets.Load(kEmotePrefab));
		_active.GetComponent<Emote>().Init(player.gameObject, emoteName);
	}

	public void OnEmoteDestroyed(GameObject emote)
	{
		if (_active == emote)
		{
			_active = null;
		}
	}
}
