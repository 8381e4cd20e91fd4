// Stand-in for EB Sparx's GameCenterManager: Game Center is not signed in, so reports and its screens go nowhere.
namespace EB.Sparx
{
	public class GameCenterManager
	{
		public void ReportProgress(string achievement, double percent) { }
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
	}
}
