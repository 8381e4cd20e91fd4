// Stand-in for NGUI's UICheckbox: keeps whether it is checked.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
	public bool isChecked = true;
}
