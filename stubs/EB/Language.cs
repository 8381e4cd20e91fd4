// Stand-in for EB's Language enum (the game's locales).
namespace EB
{
	public enum Language
	{
		English,
		Korean,
		ChineseSimplified,
		ChineseTraditional,
		Japanese,
	}
}
