// Debug switches; all at the game's normal behaviour.
public static class DebugSettings
{
	public static bool QuickGame;
	public static bool TurboGame;
	public static bool JoystickLeft;
	public static bool SlideJumpLeft;
	/// <summary>
	/// When true, ButtonAim's release does not call InputEndFire after InputEndAim.
	/// </summary>
	public static bool FireOnEndAim;
	public static bool UnlockAllWeapons;
	public static bool ForceRevengeSaleRoll;
	public static bool FasterIdling;
	/// <summary>
	/// These are the only switches that start on.
	/// </summary>
	public static bool LevelDestruction = true;
	public static bool MuzzleFlashOn = true;
	public static bool ExplosionsOn = true;
}
