// Stand-in for EB Sparx's LoginManager: offline login always succeeds as the one local user.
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

		// Offline the server never asks for a name.
		public void ChangeName() { }

		public void SelectName(string name) { LocalUser.Name = name; }

		// Facebook sign-in is not available: the user stays not signed in.
		public void LoginFacebook() { }
	}
}
