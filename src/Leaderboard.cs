/// <summary>
/// Four leaderboard kinds, numbered 0 to 3 in declaration order.
/// </summary>
public enum Leaderboard
{
	Points,
	Kills,
	Championship,
	HallOfFame,
}
