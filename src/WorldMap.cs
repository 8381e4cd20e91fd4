/*
 * Keeps a pool of debris bots drifting around the world camera's view. Start builds the pool once,
 * inactive and randomly coloured. Spawn then activates a free bot at the view's edge at random
 * intervals, and Update returns bots straying well outside the view to the pool.
 */
using UnityEngine;
using System.Collections;
using System;

public class WorldMap : MonoBehaviour
{
	public GameObject _debrisBot;
	public Color[] _botColors = new Color[] {Color.blue, Color.green, Color.yellow, Color.magenta};
	public int _debrisCount;

	class DebrisBit
	{
		public DebrisBot _botBit;
		public bool _free;
	}
	DebrisBit[] _debrisBits = null;
	int _free;

	void Start()
	{
		Camera cam = SinglePlayerUI.WorldCam;
		if (_debrisBot != null)
		{
			// Pool size is fixed by _debrisCount; the prefab must carry AlignWith and DebrisBot
			// components.
			_debrisBits = new DebrisBit[_debrisCount];
			for (int j = 0; j < _debrisCount; ++j)
			{
				GameObject thisObj =  Instantiate(_debrisBot) as GameObject;
				thisObj.transform.parent = transform;
				thisObj.transform.position = cam.transform.position + (cam.transform.forward * 5);
				thisObj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
				AlignWith alignWith = thisObj.GetComponent<AlignWith>();
				alignWith.Target = SinglePlayerUI.WorldCam;

				Material mat = thisObj.renderer.material; // That's dirty...
				mat.color = _botColors[UnityEngine.Random.Range(0, _botColors.Length)];
				thisObj.renderer.material = mat;

				thisObj.SetActive(false);

				_debrisBits[j] = new DebrisBit();
				_debrisBits[j]._botBit = thisObj.GetComponent<DebrisBot>();
				_debrisBits[j]._free = true;
			}

			_free = _debrisBits.Length;

			StartCoroutine(Spawn());
		}
	}

	void Update()
	{
		if(_debrisBits == null)
			return;

		for (int j = 0; j < _debrisBits.Length; ++j)
			if (OutsideActiveZone(_debrisBits[j]._botBit))
				Deactivate(j); 
	}

	IEnumerator Spawn()
	{
		while (true)
		{
			// Waits a random 0 to 1 second between spawn attempts.
			yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1f));
			if (_free > 0)
				SpawnNext();
		}
	}

	bool OutsideActiveZone(DebrisBot d)
	{
		Camera cam = SinglePlayerUI.WorldCam;
		float h = cam.orthographicSize;
		float w = cam.orthographicSize * cam.aspect;

		Vector3 p = d.transform.position;
		Vector3 c = cam.transform.position;
		Vector3 I = p - c;
		// Offset from the camera, measured along the bot's own right and up axes.
		float x = Mathf.Abs(Vector3.Dot(I, d.transform.right));
		float y = Mathf.Abs(Vector3.Dot(I, d.transform.up));

		// Outside once past 1.5 times the half view: size 5 and aspect 2 give limits of 15 across
		// and 7.5 up.
		return ((x > (w * 1.5f)) || (y > (h * 1.5f)));
	}

	void SpawnNext()
	{
		DebrisBit d = Array.Find(_debrisBits, (DebrisBit thisd) => { return thisd._free; });
		if (d != null)
		{
			Camera cam = SinglePlayerUI.WorldCam;
			float h = cam.orthographicSize * 1.1f; // Gap borders to reduce pop-in
			float w = h * cam.aspect;

			Vector3 c = cam.transform.position;
			// A random unit direction. Scaling it by w and h places the bot on an ellipse just
			// beyond the visible half extents but inside the 1.5 limit, so it is not reclaimed at
			// once.
			Vector3 d_ = UnityEngine.Random.insideUnitCircle.normalized;

			Vector3 e = (cam.transform.right * d_.x * w) + (cam.transform.up * d_.y * h);
			// Five units ahead of the camera along its view direction.
			Vector3 p = c + e + (cam.transform.forward * 5);
			d._botBit.transform.position = p;

			d._botBit.gameObject.SetActive(true);
			d._botBit.InitMovement();
			d._free = false;

			d._botBit.renderer.sharedMaterial.color = _botColors[UnityEngine.Random.Range(0, _botColors.Length)];
		}
	}

	void Deactivate(int i)
	{
		_debrisBits[i]._botBit.gameObject.SetActive(false);
		// Marked free so SpawnNext can reuse it.
		_debrisBits[i]._free = true;
	}
}
