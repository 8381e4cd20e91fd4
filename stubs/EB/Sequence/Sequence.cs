// Stand-in for EB's Sequence.Sequence: the root of a sequence prefab; KillSequence stops the sequences under it.
using UnityEngine;

namespace EB.Sequence
{
	public class Sequence : MonoBehaviour
	{
		public void KillSequence()
		{
			foreach (Component c in GetComponentsInChildren<Component>(true)) c.enabled = false;
		}
	}
}
