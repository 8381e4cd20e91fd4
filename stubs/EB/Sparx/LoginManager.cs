// Stand-in for EB Sparx's LoginManager: offline login always succeeds as the one local user.
namespace EB.Sparx
{
	public enum LoginState { NotLoggedIn, LoginComplete }

	public class LoginManager
	{
		public readonly User LocalUser = new User(new Id(1), string.Empty);
		public LoginState LoginState { get; private set; }
		// Raised when the game asks for a name (ChangeName) and when one is chosen (SelectName).
		public event System.Action NameRequested;
		public event System.Action<string> NameSelected;

		public void Login()
		{
			if (LoginState == LoginState.LoginComplete) return;
			LoginState = LoginState.LoginComplete;
			Hub.Instance.SaveLoadManager.Load();
		}

		public void ChangeName()
		{
			if (NameRequested != null) NameRequested();
		}

		public void SelectName(string name)
		{
			LocalUser.Name = name;
			if (NameSelected != null) NameSelected(name);
		}

		// Facebook sign-in is not available: the user stays not signed in.
		public void LoginFacebook() { }
	}
}
