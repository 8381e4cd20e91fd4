/*
 * Acts as a scene-wide singleton that parents in-flight weapons under a lazily created root, hands
 * them to range queries, and every ten seconds culls surplus proximity-detonating weapons. It also
 * shows blast feedback: Blast queues fading ring and disc meshes into a fixed pool of slots, and
 * Update draws them. A HUD points counter counts up in Update toward the total built by AddPoints.
 * Awake must run before Instance is read. Visuals and the counter advance only while
 * VisEnable(true) is in force, and Fire resets both point totals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WeaponMonitor : MonoBehaviour
{
	/// <summary>
	/// Starting count-up speed for the displayed points; Update raises it 1% per moving frame and
	/// drops back to this when the display stalls.
	/// </summary>
	const float OriginalPointsPerSec = 250;

	public Mesh _visRingMesh;
	public Mesh _visDiscMesh;
	public Material _visMaterial;

	public AnimationCurve _blastScale;
	public AnimationCurve _concussionScale;
	Gradient g;

	public Color _blastDiscColour0;
	public Color _blastDiscColour1;
	public Color _blastRingColour0;
	public Color _blastRingColour1;
	public Color _concussionDiscColour0;
	public Color _concussionDiscColour1;
	public Color _concussionRingColour0;
	public Color _concussionRingColour1;

	GraemesQuickieGradient _blastRingColour;
	GraemesQuickieGradient _concussionRingColour;
	GraemesQuickieGradient _blastDiscColour;
	GraemesQuickieGradient _concussionDiscColour;

	delegate void UpdateFn();

	/// <summary>
	/// Two-colour linear blend: t=0 gives c0, t=1 gives c1, and t=0.5 gives the midpoint.
	/// </summary>
	class GraemesQuickieGradient
	{
		Color _c0;
		Color _c1;

		public GraemesQuickieGradient(Color c0, Color c1) { _c0 = c0; _c1 = c1; }
		public Color Evaluate(float t) { return Color.Lerp(_c0, _c1, t); }
	}

	// Temporary visualiser nonsense. I know, right?
	struct VisEntry // Could make this polymorphic and support a variety of visual styles
	{
		delegate void UpdateFn();

		public enum Type { kFadeMesh }
		static public int GUI_Layer { get; set; }

		Material _mat;
		Mesh _mesh;
		float _radius;
		GraemesQuickieGradient _colourGradient;
		AnimationCurve _scaleCurve;

		/// <summary>
		/// Counts down from _duration to below zero; the fraction played is derived from it each
		/// frame.
		/// </summary>
		float _t;

		Vector3 _pos;
		float _duration;
		Type _eType;

		Matrix4x4 _mtx44;

		/// <summary>
		/// Starts a slot with the start colour and scale at t=0, and marks it Running so FirstFree
		/// skips it until FadeMesh ends it.
		/// </summary>
		public void Init(Type eType, Vector3 pos, float radius, Material mat, Mesh mesh, GraemesQuickieGradient colour, AnimationCurve scale, float duration)
		{
			_pos = pos;
			_mesh = mesh;
			_mat = mat;
			_colourGradient = colour;
			_scaleCurve = scale;
			_radius = radius;

			_pos = pos;
			_mat.color = _colourGradient.Evaluate(0.0f);
			_t = _duration = duration;
			_eType = eType;
			Running = true;
			
			// Scale is the curve value times twice the radius, i.e. a diameter: a curve value of 1
			// and radius 3 give a uniform scale of 6.
			Vector3 scaleXYZ = (Vector3.one * scale.Evaluate(0.0f) * 2.0f * radius);
			_mtx44 = Matrix4x4.TRS(pos, Quaternion.identity, scaleXYZ);
		}

		public void Update()
		{
			if (Running)
			{
				switch (_eType)
				{
					case Type.kFadeMesh: FadeMesh(); break;
				}
			}
		}

		/// <summary>
		/// Graphics.DrawMesh draws for the current frame only, so the entry stays visible only
		/// while Update keeps calling this.
		/// </summary>
		void FadeMesh()
		{
			_t -= Time.smoothDeltaTime;
			if (_t < 0.0f)
			{
				// Leaves the material at the end colour and frees the slot; nothing more is drawn.
				Running = false;
				_mat.color = _colourGradient.Evaluate(1.0f);
			}
			else
			{
				// Fraction played: with duration 5 and 3.75 s left, this is 1 - 0.75 = 0.25.
				float frac = 1.0f - _t / _duration;
				_mat.color = _colourGradient.Evaluate(frac);

				Vector3 scaleXYZ = (Vector3.one * _scaleCurve.Evaluate(frac) * 2.0f * _radius);
				_mtx44 = Matrix4x4.TRS(_pos, Quaternion.identity, scaleXYZ);
				Graphics.DrawMesh(_mesh, _mtx44, _mat, 0);
			}
		}

		public bool Running { get; private set; }
	}

	const int _visCount = 20;
	const float _visDuration = 5.0f;
	bool _visEnable = false;
	/// <summary>
	/// Fixed pool of visual slots, sized in Awake; when it is full, new entries are dropped.
	/// </summary>
	VisEntry[] _visEntries;

	static WeaponMonitor _instance;

	public static WeaponMonitor Instance
	{
		private set { _instance = value; }
		// Logs when read before Awake has assigned it, but still returns null.
		get { if (_instance == null) EB.Debug.LogError("WEAPONMONITOR IS NOT READY YET!"); return _instance; }
	}

	public static void VisEnable(bool bEnable) { Instance._VisEnable = bEnable; }
	
	private bool _VisEnable
	{
		get { return _visEnable; }
		set
		{
			_visEnable = value;

			// The HUD points display is shown or hidden together with the visuals.
			GameHUD.Instance.PointsAccumulatorEnable = _visEnable;

			if (_visEnable)
			{
				// Start coroutine, sweeping
				StopAllCoroutines();
				// All coroutines were stopped just before, so repeated enables leave a single
				// MineSweeper loop running.
				StartCoroutine(MineSweeper());
				SetPointsAccumulator(0);
			}
		}
	}

	public GameObject Root
	{
		get
		{
			// Created on first access; later Add calls reuse it.
			if (_root == null)
			{
				_root = new GameObject("WeaponsInFlight");
			}
			return _root;
		}
	}

	void Awake()
	{
		Instance = this;
		VisEntry.GUI_Layer = LayerMask.NameToLayer("GUI");

		_visEntries = new VisEntry[48];
		_blastRingColour = new GraemesQuickieGradient(_blastRingColour0, _blastRingColour1);
		_concussionRingColour = new GraemesQuickieGradient(_concussionRingColour0, _concussionRingColour1);
		_blastDiscColour = new GraemesQuickieGradient(_blastDiscColour0, _blastDiscColour1);
		_concussionDiscColour = new GraemesQuickieGradient(_concussionDiscColour0, _concussionDiscColour1);
	}

	/// <summary>
	/// Parenting under Root is what makes a weapon visible to WeaponRangeQuery and MineSweeper.
	/// </summary>
	public void Add(MonoBehaviour weapon) { weapon.transform.parent = Root.transform; }
    /// <summary>
    /// Destroys the root along with every weapon parented to it.
    /// </summary>
    public void CleanUp() { GameObject.Destroy(_root); }


	public void WeaponRangeQuery(Misc.FixtureRangeQueryCallback callback, Microsoft.Xna.Framework.FVector2 pos, float range)
	{
		// Reads _root directly, so Root must already exist; the callback gets the first fixture of
		// each RangeWeapon child that has a body.
		foreach (Transform weapon in _root.transform)
		{
			RangeWeapon rangeWeapon = weapon.GetComponent<RangeWeapon>();
			if (rangeWeapon != null && rangeWeapon.MyBody != null)
				callback(rangeWeapon.MyBody.FixtureList[0]);
		}
	}


	/// <summary>
	/// _points is the value shown; _points1 is the target total, which AddPoints raises and Fire
	/// zeroes.
	/// </summary>
	int _points = 0;
	int _points1 = 0;
	float pointsPerSec = OriginalPointsPerSec;

	/// <summary>
	/// Serialized so a root can be assigned in the scene; otherwise Root creates one.
	/// </summary>
	[SerializeField] GameObject _root;

	void Update()
	{
		if (_VisEnable)
		{
			// Update
			for (int j = 0; j < _visEntries.Length; ++j)
				_visEntries[j].Update();

			// New method - points progress throughout game
			int points = _points;
			// At 250 points/s and 0.016 s this is 4 points. The int cast drops fractions, so 3.9
			// adds 3 and anything under 1 adds nothing.
			float ps = pointsPerSec * Time.smoothDeltaTime;
			// Clamped so the display never passes the target total.
			_points = Mathf.Min(_points + (int)ps, _points1);
			if (points != _points)
			{
				SetPointsAccumulator(_points);
				// Compounds per moving frame, so long catch-ups speed up: after 100 moving frames
				// the rate is about 2.7 times 250.
				pointsPerSec *= 1.01f;
			}
			else
			{
				// Resets once the display has reached the target, or when a frame added nothing.
				if (pointsPerSec != OriginalPointsPerSec)
					pointsPerSec = OriginalPointsPerSec;
			}
		}
	}

	void SetPointsAccumulator(int points)
	{
		// Formats the count through a localised string id before passing it to the HUD.
		GameHUD.Instance.SetPointsAccumulator(EB.Localizer.Format("ID_GAME_SCORING_POINTS", points));
	}

	public void AddPoints(int points)
	{
		_points1 += points;
	}

	public void Fire()
	{
		// Starts a new tally from zero for both the shown and the target value.
		_points = _points1 = 0;
		SetPointsAccumulator(_points);
	}


	/// <summary>
	/// Queues four entries: the concussion ring and disc at the concussion radius, then the blast
	/// ring and disc at the hole radius. With 48 slots, twelve blasts can overlap before later
	/// entries are dropped.
	/// </summary>
	public void Blast(Vector3 pos, float concussionRadius, float holeRadius)
	{
		Add(pos, concussionRadius, _visRingMesh, _concussionRingColour, _concussionScale);
		Add(pos, concussionRadius, _visDiscMesh, _concussionDiscColour, _concussionScale);
		pos.z -= 10; // Show a little behind kamikaze ring, 'cos it looks cool.
		Add(pos, holeRadius, _visRingMesh, _blastRingColour, _blastScale);
		Add(pos, holeRadius, _visDiscMesh, _blastDiscColour, _blastScale);
	}

	void Add(Vector3 pos, float radius, Mesh mesh, GraemesQuickieGradient c, AnimationCurve scale)
	{
		// Takes the lowest idle slot; -1 means the pool is full and the entry is skipped.
		int j = FirstFree();
		// A fresh copy of _visMaterial for each entry lets each one fade its colour without
		// touching the others.
		if (j >= 0)
			_visEntries[j].Init(VisEntry.Type.kFadeMesh, pos, radius, new Material(_visMaterial), mesh, c, scale, _visDuration);
	}

	int FirstFree()
	{
		for (int j = 0; j < _visEntries.Length; ++j)
			if (!_visEntries[j].Running)
				return j;
		return -1;
	}

	/// <summary>
	/// Every 10 seconds, counts weapons under Root that detonate on player contact or within a
	/// range, remembering the first five. With more than five, it destroys some of those five: a
	/// count of 7 gives min(7-5,5)=2, and 12 gives 5.
	/// </summary>
	IEnumerator MineSweeper()
	{
		while (true)
		{
			yield return new WaitForSeconds(10.0f);

			int count = 0;
			int candidateCount = 0;
			const int chopCount = 5;
			GameObject[] choppingBlock = new GameObject[chopCount];
			// Nothing is removed inside this loop, so child indices stay stable while scanning.
			for (int i = 0; i < Root.transform.childCount; )
			{
				Transform child = Root.transform.GetChild(i);
				RangeWeapon r = child.GetComponent<RangeWeapon>();
				if (r != null && (r._detonateOnPlayerContact || r._detonateWithinRange > 0.0f))
				{
					if (candidateCount < chopCount)
						choppingBlock[candidateCount++] = r.gameObject;
					++count;
				}
				++i;
			}

			int toDestroy = Mathf.Min(count - candidateCount, chopCount);
			for (int i = 0; i < toDestroy; ++i)
			{
				// Unparenting first takes the object off Root at once, since Destroy completes
				// only later in the frame.
				choppingBlock[i].transform.parent = null;
				GameObject.Destroy(choppingBlock[i]);
			}
		}
	}
}
