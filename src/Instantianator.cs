/*
 * Queues prefab instantiations and performs at most one per frame in Update, oldest first. When
 * Misc.IsSlow reports true, a request is dropped if the same prefab is queued nearby or was
 * created nearby within the last second. Created entries are then kept in a recent list, where
 * they age out.
 */
using System.Collections.Generic;
using UnityEngine;

// Rate limits the instantiation of physics objects
public class Instantianator : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until an instance has woken.
    /// </summary>
    public static Instantianator Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    private List<Entry> _queue = new List<Entry>();
    private List<Entry> _recent = new List<Entry>();

    public void Enqueue(GameObject template)
    {
        Enqueue(template, Vector3.zero, Quaternion.identity);
    }

    public void Enqueue(GameObject template, Vector3 p, Quaternion q)
    {
        if (Misc.IsSlow())      // Do not allow prefabs that are close together to be added at the same time
        {
            if (RecentSimilar(template, p, _queue))
            {
                return;
            }
            if (RecentSimilar(template, p, _recent))
            {
                return;
            }
        }

        _queue.Add(new Entry() { _template = template, _p = p, _q = q });
    }

    const float r2_0 = 0.0f;
    const float r2_1 = 10 * 10.0f;
    const float t_0 = 0.0f;
    const float t_1 = 1.0f;

    bool RecentSimilar(GameObject template, Vector3 p, List<Entry> list)
    {
        foreach (var e in list)
        {
            if (e._template == template)
            {
                // The blocking radius shrinks as an entry ages: its square is 100 at age 0 (radius
                // 10), 50 at 0.5 s (about 7.07) and 0 at 1 s. Queued entries stay at age 0, so
                // they block at full radius.
                float rFactor = (1 - e._elapsed / t_1);
                float r2 = r2_1 * rFactor;

                if (Vector3.SqrMagnitude(p - e._p) < r2)
                {
                    return true;
                }
            }
        }
        return false;
    }

    void Update()
    {
        if (Misc.IsSlow())
        {
            // Entries are aged only while slow, and only added while slow too.
            for (int i = 0; i < _recent.Count; ++i)
            {
                _recent[i].Update(Time.deltaTime);
                if (_recent[i]._elapsed > t_1)
                {
                    _recent.RemoveAt(i);
                    // Stepping the index back keeps the loop on the entry that slid into the
                    // removed slot.
                    --i;
                }
            }
        }

        if(_queue.Count > 0)
        {
            _queue[0].Create();
            if (Misc.IsSlow())      // Dont keep track of recent if on fast machine
            {
                _recent.Add(_queue[0]);
            }
            _queue.RemoveAt(0);
        }
    }

    class Entry
    {
        public GameObject _template;
        public Vector3 _p;
        public Quaternion _q;
        public float _elapsed = 0.0f;

        public void Create()
        {
            Instantiate(_template, _p, _q);
        }

        public void Update(float interval)
        {
            _elapsed += interval;
        }
    }
}
