// Stand-in for the Chartboost ad plugin: always there, shows no ad.
public class ChartboostPlugin
{
	public static readonly ChartboostPlugin Instance = new ChartboostPlugin();

	public void ShowInterstitial(string location)
	{
	}
}
