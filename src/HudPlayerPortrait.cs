/*
 * Drives one player's HUD portrait. Initialize must run first, because it finds the child widgets
 * by name that the setters and methods use. OnScoringUpdated pulls rank, score and death for
 * PlayerId from Scoring. OnActiveBoostsUpdated refreshes one boost slot icon for the matching
 * player. Clicking makes the main camera follow that player. While _throbbing is set, Update
 * scales the portrait with a sine wave weighted by Misc.H0 and restores the rest scale when the
 * throb ends.
 */
using UnityEngine;
using Time = UnityEngine.Time;
using System.Collections;
using EB;
using EB.Sequence;

public class HudPlayerPortrait : MonoBehaviour
{
	public uint PlayerId { get; set; }
	public string Name
	{ 
		set 
		{
			// Values set before Initialize are dropped. The text is truncated with an ellipsis to
			// fit the label.
			if (_name == null) return;
			EB.UIUtils.TruncateWithEllipsis(_name, value);
		}
	}
	public int TeamId
	{
		set
		{
			// Indexes Tuning's TeamColors and tints both active sprites; there is no null guard,
			// so Initialize must have run.
			Color teamColor = Tuning.Instance.TeamColors[value];
			_active.color = teamColor;
			_activeBlock.color = teamColor;
		}
	}
	public int Score 
	{
		set
		{
			if (_score == null) return;
			_score.text = value.ToString();
		}
	}
	public int Rank 
	{
		set 
		{
			if (_rank == null || _rankBackground == null) return;
			
			// First place shows the crown sprite in place of a number; any other rank shows the
			// number and hides the circle.
			if(value == 1)
			{	
				_rank.text = "";
				_rankBackground.gameObject.SetActive(true);
				_rankBackground.spriteName = _crownTexName;
				_rankBackground.MakePixelPerfect();
				
			}
			else
			{
				_rank.text = value.ToString();
				_rankBackground.gameObject.SetActive(false);
			}
		}
	}
	string _turnCircleTexName = string.Empty;
	string _crownTexName = string.Empty;
	string _portraitTexturePath = string.Empty;
	private bool _current = false;
	public string PortraitTexturePath
	{
		get { return _portraitTexturePath; }
		set
		{
			// Loading is skipped before Initialize. The callback is wrapped with this component,
			// and the path is stored after the request is issued.
			if (_portraitTexture == null)
				return;
			
			TexturePoolManager.Instance.LoadTexture(value, SafeAction.Wrap(
				this, new EB.Action<Texture2D>(OnTextureLoaded)
			));
			
			_portraitTexturePath = value;
		}
	}
	
	public void Initialize(string turnCircle, string crown)
	{
		_turnCircleTexName = turnCircle;
		_crownTexName = crown;
		_name = Util.GetObject(this.gameObject, "Portrait_player_name", true).GetComponent<UILabel>();
		_score = Util.GetObject(this.gameObject, "Portrait_score", true).GetComponent<UILabel>();
		_rank = Util.GetObject(this.gameObject, "Portrait_rank", true).GetComponent<UILabel>();
		_portraitTexture = Util.GetObject(this.gameObject, "Portrait", true).GetComponent<UITexture>();
		_active = Util.GetObject(this.gameObject, "Portrait_Active", true).GetComponent<UISprite>();
		// These two are found by exact name; the rest use GetObject with its true flag.
		_activeBlock = Util.GetObjectExactMatch(this.gameObject, "Portrait_Active_Block").GetComponent<UISprite>();
		_rankBackground = Util.GetObject(this.gameObject, "Portrait_circle", true).GetComponent<UISprite>();			
		_deadIcon = Util.GetObject(this.gameObject, "Portrait_X", true).GetComponent<UISprite>();
		_deadIcon.gameObject.SetActive(false);
		_portraitBackground = Util.GetObjectExactMatch(this.gameObject, "Portrait_Background");
		_portraitBackground.SetActive(false);
		
		GameObject[] boostObjects = Util.GetObjects(gameObject, "boost");
		// Sorting by name makes slot indexes follow name order, e.g. "boost_0" is slot 0 and
		// "boost_1" is slot 1, which OnActiveBoostsUpdated relies on.
		System.Array.Sort(boostObjects, delegate(GameObject g1, GameObject g2)
		{
			return g1.name.CompareTo(g2.name);
		});
		
		_boostSprites = new UISprite[boostObjects.Length];
		for(int i=0; i<boostObjects.Length; i++)
		{
			_boostSprites[i] = boostObjects[i].GetComponent<UISprite>();
		}
		
		// Rest scale recorded so the throb can scale from it and return to it exactly.
		_restScale = transform.localScale;
	}
	
