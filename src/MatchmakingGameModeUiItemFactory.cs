/*
 * Supplies game-mode cells to a GridItemFactory grid. Awake lists every GameModeType value, Any
 * and Tutorial included, as ints sorted ascending. CreateItem fills a MatchmakingGameModeUiItem
 * for each index in range and an empty cell past the end, and OnInit tells ancestors that creation
 * is done.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using EB;
using EB.Collections;

public class MatchmakingGameModeUiItemFactory : GridItemFactory
{
	List<int> _gameModes;

	void Awake()
	{
		_gameModes = new List<int>();
		foreach( int gameMode in Enum.GetValues(typeof(GameAttributes.GameModeType)) )
		{
			_gameModes.Add ((int)gameMode);
		}
		// Sorting by numeric value makes the grid order follow the enum's values rather than the
		// order GetValues returned.
		_gameModes.Sort();
	}
	
	public override int GetNumItems ()
	{
		return _gameModes.Count;
	}
	
	
	public override GameObject CreateItem (int index)
	{
		GameObject retval = NGUITools.AddChild (targetGrid, itemPrefab);
		MatchmakingGameModeUiItem script = Util.FindComponent<MatchmakingGameModeUiItem> (retval);

		if(index < _gameModes.Count)
		{
			GameAttributes.GameModeType gameMode = (GameAttributes.GameModeType)_gameModes[index];

			script.isEmpty = false;
			script.gameModeId = gameMode;
			script.itemName = GameAttributes.GetLocalizedValue(GameAttributes.AttributeType.GameMode, gameMode.ToString());
			script.itemSelected = false;
			// The sprite name is the lower-cased enum name; for example, DeathMatch gives
			// icon_deathmatch.
			script.itemIcon = "icon_"+gameMode.ToString().ToLower();
		}
		else
		{
			// An index past the list produces a cell marked empty, so it hides its icon and
			// ignores presses.
			script.itemSelected = false;
			script.itemName = string.Empty;
			script.isEmpty = true;
		}
		return retval;
	}
	
	public override int GetDefaultIndex ()
	{
		return 0;
	}
	
	public override void OnInit ()
	{
		// DontRequireReceiver means no ancestor has to handle the message.
		gameObject.SendMessageUpwards ("OnGameModeItemCreationComplete", gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
}
