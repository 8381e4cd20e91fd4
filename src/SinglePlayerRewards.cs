/*
 * Holds inspector-set XP and rivet rewards for practice and plus play.
 */
using UnityEngine;
using EB.Sparx;

public class SinglePlayerRewards : MonoBehaviour {

	public int PracticeRewardXp;
	public int PracticeRewardRivets;

	public int PlusRewardXp;
	public int PlusRewardRivets;
}
