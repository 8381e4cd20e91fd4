/*
 * Declares the two currency kinds and a fixed table of integer leaderboard identifiers.
 */
using UnityEngine;

public enum CurrencyType
{
	Soft,
	Hard
}

/// <summary>
/// Identifiers are unique and run contiguously from 1 to 13, with no entry at zero.
/// </summary>
public static class Leaderboards
{
	public const int Level = 1;
	public const int MaxPoints = 2;
	public const int MaxKills = 3;
	public const int HoF = 4;
	public const int Championship = 5;
	public const int ChampionshipProgress = 6;
	public const int TotalKills = 7;
	public const int TotalPoints = 8;
	public const int TotalSuicides = 9;
	public const int TotalWins = 10;
	public const int WinLossRatio = 11;
	public const int TotalUpgrades = 12;
	public const int TotalGamesPlayed = 13;
}
