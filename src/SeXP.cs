/*
 * Shows a floating XP reward label. CreateAtVP instantiates the template, loaded once from
 * "UI/SeXP", under the screen manager's Panel at a viewport position and sets the reward. The Sex
 * coroutine grants the XP to Profile at once, then spins and twinkles the label, holds it and
 * flies it upward while fading it before destroying it. Update plays the spurt sound once, one
 * frame after twinkling ends.
 */
using UnityEngine;
using System.Collections;

public class SeXP : MonoBehaviour
{
	public Texture2D _twinkleTex;
	public float _twinkleInterval = 0.05f;
	public AudioEvent _spinSound;
	public AudioEvent _spurtSound;
	public AudioEvent _leaveSound;
	
	private enum Mode
	{
		kTwinkleSpin,
		kStopNSpurt,
		kSpurt,
		kWait,
	}
	
	private Mode _eMode;
	
	private UILabel _widget;
	private Quaternion _rotStep;
	private Color[] _twinkleCols;
	private AudioEmitter _audioEmitter;
	
	static GameObject _seXPObjectTemplate;
	
	int _rewardXP;
	
	private float _minCosine;
	
	public static void CreateAtVP(Vector3 pos, int seXPToAward)
	{
		// Zero or negative rewards create nothing.
		if(seXPToAward<=0) return;
		
		GameObject go = (GameObject)Instantiate(seXPObject);
		go.transform.localPosition = Vector3.zero;
		SeXP sexp = go.GetComponent<SeXP>();
		sexp.RewardXP = seXPToAward;
		
		GameObject panel = EB.Util.GetObject(ScreenManager.Instance.gameObject, "Panel");
		if(panel!=null)
		{
		  EB.Util.Parent(panel, go);
		}
		
		// Viewport to screen, then ScreenToLocal shifts by half the screen so the centre is the
		// origin: viewport (0.5, 0.5) lands at local (0, 0), at z -300.
		pos = UICamera.currentCamera.ViewportToScreenPoint(pos);
		go.transform.localPosition = ScreenToLocal(pos);
		go.transform.localScale = Vector3.one*25;
	}
	
	static Vector3 ScreenToLocal(Vector3 pos)
	{
		return new Vector3(pos.x - Screen.width*0.5f, pos.y - Screen.height*0.5f, -300f);
	}
	
	public string text
	{
		set{_widget.text = value;}
	}
	
	void Awake()
	{
		_widget = GetComponent<UILabel>();
		// Twinkle colours are the template texture's pixels, so the texture must be readable.
		_twinkleCols = _twinkleTex.GetPixels();
		_audioEmitter = GetComponent<AudioEmitter>();
		
		transform.localRotation = Quaternion.AngleAxis(Random.Range(-45f, 45f), Vector3.forward);
		// 15 to 20 degrees, negated on odd frame counts.
		float yaw = Random.Range(15f, 20f) * (1 + (Time.frameCount & 1)*-2);
		_rotStep = Quaternion.AngleAxis(yaw, Vector3.forward);
		
		_minCosine = Random.Range(0.866f, 0.95f);
	}
	
	void Start()
	{
		StartCoroutine(Sex());
	}
	
	void Update()
	{
		switch(_eMode)
		{
		case Mode.kTwinkleSpin:
			break;
		// kStopNSpurt waits one Update, then kSpurt plays the sound once and parks in kWait.
		case Mode.kStopNSpurt:
			_eMode = Mode.kSpurt;
			break;
		case Mode.kSpurt:
			_audioEmitter.Play(_spurtSound);
			_eMode = Mode.kWait;
			break;
		}
	}
	
	IEnumerator Sex()
	{
		AwardXP();
		
		_audioEmitter.Play(_spinSound);
		_eMode = Mode.kTwinkleSpin;
		// Grows to 2 to 3 times its scale over the spin period while twinkling.
		TweenScale.Begin(gameObject, _spinPeriod, transform.localScale * Random.Range(2.0f, 3.0f));
		yield return StartCoroutine( Twinkle( _spinPeriod) );
		_eMode = Mode.kStopNSpurt;
		
		if(particleSystem!=null)
			particleSystem.Play(true);	
		
		yield return new WaitForSeconds(_stayPeriod);
		
		_audioEmitter.Play(_leaveSound);
		// Rises by one screen height while fading to clear over the depart period.
		TweenPosition.Begin(gameObject, _departPeriod, transform.localPosition + Vector3.up*Screen.height);
		TweenColor.Begin(gameObject, _departPeriod, Color.clear);
			
		yield return new WaitForSeconds(_departPeriod);
		
		GameObject.Destroy(gameObject);
	}
	
	void AwardXP()
	{
		int oldLevel = Profile.Instance.Level;
		
		Profile.Instance.AddXP(_rewardXP);
		Profile.Instance.Save();
		int newXP = Profile.Instance.XP;
		
		// A level change grants level-up rewards and opens LevelUpUI with a 6 second timer.
		if(Profile.Instance.Level!=oldLevel)
		{
			RewardsManager.Instance.GrantLevelUpRewards();
			LevelUpUI ui = ScreenManager.Instance.OpenPopup("LevelUpUI", true, true, false, true).GetComponent<LevelUpUI>();
			if(ui!=null)
				ui.BackToLobbyTimer = 6f;
		}
	}
	
	const float _spinPeriod = 0.2f;
	const float _stayPeriod = 1.5f;
	const float _departPeriod = 0.5f;
	
	IEnumerator Twinkle(float duration)
	{
		while(duration>0f)
		{
			// A random pixel colour every interval; 0.2 seconds at 0.05 gives about four changes.
			_widget.color = _twinkleCols[Random.Range(0, _twinkleCols.Length)];
			yield return new WaitForSeconds(_twinkleInterval);
			duration -= _twinkleInterval;
		}
	}
	
	static GameObject seXPObject
	{
		get
		{
			if(_seXPObjectTemplate==null)
				_seXPObjectTemplate = EB.Assets.Load("UI/SeXP") as GameObject;
			return _seXPObjectTemplate;
		}
	}
	
	int RewardXP
	{
		set
		{
			_rewardXP = value;
			string str = _rewardXP.ToString();
			// A non-positive reward shows "zero?" in place of the number.
			if(_rewardXP <= 0)
				str = "zero?";

			_widget.text = EB.Localizer.Format(
				"ID_UI_ATTRIBUTE_PLUS_XP",
				str
			);
		}
	}
}
