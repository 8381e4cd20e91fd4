/*
 * Drives one leaderboard row. Init stores the zero-based rank and Start turns it into a rank
 * colour and a one-based number, so Init has to run before Start. Awake attaches a TextureFade to
 * the portrait, which SetData uses. SetData fills the name and the score text and highlights the
 * local player's frame. It then loads a portrait asynchronously, either from the player's Facebook
 * id or from the head part of their character recipe.
 */
using UnityEngine;

public class StageInfoPanelUIItem : MonoBehaviour
{
	public enum ScoreType
	{
		KILLS,
		POINTS
	}

	private const string LOCID_FORMAT_POINTS = "ID_UI_STAGEINFO_FORMAT_POINTS";
	private const string LOCID_FORMAT_KILLS = "ID_UI_STAGEINFO_FORMAT_KILLS";

	public UILabel _playerName;
	public UILabel _playerScore;
	public UILabel _rank;
	public UITexture _portraitTexture;
	public UISprite _rankBG;
	/// <summary>
	/// Start picks a colour by rank index, clamped to the last entry. Indexes 0, 1 and 2 get the
	/// first three colours, and every index from 3 up gets the final one.
	/// </summary>
	public Color[] rankColors = new Color[]
	{
		new Color(255f / 255f, 215f / 255f, 0f / 255f),
		new Color(192f / 255f, 192f / 255f, 192f / 255f),
		new Color(205f / 255f, 149f / 255f, 12f / 255f),
		Color.white
	};
	public Color yourFrameColor = new Color(0.98828125f, 0.68359375f, 0f, 1f);

	private int _rankIndex;
	private TextureFade _portraitFader;

	public void Init(int rankIndex)
	{
		_rankIndex = rankIndex;

		// Indexes 0 through 10, which are displayed ranks 1 to 11, lose their "Line" child. Later
		// rows keep it.
		if (_rankIndex <= 10)
		{
			NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Line"), false);
		}
	}

	private void Awake()
	{
		_portraitFader = _portraitTexture.gameObject.AddComponent<TextureFade>();
	}

	void Start()
	{
		// For example, index 7 gives Min(7, 3) = 3, so the row is drawn in the last colour.
		_rankBG.color = rankColors[Mathf.Min(_rankIndex, rankColors.Length - 1)];
		// The stored index is zero-based, so index 0 is displayed as "1".
		_rank.text = "" + (_rankIndex + 1);
	}

	public void SetData(ChampionshipLeaderboards.PlayerData playerData,  ScoreType scoreType)
	{
		_playerName.text = playerData.personName;

		if(scoreType.Equals(ScoreType.KILLS))
		{
			// A tied kills entry shows the kills line, then "&" and a line break, then altScore
			// formatted with the points string.
			if(playerData.isTied)
			{
				_playerScore.text = EB.Localizer.Format(LOCID_FORMAT_KILLS, playerData.score)+" &\n"+EB.Localizer.Format(LOCID_FORMAT_POINTS, playerData.altScore ); 
			}
			else
			{
				_playerScore.text = EB.Localizer.Format(LOCID_FORMAT_KILLS, playerData.score); 
			}
		}
		else
		{
			_playerScore.text = EB.Localizer.Format(LOCID_FORMAT_POINTS, playerData.score); 
		}

		// The portrait is hidden while the new one loads, so an earlier texture is not shown in
		// the meantime. One of the load callbacks turns it back on.
		_portraitFader.HideTexture();
		_portraitTexture.enabled = false;

		// Only the row whose Facebook id equals the local user's gets the highlight frame colour.
		// Every other row has its "sectionBackground" child turned off.
		if (playerData.fbId == EB.Sparx.Hub.Instance.FacebookManager.LocalUser.FacebookId)
		{
			GameObject frame = EB.Util.GetObjectExactMatch(this.gameObject, "Frame");
			frame.GetComponent<UISlicedSprite>().color = yourFrameColor;
		}
		else
		{
			GameObject section = EB.Util.GetObjectExactMatch(this.gameObject, "sectionBackground");

			if (section != null)
			{
				NGUITools.SetActive(section, false);
			}
		}

		if (!string.IsNullOrEmpty (playerData.fbId))
		{
			string url = EB.Sparx.FacebookUser.GetImageUrlForUser (playerData.fbId, EB.Sparx.FacebookUser.ImageType.SQUARE);
			FacebookPortraitManager.Load (url, new EB.Action<Texture2D>(delegate( Texture2D tex ) 
			{
				if( tex != null ) 
				{
					// The row can be destroyed before the download finishes. Unity's null check on
					// the destroyed label stops the callback from touching it.
					if( _portraitTexture != null ) 
					{
						_portraitTexture.mainTexture = tex;
						_portraitTexture.enabled = true;
						_portraitFader.SetTexture(_portraitTexture);
						_portraitTexture.MarkAsChanged();
					}
				}
				else 
				{
					EB.Debug.LogWarning("could not find texture for fbid " + playerData.fbId);
				}
			}));
		}
		else
		{
			// A player without a Facebook id gets the head texture from their character recipe.
			// When no metadata is found, no portrait is loaded and it stays hidden.
			CharacterDB.MetaData metaData = CharacterDB.GetMetaDataOrDefault(playerData.recipe, CharacterDB.Category.kHead);

			if (metaData != null)
			{
				TexturePoolManager.Instance.LoadTexture("cac_ui_parts/"+metaData.cacTexturePath, delegate(Texture2D tex)
				{
					_portraitTexture.mainTexture = tex;
					_portraitTexture.enabled = true;
					_portraitFader.SetTexture(_portraitTexture);
					_portraitTexture.MarkAsChanged();
				});
			}
		}
	}
}
