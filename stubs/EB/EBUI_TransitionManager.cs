// Stand-in for EB's EBUI_TransitionManager: runs a screen's intro/outro transitions over unscaled time (as menus run while the game is paused), then calls back.
using System.Collections.Generic;
using UnityEngine;

public class EBUI_TransitionManager : MonoBehaviour
{
	class Move
	{
		public EBUI_TransitionInfo info;
		public EBUI_Transition tr;
		public bool intro;
		public float start;
	}

	class Run
	{
		public List<Move> moves = new List<Move>();
		public EB.Action cb;
	}

	static EBUI_TransitionManager _instance;
	readonly List<Run> _runs = new List<Run>();

	public static EBUI_TransitionManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("EBUI_TransitionManager");
				go.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<EBUI_TransitionManager>();
			}
			return _instance;
		}
	}

	public bool IsAnimating
	{
		get { return _runs.Count > 0; }
	}

	public void RunIntroTransitions(GameObject screen, EB.Action cb)
	{
		Begin(screen, true, cb);
	}

	public void RunOutroTransitions(GameObject screen, EB.Action cb)
	{
		Begin(screen, false, cb);
	}

	// Ends every running transition at once: its parts at their end, its caller called back.
	public void Clear()
	{
		Step(true);
	}

	public void HackClear()
	{
		Clear();
	}

	void Begin(GameObject screen, bool intro, EB.Action cb)
	{
		Run run = new Run { cb = cb };
		foreach (EBUI_TransitionInfo info in screen.GetComponentsInChildren<EBUI_TransitionInfo>())
		{
			if (!info.hasRest)
			{
				info.hasRest = true;
				info.restPosition = info.transform.localPosition;
			}
			Move m = new Move { info = info, tr = intro ? info.transition_intro : info.transition_outro, intro = intro, start = Time.realtimeSinceStartup };
			run.moves.Add(m);
			Apply(m, 0f);
		}
		_runs.Add(run);
	}

	// Puts the part where it is at fraction t (0 start, 1 end) of its move.
	static void Apply(Move m, float t)
	{
		float away = m.intro ? 1f - t : t;
		m.info.transform.localPosition = m.info.restPosition + m.tr.offset * away;
	}

	void Update()
	{
		Step(false);
	}

	void Step(bool end)
	{
		foreach (Run run in _runs.ToArray())
		{
			bool done = true;
			foreach (Move m in run.moves)
			{
				if (m.info == null) continue;
				float t = m.tr.duration > 0f && !end ? (Time.realtimeSinceStartup - m.start - m.tr.delay) / m.tr.duration : 1f;
				t = Mathf.Clamp01(t);
				Apply(m, t);
				done &= t >= 1f;
			}
			if (done && _runs.Remove(run) && run.cb != null) run.cb();
		}
	}
}
