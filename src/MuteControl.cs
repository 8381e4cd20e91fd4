/*
 * Binds a message label to a yes/no callback. Init writes the text into the child named Label and
 * stores the callback. ActionYes and ActionNo pass true or false to it and do nothing if Init
 * never ran.
 */
using System;
using UnityEngine;

public class MuteControl : MonoBehaviour 
{
    public delegate void Callback(bool action);
    private Callback _fnCallback;

    public void Init(Callback fnCallback, string message)
    {
        UILabel lLabel = transform.FindChild("Label").GetComponent<UILabel>();
        lLabel.text = message;

        _fnCallback = fnCallback;
    }

    void ActionYes()
    {
        Action(true);
    }

    void ActionNo()
    {
        Action(false);
    }

    void Action(bool action)
    {
        if (_fnCallback != null)
            _fnCallback(action);
    }
}
