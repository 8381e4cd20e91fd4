using UnityEngine;

// Used to kick off missing animation events.
// Animation events must be handled on the root of the game object
// for given animation. 

public class AnimRebroadcast : MonoBehaviour {

	void OnAnimEvent(string stringParm)
	{
        // The parameter is "method" or "method:argument"; a string with two or more colons sends
        // nothing.
        string[] fields = stringParm.Split(new char[] { ':' });
        if (fields.Length == 1)
        {
            SendMessageUpwards(fields[0], SendMessageOptions.DontRequireReceiver);
        }
        else if (fields.Length == 2)
        {
             SendMessageUpwards(fields[0], fields[1], SendMessageOptions.DontRequireReceiver);
        }
	}	
}
