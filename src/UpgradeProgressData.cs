/*
 * A prefab component holding a tagged array of upgrade brackets, which PartManager tunes and then
 * reads.
 */
using System;
using EB;
using UnityEngine;

[EB.Serializable(Tag = "upd")]
public class UpgradeProgressData : MonoBehaviour
{
	[EB.Serializable(Tag = "pbs")]
	public PartAttributes.Bracket[] ProgressBrackets;
}
