/*
 * Drives visual effects on a territory's ground mesh: border flashes run as Life effects stepped
 * in Update, dimming of the main material, and a position taken from the mesh bounds. Awake must
 * find a child whose name starts with "ground" before the material methods can work, because _mats
 * is set only there.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TerritoryControl : MonoBehaviour
{
	Renderer		_territoryRenderer;
	Vector3			_territoryPosition;
	Material[]		_mats;
	List<Life.LifeBase> _runningLife = new List<Life.LifeBase>();

	void Awake()
	{
		// If several children match, the last one wins.
		foreach (Transform tr in this.transform)
			if (tr.name.StartsWith("ground"))
			{
				// It's the ground that should be animating...
				_territoryRenderer = tr.renderer as MeshRenderer;
				if(_territoryRenderer != null)
					_mats = _territoryRenderer.materials;
				
				_territoryPosition = MeshFilterToPos(tr.GetComponent<MeshFilter>());
			}
	}

	public void ActivateBorderFlash(float duration, float oscillations, Color c)
	{
		// Only the first material named world_border flashes, and the call does nothing without
		// one; each call adds another effect.
		int matIndex = Array.FindIndex(_mats, (Material m) => { return m.name.StartsWith("world_border");  });
		if (matIndex != -1)
		{
			Life.Flash fadeInOut = new Life.Flash(_territoryRenderer, duration, oscillations, c, _mats, matIndex);
			_runningLife.Add(fadeInOut);
		}
	}

	public void DeactivateBorderFlash()
	{
		_runningLife.ForEach((Life.LifeBase l) => { l.Restore(); });
		_runningLife.Clear();
	}

	public void Dim(bool dim)
	{
		// Dims the first material not named world_border: gray when dimmed, white otherwise.
		int matIndex = Array.FindIndex(_mats, (Material m) => { return !m.name.StartsWith("world_border"); });
		if(matIndex != -1)
			_mats[matIndex].color = dim ? Color.gray : Color.white;
	}

	public void Update()
	{
		// To change color slowly
		for (int i = 0; i < _runningLife.Count; ++i)
		{
			Life.LifeBase l = _runningLife[i];
			// Advances by the fixed timestep on every frame rather than by the real frame time.
			bool alive = l.Update(Time.fixedDeltaTime);
			if (!alive)
			{
				// Decrementing i makes the next pass read the element that shifted into this slot.
				_runningLife.RemoveAt(i--);
			}
		}
	}

	public Vector3 Position { get { return _territoryPosition; } }

	Vector3 MeshFilterToPos(MeshFilter mf)
	{
		Mesh mesh = mf.mesh;
		if (mesh != null)
		{
			Vector3 p = mesh.bounds.center;
			// Keeps only the direction: a bounds centre of (0,3,4) becomes (0,0.6,0.8), then
			// (0,0.3,0.4) after halving.
			p.Normalize();
			p *= 0.5f;
			return p;
		}
		return Vector3.zero;
	}

	void OnDestroy()
	{
		_runningLife.ForEach((Life.LifeBase l) => { l.Restore(); });

		DeactivateBorderFlash();
	}
}