	// hide rank info if we are not going to display it.
	public void HideRank()
	{
		GameObject p = Util.GetObject(gameObject, "Portrait_rank", true);
		if(p != null)
			p.SetActive(false);
		
		p = Util.GetObject(gameObject, "Portrait_circle", true);
		if(p != null)
			p.SetActive(false);
	}
	
	public void HideScore()
	{
		GameObject p = Util.GetObject(gameObject, "Portrait_score", true);
		if(p != null)
			p.SetActive(false);
	}
	
	public void MarkDead()
	{
		 _deadIcon.gameObject.SetActive(true);
	}
	
	public void MarkLeft()
	{
		UISprite[] sprites = gameObject.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in sprites)
		{
			// Players who left are dimmed by setting every child sprite and texture to alpha 0.3.
			sprite.alpha = 0.3f;
		}
		UITexture[] textures = gameObject.GetComponentsInChildren<UITexture>();
		foreach(UITexture texture in textures)
		{
			texture.alpha = 0.3f;
		}
	}
	
	private void OnTextureLoaded(Texture2D text)
	{
		_portraitTexture.mainTexture = text;
	}
	
	private void OnClick()
	{
		Player player = LevelData.Instance.GetPlayer(PlayerId);
		if(player != null) 
		{
			CameraController cc = Camera.main.GetComponent<CameraController>();
			if(cc != null)
				cc.FollowPlayer(player.gameObject);
		}
	}
		
	public void ToggleCurrentPlayer(bool isCurrentPlayer)
	{
		_current = isCurrentPlayer;
		_portraitBackground.gameObject.SetActive(_current);
	}
	
	public void OnScoringUpdated()
	{
		// Goes through the Rank and Score setters. The dead icon is only turned on here, never
		// off.
		Rank = Scoring.Instance.GetRankByPlayer(PlayerId);
		Score = Scoring.Instance.GetScoreByPlayer(PlayerId);
		
		if ( Scoring.Instance.GetIsDead(PlayerId) )
		{
			MarkDead();	
		}
	}
	
	public void OnActiveBoostsUpdated(Hashtable boostData)
	{
		if(boostData.ContainsKey("playerId"))
		{
			// Expects playerId as uint and slot and type as int; unboxing casts fail on other
			// types. The slot must be within _boostSprites.
			uint boostPlayerId = (uint)boostData["playerId"];
			if(boostPlayerId == PlayerId)
			{
				// update boost icon
				int boostSlot = (int)boostData["slot"];
				BoostItem.Type boostType = (BoostItem.Type)(int)boostData["type"];
				
				string spriteName = BoostItem.GetHudIcon(boostType, true);
				float spriteAlpha = 1.0f;
				// A boost with no HUD icon shows a half-transparent white square.
				if(spriteName == null)
				{
					spriteName = "white_square";
					spriteAlpha = 0.5f;
				}
				_boostSprites[boostSlot].spriteName = spriteName;
				_boostSprites[boostSlot].alpha = spriteAlpha;
				_boostSprites[boostSlot].MakePixelPerfect();
			}
		}
	}
	
	public void SetAsPlaceholder() {
		ToggleCurrentPlayer(false);
		// All three labels move to one point 1000 units above the name label and are cleared.
		Vector3 offScreen = new Vector3(
			_name.transform.localPosition.x,
			_name.transform.localPosition.y+1000,
			_name.transform.localPosition.z
		);
		_name.transform.localPosition = offScreen;
		_score.transform.localPosition = offScreen;
		_rank.transform.localPosition = offScreen;
		_name.text = "";
		_score.text = "";
		_rank.text = "";
	}
	
	private void StartThrob() {
		_throbbing = true;
		_startThrobTime = Time.time;
	}
	
	private void Update() {
		if(_throbbing) Throb ();
	}
	
	private void Throb() {
		// throb
		float elapsed = Time.time - _startThrobTime;
		// Scale is 1 + 0.05 * sin(2π * 3 * t) * H0(t / 2), i.e. three oscillations of at most 5%
		// over the 2 second duration.
		float scale = 1f + _amplitude * (Mathf.Sin (_oscillations * elapsed * Mathf.PI * 2f) * Misc.H0 (elapsed / _throbDuration));
		transform.localScale = _restScale * scale;
		
		// Once time passes the duration, throbbing stops and the exact rest scale is restored.
		if(elapsed > _throbDuration) {
			_throbbing = false;
			transform.localScale = _restScale;
		}
	}
	
	bool _throbbing = false;
	float _startThrobTime;
	Vector3 _restScale;
	float _throbDuration = 2f;
	float _amplitude = 0.05f;
	float _oscillations = 3f;
	
	private UILabel _name;
	private UILabel _score;
	private UILabel _rank;
	private UISprite _active;
	private UISprite _activeBlock;
	private UISprite _rankBackground;
	private UISprite _deadIcon;
	private GameObject _portraitBackground;
	private UISprite[] _boostSprites;
	private UITexture _portraitTexture;
}
