/*
 * Tracks which tutorial arrow ids are requested and which UITutorialArrow components are
 * registered under each id, and keeps the two in step. EnableArrow adds or removes an id from the
 * requests and RegisterArrow adds an arrow; both then call ProcessArrow, which shows each
 * registered arrow of that id when it is requested and hides it otherwise. Requests persist
 * without any registrations, so an arrow that registers later is shown at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialManager : MonoBehaviour
{ 

    private static TutorialManager _this = null;
    public static TutorialManager Instance
    {
        get
        {
            return _this;
        }
    }

    void Awake() {
        // The most recently awakened instance becomes the singleton; Instance is null before any
        // Awake.
        _this = this;
    }

    private List<string> arrowsRequested = new List<string>();

    public bool IsArrowEnabled(string id)
    {
        return arrowsRequested.Contains(id);
    }

    public void EnableArrow(string id, bool bState)
    {
        if (bState)
        {
            // Prevents duplicate entries, so one disable call removes the request fully.
            if (!arrowsRequested.Contains(id))
            {
                arrowsRequested.Add(id);
            }

        }
        else
        {
            arrowsRequested.Remove(id);
        }
        ProcessArrow(id);
    }

    private Dictionary<string, List<UITutorialArrow> > activeIds = new Dictionary<string, List<UITutorialArrow>>();

    /// <summary>
    /// Creates and stores an empty list on first lookup, so ProcessArrow on an unknown id also adds
    /// an entry.
    /// </summary>
    List<UITutorialArrow> GetList(string id) {
        List<UITutorialArrow> arrows = null;
        if (!activeIds.TryGetValue(id, out arrows)) {
            arrows = new List<UITutorialArrow>();
            activeIds[id] = arrows;
        }
        return arrows;
    }

    public void RegisterArrow(string id, UITutorialArrow arrow) { 
        if (string.IsNullOrEmpty(id))
            return;
        var list = GetList(id);
        if (!list.Contains(arrow)) {
            list.Add(arrow);
        }

        ProcessArrow(id);
    }

    public void UnRegisterArrow(string id, UITutorialArrow arrow) {
        var list = GetList(id);
        list.Remove(arrow);
        // Drops the id once its last arrow leaves so the dictionary holds no empty lists.
        if (list.Count == 0) {
            activeIds.Remove(id);
        }
    }

    public void ProcessArrow(string id) {
        var list = GetList(id);
        var enableArrow = arrowsRequested.Contains(id);
        using (var it = list.GetEnumerator()) {
            while (it.MoveNext()) {
                var a = it.Current;
                // Null entries are skipped, such as arrows whose objects have been destroyed
                // without unregistering.
                if (a != null) {
                    if (enableArrow) {
                        a.ShowArrow();
                    } else {
                        a.HideArrow();
                    }
                }
            }
        }
    }
}
