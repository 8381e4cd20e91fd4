/*
 * Serializable table of item levels, each pairing a use count with a points multiplier. The EB
 * tags give the short keys used in its data.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[EB.Serializable(Tag = "ild")]
public class ItemLevelData : MonoBehaviour{

	[Serializable]
	[EB.Serializable(Tag = "ilv")]
	public class Level
	{
		public Level(){
		}

		public Level(int uses, float pointsMultiplier){
			this.uses = uses;
			this.pointsMultiplier = pointsMultiplier;
		}

		[EB.Serializable(Tag = "u")]
		public int uses;
		[EB.Serializable(Tag = "m")]
		public float pointsMultiplier;
	}

	[EB.Serializable(Tag = "lvs")]
	public Level[] _levels;
}
