/*
 * Collects debug positions under owner keys and draws each as a unit cube in its colour from
 * OnDrawGizmos, clearing them all when a new level loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class GizmoDisplay : MonoBehaviour
{
    struct GizmoEntry
    {
        public Vector3 _p;
        public Color _c;
    }
    Dictionary<string, List<GizmoEntry>> _gizmos = new Dictionary<string, List<GizmoEntry>>();

    private static GizmoDisplay _instance;
    /// <summary>
    /// Created on first access as a new GameObject when none exists; Awake also registers any
    /// instance placed in a scene, replacing the previous one.
    /// </summary>
    public static GizmoDisplay Instance
    {
        get
        {
            // Create if not created
            if(_instance == null)
            {
                var go = new GameObject("_gizmoDisplay", typeof(GizmoDisplay));
                _instance = go.GetComponent<GizmoDisplay>();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }
    void Awake()
    {
        Instance = this;
    }

    void OnDrawGizmos()
    {
        foreach(List<GizmoEntry> gizmos in _gizmos.Values)
        {
            foreach(GizmoEntry gizmo in gizmos)
            {
                Gizmos.color = gizmo._c;
                Gizmos.DrawCube(gizmo._p, Vector3.one);
            }
        }
    }

	public void Add(string owner, Vector3 pos, Color c)
	{
        List<GizmoEntry> l;
        // The first entry for an owner creates its list; entries accumulate until a level load,
        // with no per-owner removal.
        if(!_gizmos.TryGetValue(owner, out l))
        {
            _gizmos.Add(owner, new List<GizmoEntry>());
        }
        _gizmos[owner].Add(new GizmoEntry() { _p = pos, _c = c });
	}

    void OnLevelWasLoaded()
    {
        _gizmos.Clear();
    }
}
