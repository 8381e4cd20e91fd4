using UnityEngine;

/// <summary>
/// Grid cell that shows its "tex" placeholder while unloaded and hands real content to callbacks
/// while loaded.
/// </summary>
public class DummyGridItem : GridItem
{
	bool _visible;
	GameObject tex;
	
	bool _first = true;
	
	public EB.Action<GameObject, int> LoadCb;
	public EB.Action<GameObject, int> UnloadCb;
	public int index;
	
	protected virtual void OnAwake()
	{
		tex = EB.Util.GetObject(gameObject, "tex");
	}
	
	public override void Load()
	{
		// Don't unload on start
		if (_first)
		{
			_first = false;
			return;
		}
		
		// The visible flag makes repeated calls a no-op, so each callback fires once per change.
		if (_visible) return;
		
		_visible = true;
		
		if (tex) tex.active = false;
		
		if (LoadCb != null)
		{
			LoadCb(gameObject, index);
		}
	}
	
    public override void Unload()
	{
		if (!_visible) return;
		
		_visible = false;
		
		if (tex) tex.active = true;
		
		if (UnloadCb != null)
		{
			UnloadCb(gameObject, index);
		}
	}
}
