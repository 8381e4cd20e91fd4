/*
 * Title screen that keeps SplashUI up until its own object is clicked. The click shows a black
 * blocking screen for login. On the next frame it closes popups, clears persistent screens, runs
 * the first-login check and marks the title screen cleared.
 */
using UnityEngine;

public class StartUI : MonoBehaviour
{
	bool _clicked;

	void Start()
	{
		ScreenManager.Instance.AddPersistentScreen("SplashUI");

		UIEventListener.Get(this.gameObject).onClick += OnFinish;
	}

	void OnOpenPopup()
	{
	}

	void OnFinish(GameObject g)
	{
		// Only the first click counts. Later clicks return here, so the login sequence cannot run
		// twice.
		if (_clicked) return;

		_clicked = true;

		ScreenManager.Instance.SetCameraClearFlags(CameraClearFlags.SolidColor, Color.black);
		ScreenManager.Instance.BlockingUI("ID_UI_LOGIN_BLOCKING_TITLE", "ID_UI_LOGIN_BLOCKING_DESC");

		EB.Coroutines.NextFrame(
			delegate()
			{
				ScreenManager.Instance.EnableNibbles(true);
				ScreenManager.Instance.CloseAllPopups();
				ScreenManager.Instance.ClearPersistentScreens();
				Setup.Instance.CheckForFirstLogin();
				ScreenManager.Instance.SetTitleScreenCleared();
					
			});
	}

	void OnStart(GameObject g)
	{

	}
}
