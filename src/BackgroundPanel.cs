/*
 * Switches between two object hierarchies: Select activates the selected-state object and
 * deactivates the unselected one, Unselect does the reverse, each recursively.
 */
using UnityEngine;



public class BackgroundPanel : MonoBehaviour
{
    public GameObject selectedState;
    public GameObject unselectedState;

    public void Select()
    {       
        EB.Util.SetActiveRecursive(selectedState, true);
        EB.Util.SetActiveRecursive(unselectedState, false);
    }

    public void Unselect()
    {        
        EB.Util.SetActiveRecursive(selectedState, false);
        EB.Util.SetActiveRecursive(unselectedState, true);          
    }
}
