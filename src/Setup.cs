/*
 * Awake sets Instance, sets the locale to English, adds the managers in a fixed order with the
 * metadata loads between them, and hooks the game left and joined events. Start is a coroutine
 * that waits for the content check on the loading screen before opening StartUI.
 * CheckForFirstLogin either goes straight to the front end, shows the intro once, or logs in.
 * Login loads tuning, seeds an empty inventory and starts gacha. ReturnToFrontendScreen opens the
 * queued screens, or HomeUI when none are queued.
 */
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

// The start-up object: loads the game data, starts the managers that live beside it, shows the loading
// screen and then the title; from the title, the intro on a first run, the login and the front end.
public class Setup : MonoBehaviour
{
	public string[] Levels = { "junkyard", "moonbase", "volcano", "factory", "iceworld", "jungle" };
	public string[] ExcludedLevels = new string[0];

	// The screens to open, in order, the next time the front end is shown.
	public List<string> nextScreenStack = new List<string>();

	public static Setup Instance { get; private set; }

	bool _introShown;

	public static EB.Language Locale { get { return SplashUI.Locale; } }

	public bool IsLoggedIn { get { return Hub.Instance.State == HubState.LoggedIn; } }

	public bool IsExcluded(string level)
	{
		// Needs an exact, case-sensitive match of the level name.
		return System.Array.IndexOf(ExcludedLevels, level) >= 0;
	}

	void Awake()
	{
		Instance = this;
		SplashUI.Locale = EB.Language.English;

		gameObject.AddComponent<HUD>();
		gameObject.AddComponent<Tuning>();
		gameObject.AddComponent<PartManager>();

		// Loaded before the next group is added, so the data is already present when Awake runs on
		// those components.
		InventoryDB.LoadMetaData();
		DailyOffersDB.LoadMetaData();
		CharacterDB.LoadMetaData();
		Arsenal.Load();

		gameObject.AddComponent<CharacterManager>();
		// Profile's Awake sets Profile.Instance and registers it with the SaveLoadManager at this
		// point.
		gameObject.AddComponent<Profile>();
		gameObject.AddComponent<WalletListener>();
		gameObject.AddComponent<InventoryListener>();
		gameObject.AddComponent<UnlocksManager>();
		gameObject.AddComponent<VaultTimer>();
		gameObject.AddComponent<StatManager>();
		gameObject.AddComponent<AttributesManager>();
		gameObject.AddComponent<GachaManager>();
		gameObject.AddComponent<TutorialManager>();
		gameObject.AddComponent<RewardsManager>();
		gameObject.AddComponent<StoryManager>();
		gameObject.AddComponent<ChampionshipLeaderboards>();

		// Leaving a game returns to the front end, honouring any queued screens.
		Hub.Instance.GameManager.GameLeft += delegate(Game game) { ReturnToFrontendScreen(); };
		Hub.Instance.GameManager.GameJoined += delegate(Game game) { ScreenManager.Instance.CloseAllPopups(); };
	}

	IEnumerator Start()
	{
		GameObject loading = ScreenManager.Instance.ShowLoadingScreen("WelcomeLoadingScreenUI");
		// The loading screen stays up until the content check coroutine finishes.
		yield return loading.GetComponent<WelcomeLoadingScreenUI>().CheckForContent(EB.Loader.GetBaseURL("ui"));
		ScreenManager.Instance.HideLoadingScreen();
		ScreenManager.Instance.OpenPopup("StartUI");
	}

	public void CheckForFirstLogin()
	{
		if (IsLoggedIn)
		{
			ReturnToFrontendScreen();
		}
		else if (!_introShown)
		{
			// Set before opening, so the intro shows once while this object lives, and the next
			// call logs in instead.
			_introShown = true;
			ScreenManager.Instance.OpenPopup("IntroSequenceUI");
		}
		else
		{
			Login(true);
		}
	}

	public void Login(bool openFrontend)
	{
		EB.Debug.Log("Logging in");
		Hub.Instance.LoginManager.Login();
		Tuning.Instance.LoadTuningData();
		InventoryDB.LoadTuningData();
		// The starting inventory is added only when the inventory is empty, so an existing
		// inventory is not added to again.
		if (Hub.Instance.InventoryManager.IsEmpty())
		{
			foreach (DictionaryEntry item in InventoryDB.GetStartingInventory())
			{
				Hub.Instance.InventoryManager.AddItem((string)item.Key, (int)item.Value);
			}
		}
		EB.Debug.Log("Logged in as user " + Hub.Instance.LoginManager.LocalUser.Id);
		GachaManager.Instance.Initialize();

		if (openFrontend)
		{
			ReturnToFrontendScreen();
		}
	}

	public void ReturnToFrontendScreen()
	{
		List<string> screens = nextScreenStack.Count > 0 ? nextScreenStack : new List<string> { "HomeUI" };
		// The queue is swapped for a fresh list before any screen opens, so screens queued while
		// these open wait for the next return.
		nextScreenStack = new List<string>();

		foreach (string screen in screens)
		{
			// Opened in list order, first entry first.
			ScreenManager.Instance.OpenPopup(screen);
		}
	}
}
