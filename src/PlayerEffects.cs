using System;
using UnityEngine;

// The visual effects a player can carry (burning, poisoned, ...): each is shown while at least one
// cause (a status effect, an effect volume the player stands in) has added it and not yet removed it.
public class PlayerEffects : MonoBehaviour
{
	public enum Type
	{
		kNone,
		kFire,
		kPoison,
	}

	[Serializable]
	public class Effect
	{
		public Type _type;
		public GameObject _prefab;
		public string _bone;
		public Vector3 _offset;
		[NonSerialized] public GameObject _instance;
		[NonSerialized] public int _count;
	}

	public Effect[] _effects = new Effect[0];

	// Puts an instance of each effect on its bone of the player's character, shown as its count says.
	public void AttachEffects(Player player)
	{
		foreach (Effect e in _effects)
		{
			if (e._prefab == null || e._instance != null)
			{
				continue;
			}
			GameObject bone = string.IsNullOrEmpty(e._bone) ? null : EB.Util.GetObjectExactMatch(player.gameObject, e._bone);
			e._instance = Instantiate(e._prefab) as GameObject;
			EB.Util.Parent(bone != null ? bone : player.gameObject, e._instance);
			e._instance.transform.localPosition = e._offset;
			e._instance.SetActive(e._count > 0);
		}
	}

	public void AddEffect(Type type)
	{
		Change(type, 1);
	}

	public void RemoveEffect(Type type)
	{
		Change(type, -1);
	}

	void Change(Type type, int delta)
	{
		foreach (Effect e in _effects)
		{
			if (e._type == type && type != Type.kNone)
			{
				e._count = Mathf.Max(0, e._count + delta);
				if (e._instance != null)
				{
					e._instance.SetActive(e._count > 0);
				}
			}
		}
	}
}
