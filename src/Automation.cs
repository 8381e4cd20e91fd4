/*
 * Drives an automated bot through a state machine: wait for setup, log in, search for a game, wait
 * in the lobby, take over the spawned player with an AISimple bot, then leave and cool down before
 * starting over from idle. States are coroutines registered by name, and each state change clears
 * the shared static Events emitter so only the new state's handlers remain. Transitions come
 * either from polling login and game state or from named events received on Events.
 */
using UnityEngine;
using System.Collections;

using EB;
using EB.Sparx;

public class Automation : AIBase
{
	public Automation() : base()
	{
	}

	public static EventEmitter Events = new EventEmitter();

	public static Automation Instance { get; private set; }

	void Awake()
	{
		Instance = this;

		GameObject.DontDestroyOnLoad(gameObject);

		CreateStates();
	}

	/// <summary>
	/// Hides the base SetState so every transition first drops the handlers registered by the
	/// previous state.
	/// </summary>
	private void SetState(string name)
	{
		Events.Clear();
		base.SetState(name);
	}

	void Start()
	{
		SetState("idle");
	}

	void CreateStates()
	{
		AddState("idle", "_Idle");
		AddState("login", "_Login");
		AddState("search", "_Search");
		AddState("lobby", "_Lobby");
		AddState("attach", "_Attach");
		AddState("ingame", "_InGame");
		AddState("cooldown", "_CoolDown");
	}

	/// <summary>
	/// Polls every 2 seconds until Setup exists, then branches on login state.
	/// </summary>
	IEnumerator _Idle()
	{
		while (Setup.Instance == null)
			yield return new WaitForSeconds(2);

		if (Setup.Instance.IsLoggedIn)
			SetState("search");
		else
			SetState("login");
	}

	IEnumerator _Login()
	{
		Setup.Instance.ReturnToFrontendScreen();

		// Wait until FE screen is ready
		yield return 1;

		Setup.Instance.Login(false);

		while (!Setup.Instance.IsLoggedIn)
			yield return 1;

		SetState("idle");
	}

	IEnumerator _Search()
	{
		// Guards FindGame so it is sent once; a join failure clears the guard after the SetTimeout
		// delay of 5000, which starts a new search.
		bool didSearch = false;

		while (Setup.Instance.IsLoggedIn)
		{
			if (!didSearch)
			{
				didSearch = true;

				UnityEngine.Debug.Log("Searching for games...");

				var pars = new GameManager.FindGameParams();
				pars.PlayerAttributes = Misc.CreatePlayerAttributes();

				pars.PlayerAttributes["level"] = 2;

				pars.SearchAttributes = new System.Collections.Hashtable();

				EB.Sparx.Hub.Instance.GameManager.FindGame(pars);

				Events.Clear();

				Events.On<string>("joinfailed", (err) =>
				{
					UnityEngine.Debug.Log("join failed:" + err);

					Coroutines.SetTimeout(() =>
					{
						didSearch = false;
					}, 5000);
				});

				Events.On("joingame", () =>
				{
					SetState("lobby");
				});
			}

			yield return 1;
		}

		SetState("idle");
	}

	IEnumerator _Lobby()
	{
		UnityEngine.Debug.LogError("In Lobby");

		Events.On("gamestarted", () =>
		{
			SetState("attach");
		});

		// Falls through to cooldown once the game is gone or no more than one player is left.
		while (EB.Sparx.Hub.Instance.GameManager.Game != null && EB.Sparx.Hub.Instance.GameManager.Game.Players.Count > 1)
			yield return 1;

		SetState("cooldown");
	}

	IEnumerator _Attach()
	{
		UnityEngine.Debug.LogError("Attaching");

		while (EB.Sparx.Hub.Instance.GameManager.Game != null)
		{
			if (LevelData.Instance != null)
			{
				GameObject player = LevelData.Instance.GetPlayerObject();

				if (player != null)
				{
					// Turns the local player into a bot and disables its GUI control.
					AISimple tempAI = player.AddComponent<AISimple>();

					tempAI.IsBot = true;

					tempAI.OrderBotArsenal();

					player.GetComponent<PlayerControlByGUI>().enabled = false;

					SetState("ingame");

					yield break;
				}
			}

			yield return 1;
		}

		SetState("idle");
	}

	IEnumerator _InGame()
	{
		UnityEngine.Debug.LogError("InGame");

		Events.On("gameended", () =>
		{
			SetState("cooldown");
		});

		while (EB.Sparx.Hub.Instance.GameManager.Game != null)
			yield return 1;

		SetState("cooldown");
	}

	/// <summary>
	/// Leaves the game, then waits 30 seconds before going back to idle.
	/// </summary>
	IEnumerator _CoolDown()
	{
		EB.Sparx.Hub.Instance.GameManager.LeaveGame();

		yield return new WaitForSeconds(30);

		SetState("idle");
	}
}
