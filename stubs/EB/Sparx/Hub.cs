// Stand-in for EB Sparx's Hub: the offline game-server stand-in, created on first use, holding its managers.
using System;
using System.Collections.Generic;

namespace EB.Sparx
{
	public enum HubState
	{
		LoginNotAttempted, NONE = LoginNotAttempted, NotTried = LoginNotAttempted,
		Offline, OFFLINE = Offline,
		LoggedIn, READY = LoggedIn, Complete = LoggedIn
	}

	public class Hub
	{
		static Hub _instance;
		public static Hub Instance { get { return _instance ?? (_instance = new Hub()); } }

		public readonly LoginManager LoginManager = new LoginManager();
		public readonly InventoryManager InventoryManager = new InventoryManager();
		public readonly WalletManager WalletManager = new WalletManager();
		public readonly GachaManager GachaManager = new GachaManager();
		public readonly GameManager GameManager = new GameManager();
		public readonly LeaderboardManager LeaderboardManager = new LeaderboardManager();
		public readonly GameCenterManager GameCenterManager = new GameCenterManager();
		public readonly FacebookManager FacebookManager = new FacebookManager();
		public readonly TuningManager TuningManager = new TuningManager();
		public readonly SaveLoadManager SaveLoadManager = new SaveLoadManager();
		public readonly ApiEndPoint ApiEndPoint = new ApiEndPoint();
		readonly Dictionary<Type, object> _managers = new Dictionary<Type, object>();

		public HubState State { get { return LoginManager.LoginState == LoginState.LoginComplete ? HubState.LoggedIn : HubState.LoginNotAttempted; } }

		// Any other manager, made on first request.
		public T GetManager<T>() where T : class, new()
		{
			object m;
			if (!_managers.TryGetValue(typeof(T), out m)) _managers[typeof(T)] = m = new T();
			return (T)m;
		}
	}
}
