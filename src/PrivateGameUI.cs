/*
 * Finds or creates a game for at most four players whose "private" search attribute equals the
 * typed code. Attributes is supplied by whoever opens the screen and becomes the game's reset
 * attributes. A blocking searching popup stays up while the request runs.
 */
using UnityEngine;
using System.Collections;

// A private match: the players who enter the same code meet in one game made with Attributes.
public class PrivateGameUI : PopupScript
{
	public Hashtable Attributes;

	protected override void OnStart()
	{
		base.OnStart();
		EB.Util.FindComponent<ButtonScript>(EB.Util.GetObjectExactMatch(gameObject, "PlayButton")).onButtonClick += OnPlay;
	}

	private void OnPlay(GameObject caller)
	{
		string code = EB.Util.FindComponent<UIInput>(gameObject).text;
		// An empty code does nothing, so no one is matched on a blank code.
		if (string.IsNullOrEmpty(code))
		{
			return;
		}

		EB.Sparx.GameManager.FindOrCreateGameParams pars = new EB.Sparx.GameManager.FindOrCreateGameParams();
		pars.MaxPlayers = 4;
		pars.PlayerAttributes = Misc.CreatePlayerAttributes();
		pars.ResetAttributes = Attributes;
		pars.SearchAttributes = new Hashtable();
		// The code is the only search key, so two players typing the same code look for the same
		// game.
		pars.SearchAttributes["private"] = code;

		BlockingUI ui = ScreenManager.Instance.OpenPopup("BlockingUI", true, true, false).GetComponent<BlockingUI>();
		ui.SetText("ID_UI_ONLINE_SEARCHING_TITLE", "ID_UI_ONLINE_SEARCHING_DESC");
		EB.Sparx.Hub.Instance.GameManager.FindOrCreateGame(pars);
	}
}
