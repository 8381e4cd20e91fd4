// The kinds of AI a character can be given (the "aiType" attribute of an AI player, as CharacterPrefab.aiType).
public enum AIArchetype
{
	Simple,
	Boss,
}
