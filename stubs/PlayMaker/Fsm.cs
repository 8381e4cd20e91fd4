// Stand-in for PlayMaker's HutongGames.PlayMaker namespace: CoreUpgradeUI imports it and uses nothing in it.
namespace HutongGames.PlayMaker
{
	public class Fsm { }
}
