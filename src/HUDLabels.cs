/*
 * Keeps pools of pre-made label objects, each pool cloned from a template by Register, which
 * returns the pool's index as its id. Next takes that id, hands out the pool's clones in
 * round-robin order, sets the clone's UILabel text and starts the caller's coroutine to drive it.
 * Clear stops every coroutine and destroys all pools, so ids restart at zero. Instance points at
 * the last HUDLabels to run Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class HUDLabels : MonoBehaviour
{
    /// <summary>
    /// Coroutine factory that Next starts for each handed-out label, given the label object plus
    /// the transform and offset passed to Next.
    /// </summary>
    public delegate IEnumerator LabelUpdateFn(GameObject go, Transform relativeTo, Vector3 offset);
    
    /// <summary>
    /// Fixed-size ring of clones of one template.
    /// </summary>
    class Labels
    {
        GameObject[] _concreteLabels;
        int _next;
        Camera _uiCamera;
        
        public Labels(GameObject template, int count, Transform parent)
        {
            _next = 0;
            _concreteLabels = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                GameObject clone = GameObject.Instantiate(template) as GameObject;
                // Clones stay inactive and at the parent's local origin until Next hands them out.
                clone.SetActive(false);
                
                EB.Util.Parent(parent.gameObject, clone);
                clone.transform.localPosition = Vector3.zero;
                _concreteLabels[i] = clone;
            }
        }
        
        public GameObject Next()
        {
            GameObject current = _concreteLabels[_next];
            current.SetActive(true);
            // Wraps with modulo, so with count 3 the clones come out as 0, 1, 2, 0; a clone still
            // in use is reactivated and reused.
            _next = (_next + 1) % _concreteLabels.Length;
            return current;
        }
        
        public void Destroy()
        {
            foreach (GameObject curr in _concreteLabels)
            {
                GameObject.Destroy(curr);
            }
        }
        
        Camera UICamera
        {
            get
            {
                if (_uiCamera == null)
                    _uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("GUI"));
                return null;
            }
        }
    }

    List<Labels> _labelSet = new List<Labels>();
    
    public static HUDLabels Instance {get; private set;}
    
    void Awake()
    {
        Instance = this;
    }

    public GameObject Next(int id, LabelUpdateFn updateFn, string text, Transform relativeTo, Vector3 offset)
    {
        // Ids outside the registered range return null without starting a coroutine.
        if (id >= 0 && id < _labelSet.Count)
        {
            GameObject obj = _labelSet[id].Next();
		    UILabel label = obj.GetComponent<UILabel>();
            label.text = text;
            // Runs on this component, so Clear's StopAllCoroutines halts it.
            StartCoroutine(updateFn(obj, relativeTo, offset));
            return obj;
        }
        else
        {
            return null;
        }
    }
    
    public int _next = 0;
    
    public int Register(GameObject template, Transform parent, int count)
    {
        _labelSet.Add(new Labels(template, count, parent));
        
        // Index is the id for Next, valid until Clear.
        return _labelSet.Count - 1;
    }
    
    public void Clear()
    {
        // Stops update coroutines before their label objects are destroyed.
        StopAllCoroutines();
        
        foreach (Labels curr in _labelSet)
        {
            curr.Destroy();
        }
        
        // Later Register calls restart ids at zero, so ids issued before Clear now refer to new
        // pools or are out of range.
        _labelSet.Clear();
    }
}
