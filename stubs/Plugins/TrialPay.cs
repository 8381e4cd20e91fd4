// Stand-in for the TrialPay offer wall: never offered here, so no reward comes from it.
public static class TrialPay
{
	public static bool ShouldShowTrialPay()
	{
		return false;
	}
}
