// Stand-in for EB Sparx's LoginManager: offline login always succeeds as the one local user; the server keeps the name chosen in the game's ChangeNameUI and refuses an empty one.
using UnityEngine;

namespace EB.Sparx
{
	public enum LoginState { NotLoggedIn, LoginComplete }

	public class LoginManager
	{
		public readonly User LocalUser = new User(new Id(1), string.Empty);
		public LoginState LoginState { get; private set; }

		public void Login()
		{
			if (LoginState == LoginState.LoginComplete) return;
			LoginState = LoginState.LoginComplete;
			Hub.Instance.SaveLoadManager.Load();
		}

		// The server asks for a name: the game's name screen opens over the screen that asked (ScreenManager is the game's, so it is reached by name).
		public void ChangeName()
		{
			((dynamic)GameObject.Find("UI Root (2D)").GetComponent("ScreenManager")).OpenPopup("ChangeNameUI");
		}

		// The server keeps the name and answers a frame later by closing the name screen (ChangeNameUI.OnClose pays for a rename); it refuses an empty name through the screen's error path.
		public void SelectName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				Coroutines.NextFrame(() => GameObject.Find("ChangeNameUI").SendMessage("ReportLoginError", "The name is empty."));
				return;
			}
			LocalUser.Name = name;
			Debug.Log("Sparx: the player's name is now " + name);
			Coroutines.NextFrame(() => GameObject.Find("ChangeNameUI").SendMessage("ClosePopup"));
		}

		// Facebook sign-in is not available: the user stays not signed in.
		public void LoginFacebook() { }
	}
}
