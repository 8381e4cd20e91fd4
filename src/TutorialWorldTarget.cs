using UnityEngine;

/// <summary>
/// Holds only an id, angle and offset; it has no behaviour of its own.
/// </summary>
public class TutorialWorldTarget : MonoBehaviour
{
    public float angle = 0f;
    public string tutorialId = string.Empty;

    public Vector3 offset = Vector3.zero;

	// Use this for initialization
	void Start ()
    {

	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
