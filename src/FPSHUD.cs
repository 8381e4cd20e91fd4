/*
 * Measures frames per second over intervals of real time and, when the static Show flag is on,
 * draws the figure in green near the bottom of the screen.
 */
using UnityEngine;

public class FPSHUD : MonoBehaviour 
{
	private const float editorY = 0.0f;
	private const float deviceRetinaY = 40.0f;
	private const float deviceY = 20.0f;
	
	public static bool Show {get;set;}
	
	public float _updateInterval = 0.5f;
	float _lastInterval;
	int _frames;
	float _fps;
	
	void Start()
	{
		_lastInterval = Time.realtimeSinceStartup;
		_frames = 0;
		Show = false;
	}
	
	public float FPS
	{
		get { return _fps; }
	}
	
	void Update () 
	{
		++_frames;
		float timeNow = Time.realtimeSinceStartup;
		
		if (timeNow > _lastInterval + _updateInterval)
		{
			// Averages over the whole elapsed window: 30 frames in 0.5 s gives 60.
			_fps = ((float)_frames / (timeNow - _lastInterval));
			_frames = 0;
			_lastInterval = timeNow;
		}
	}

	void OnGUI()
	{
		if (Show)
		{
			GUI.color = Color.green;
			GUI.Label(new Rect(200, Screen.height - deviceY, 100, deviceY), _fps.ToString("f2")+"/s");
			GUI.color = Color.white;
		}
	}
}
