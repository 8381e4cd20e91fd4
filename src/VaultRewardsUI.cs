/*
 * Shows and grants the rewards of a vault unlock. SetWeapon, SetCAC or SetLootTable fill three
 * parallel lists: loot entries, spawned reward objects and per-reward animation states. They park
 * the reward objects hidden at the zoom spot, then add the items to the inventory with telemetry
 * before anything is shown. OnOpenPopup arms Update, which waits until every reward reports
 * IsReady, fades out and runs the intro transitions; their completion starts AnimateRewards, which
 * reveals rewards one by one and then enables Done (plus Equip for a CAC part) and the auto-close
 * timer. Closing runs the outro, fades in, closes this popup and may reopen VaultInventoryUI.
 */
using UnityEngine;
using EB;
using Sparx = EB.Sparx;
using Sequence = EB.Sequence;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// This popup displays the results from a lootinator/vault unlock. 
/// Rewards are added to the player's inventory automatically from this popup.
/// The rewards are controlled by LootinatorSpawnTable prefabs.
/// </summary>
public class VaultRewardsUI : MonoBehaviour
{
	/// <summary>
	/// Chooses where closing leads: kVaultInventory reopens VaultInventoryUI after the fade, but
	/// only once the weapons tutorial is done; kHomeUI opens nothing further.
	/// </summary>
	public enum ReturnMode
	{
		kVaultInventory,
		kHomeUI
	}

	public GameObject weaponRewardPrefab;
	public GameObject cacRewardPrefab;
	public bool autoClose;

	/// <summary>
	/// Compared in Update against the difference of two EB.Time.Now readings; counting starts only
	/// after AnimateRewards finishes, and only when autoClose is set.
	/// </summary>
	public int autoCloseSeconds = 5;


	public Vector3 ItemScaleStage1 = new Vector3(6.0f, 6.0f, 1.0f); //start state, images are small and close up, simulating a zoomed starting point
	public Vector3 ItemScaleStage2 = new Vector3(1.50f, 1.50f, 1.0f); //grow the object slightly & move it to it's grid location
	public Vector3 ItemScaleStage3 = new Vector3(1.00f, 1.00f, 1.0f); //shrink the object to fit perfect in grid
	/// <summary>
	/// When false, OnClose, OnEquip and the auto-close check in Update all do nothing; DelayClose
	/// and the sequence callback EnableInput change it.
	/// </summary>
	private bool _enableInput = true;


	/// <summary>
	/// Transfroms for grid items.
	/// </summary>
	private GameObject slotsContainer;
	/// <summary>
	/// Grid slot objects under SlotsContainer, sorted by name in Awake so that slot i receives
	/// reward i, e.g. Container1 before Container2.
	/// </summary>
	private List<GameObject> itemContainers;
	private GameObject doneButton;
	private GameObject equipButton;
	private GameObject zoomHolder;
	private GameObject starBG;
	private CharacterDB.MetaData cacToEquip;
	/// <summary>
	/// Set by OnOpenPopup; Update clears it as soon as all rewards are ready and starts the fade
	/// and intro, so the intro runs once per opening.
	/// </summary>
	private bool waitingForRewardsBeforeTransitioning = false;
	/// <summary>
	/// Zero means the auto-close timer is not running; AnimateRewards arms it, and OnClose, OnEquip
	/// and Update set it back to zero so the close is not repeated.
	/// </summary>
	private int autoCloseStartTime = 0;
	/// <summary>
	/// Set by SetCAC; a CAC reward stays at the zoom spot instead of moving into a grid slot, and
	/// the Equip button is offered.
	/// </summary>
	private bool _isCAC = false;
	private ReturnMode _returnMode;

	/// <summary>
	/// lootRewards, vaultRewards and vaultItemAnimStates are parallel: an entry, its spawned reward
	/// object and its animation state share one index, and the layout and animation loops index all
	/// three up to lootRewards.Count.
	/// </summary>
	private List<LootinatorSpawnTable.LootEntry> lootRewards = new List<LootinatorSpawnTable.LootEntry>();
	private List<VaultReward> vaultRewards = new List<VaultReward>();
	/// <summary>
	/// Per-reward stage: 0 until the zoom-in tween finishes, 1 after it, 2 once the move into the
	/// grid slot ends; AnimateRewards polls these values to pace the reveal.
	/// </summary>
	private List<int> vaultItemAnimStates = new List<int>();


	/// <summary>
	/// Called from Vault Test Selector when Weapon is selected.
	/// The test selector assumes it owns the GameObject that spins the lootinator.
	/// </summary>
	/// <param name="weapon">Weapon.</param>
	/// <param name="quantity">Quantity.</param>
	public void SetWeapon(Weapon weapon, int quantity)
	{
		InventoryDB.MetaData md = GetMetaData(weapon.name, InventoryItem.Category.Weapon);
		GameObject vaultObj = Instantiate(weaponRewardPrefab) as GameObject;
		VaultRewardWeapon reward = Util.FindComponent<VaultRewardWeapon>(vaultObj);
		// The reward gets index 0, matching its position in the parallel lists, since this path
		// shows a single reward.
		reward.SetData (0, md, quantity);
		vaultRewards.Add (reward);
		vaultItemAnimStates.Add (0);

		LootinatorSpawnTable.LootEntry entry = new LootinatorSpawnTable.LootEntry();
		entry.type = LootinatorSpawnTable.LootEntry.LootEntryType.Weapon;
		entry.quantity = quantity;
		entry.name = weapon.name;
		lootRewards.Add (entry);

		GameObject elem = Util.GetObjectExactMatch (gameObject, "Subtext");
		elem.GetComponent<UILabel> ().text = Localizer.Format ("ID_UI_VAULT_ON_YOUR_NEW", Localizer.GetString ("ID_UI_STORE_WEAPONS"));

		// Both steps run immediately, so the weapon is added to the inventory as soon as this is
		// called, before the popup animates.
		InitializeRewardArt ();
		ApplyRewardEffects ();
	}

	/// <summary>
	/// Called from Vault Test Selector when CAC is selected.
	/// The test selector assumes it owns the GameObject that spins the lootinator.
	/// </summary>
	/// <param name="cacPrefab">Prefab of the CAC part.</param>
	/// <param name="quantity">Quantity.</param>
	public void SetCAC(GameObject cacPrefab, int quantity)
	{
		GameObject vaultObj = Instantiate(cacRewardPrefab) as GameObject;
		VaultRewardCAC reward = Util.FindComponent<VaultRewardCAC>(vaultObj);
		int hash = Hash.StringHash (cacPrefab.name);
		cacToEquip = CharacterDB.GetMetaData (hash);
		// A missing entry is only logged; setup continues with the null metadata.
		if (cacToEquip == null)
		{
			EB.Debug.LogError("FAILED TO GET METADATA FOR CAC PART " + cacPrefab.name);
		}
		reward.SetData (0, cacToEquip, quantity);
		vaultRewards.Add (reward);

		LootinatorSpawnTable.LootEntry entry = new LootinatorSpawnTable.LootEntry();
		entry.type = LootinatorSpawnTable.LootEntry.LootEntryType.CAC;
		entry.quantity = quantity;
		entry.name = cacPrefab.name;
		lootRewards.Add (entry);
		vaultItemAnimStates.Add (0);
		
		GameObject elem = Util.GetObjectExactMatch (gameObject, "Subtext");
		elem.GetComponent<UILabel> ().text = Localizer.Format ("ID_UI_VAULT_ON_YOUR_NEW", Localizer.GetString ("ID_UI_STORE_PARTS"));

		_isCAC = true;
		
		// CAC rewards never move into the grid, so the empty slots are hidden.
		HideContainers ();
		InitializeRewardArt ();
		ApplyRewardEffects ();
	}

	public void SetReturnMode(ReturnMode mode)
	{
		_returnMode = mode;
	}

	public void OnOpenPopup()
	{
		//start results animation after transition has finished
		waitingForRewardsBeforeTransitioning = true;
	}

	public void OnClose(GameObject caller)
	{
		if (_enableInput)
		{
			GameObject objStatusBar = ScreenManager.Instance.GetPersistentScreen("StatusBar");
			if (objStatusBar != null)
			{
				NGUITools.SetActive (objStatusBar, true);
			}
		
			// Buttons and the star background are hidden before the outro, and clearing the timer
			// keeps Update from closing a second time.
			doneButton.SetActive (false);
			equipButton.SetActive (false);
			starBG.SetActive (false);

			autoCloseStartTime = 0;
			EBUI_TransitionManager.Instance.RunOutroTransitions (gameObject, OnTransitionOutComplete);
		}
	}

	public void OnEquip(GameObject caller)
	{
		if (_enableInput)
		{
			// Hiding the button keeps a second press from equipping again during the delay.
			equipButton.SetActive (false);
			// Set this CAC part to match the same level as your primary character.
			CharacterManager.Instance.LocalPlayer.recipe.SetPart(cacToEquip, Profile.Instance.GetPartUpgradeProgress(cacToEquip.hash));
			CharacterManager.Instance.UpdateLocalCharacter();
			autoCloseStartTime = 0;

			PlayTeleporterFX ();

			// With autoClose, input is locked so nothing else closes the popup while the
			// teleporter effect plays; DelayClose unlocks and closes after a fixed 5 seconds,
			// independent of autoCloseSeconds.
			if (autoClose)
			{
				_enableInput = false;
				Coroutines.Run(DelayClose());
			}
		}
	}
	
	IEnumerator DelayClose()
	{
		yield return new WaitForSeconds(5.0f);
		// Input is re-enabled first because OnClose ignores calls while _enableInput is false.
		_enableInput = true;
		OnClose(gameObject);
	}

	private void OnTransitionInComplete()
	{
		Coroutines.Run (AnimateRewards ());
	}

	private void OnTransitionOutComplete()
	{
		// Fade out and cleanup.
		ScreenManager.Instance.FadeIn(() =>
		{
			// Runs once the screen has faded: closes this popup, restores the cliff hidden in
			// Awake, and reopens VaultInventoryUI only when the weapons tutorial is complete and
			// the return mode is kVaultInventory.
			ScreenManager.Instance.ClosePopup("VaultRewardsUI");
			GameObject backgroundObj = ScreenManager.Instance.FindPopup("BackgroundUI");
			BackgroundUI bg = Util.FindComponent<BackgroundUI>(backgroundObj);
			bg.ShowCliff(true);
			if (Profile.Instance.IsTutorialDone("sequence_tutorial_weapons") && _returnMode == ReturnMode.kVaultInventory)
			{
				ScreenManager.Instance.OpenPopup("VaultInventoryUI", false, false, false, true);
			}
		});
	}

	void Awake()
	{
		slotsContainer = Util.GetObjectExactMatch(gameObject, "SlotsContainer");
		zoomHolder = Util.GetObjectExactMatch (slotsContainer, "ZoomHolder");

		// The name search also matches SlotsContainer itself, so it is removed; sorting by name
		// fixes which slot each reward index lands in.
		itemContainers = Util.GetObjects(slotsContainer, "Container").ToList();
		itemContainers.Remove(slotsContainer);
		itemContainers.Sort(SortGameObjectsByName);
		
		doneButton = Util.GetObjectExactMatch (gameObject, "ButtonDone");
		doneButton.SetActive(false);

		equipButton = Util.GetObjectExactMatch (gameObject, "ButtonEquip");
		equipButton.SetActive(false);

		starBG = Util.GetObjectExactMatch (gameObject, "StarBG");
		// The star background loops a half turn every 2 seconds; it stays hidden until a reward
		// has zoomed in.
		TweenRotation tr = starBG.AddComponent<TweenRotation>();
		tr.from = new Vector3(0.0f, 0.0f, 0.0f);
		tr.to = new Vector3(0.0f, 0.0f, 180.0f);
		tr.style = UITweener.Style.Loop;
		tr.duration = 2.0f;
		tr.enabled = true;
		starBG.SetActive(false);

		GameObject backgroundObj = ScreenManager.Instance.FindPopup("BackgroundUI");
		BackgroundUI bg = Util.FindComponent<BackgroundUI>(backgroundObj);
		// Cliff and smoke are hidden while this popup is up; OnDisable restores the smoke and
		// OnTransitionOutComplete the cliff.
		bg.ShowCliff(false);
		bg.ShowSmoke(false);

		// The status bar hidden here is shown again by OnClose or OnTutorialClose.
		GameObject objStatusBar = ScreenManager.Instance.GetPersistentScreen("StatusBar");
		if (objStatusBar != null)
		{
			NGUITools.SetActive (objStatusBar, false);
		}
	}

	private void OnDisable()
	{
		GameObject backgroundObj = ScreenManager.Instance.FindPopup("BackgroundUI");
		BackgroundUI bg = Util.FindComponent<BackgroundUI>(backgroundObj);
		bg.ShowSmoke(true);
	}

	private void Update()
	{
		if (waitingForRewardsBeforeTransitioning)
		{
			//start the animation when the popup has transitioned in
			bool start = true;
			// Any reward not yet IsReady postpones the start to a later frame; with an empty
			// reward list the intro starts on the first frame.
			foreach (VaultReward reward in vaultRewards)
			{
				if (!reward.IsReady())
				{
					start = false;
					break;
				}
			}
			if (start)
			{
				waitingForRewardsBeforeTransitioning = false;
				ScreenManager.Instance.FadeOut( () =>
				{
					EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, SafeAction.Wrap(this, OnTransitionInComplete));
				});
			}
		}

		// Fires once the EB.Time.Now difference reaches autoCloseSeconds, e.g. armed at 100 with
		// autoCloseSeconds 5, it closes on the first frame where Now is 105 or more; the timer is
		// zeroed before closing.
		if (autoClose && autoCloseStartTime != 0 && _enableInput)
		{
			int diff = EB.Time.Now - autoCloseStartTime;
			if (diff >= autoCloseSeconds)
			{
				autoCloseStartTime = 0;
				OnClose (gameObject);
			}
		}
	}

	private void SetLootTable(LootinatorSpawnTable spawnTable)
	{
		// A null table leaves the lists untouched and grants nothing.
		if (spawnTable == null)
		{
			return;
		}

		// Create a unique clone of the spawn table.
		GameObject lootTableClone = Instantiate(spawnTable.gameObject) as GameObject;
		lootTableClone.transform.parent = gameObject.transform;
		LootinatorSpawnTable table = Util.FindComponent<LootinatorSpawnTable>(lootTableClone);
			
		// Pick rewards and play them back.
		lootRewards = table.GetRandomPicks();
		// One reward object is spawned per picked entry, with the entry's list index passed as the
		// reward index.
		PickVaultRewards();
		
		InitializeRewardArt ();
		ApplyRewardEffects ();
	}

	private void PickVaultRewards()
	{
		for (int i = 0; i < lootRewards.Count; ++i)
		{
			LootinatorSpawnTable.LootEntry entry = lootRewards[i];
			GameObject vaultObj = null;
			// Entries of an unknown type only log; no reward object or animation state is added
			// for them.
			switch (entry.type)
			{
				case LootinatorSpawnTable.LootEntry.LootEntryType.Weapon:
				{
					vaultObj = Instantiate(weaponRewardPrefab) as GameObject;
					VaultRewardWeapon reward = Util.FindComponent<VaultRewardWeapon>(vaultObj);
					InventoryDB.MetaData md = GetMetaData(entry.name, InventoryItem.Category.Weapon);
					reward.SetData (i, md, entry.quantity);
					vaultRewards.Add (reward);
					vaultItemAnimStates.Add (0);
				}
					break;
				case LootinatorSpawnTable.LootEntry.LootEntryType.CAC:
				{
					vaultObj = Instantiate(cacRewardPrefab) as GameObject;
					VaultRewardCAC reward = Util.FindComponent<VaultRewardCAC>(vaultObj);
					// CAC metadata is looked up by the hashed entry name, weapon metadata by exact
					// name in the weapon category list.
					CharacterDB.MetaData md = CharacterDB.GetMetaData (Hash.StringHash (entry.name));
					reward.SetData (i, md, entry.quantity);
					vaultRewards.Add (reward);
					vaultItemAnimStates.Add (0);
				}
					break;
				default:
				{
					EB.Debug.LogError("Missing type implementation.");
				}
					break;
			}
		}
	}

	private void InitializeRewardArt()
	{
		// Each reward starts hidden at the zoom holder's position; the 2x scale is replaced by
		// ItemScaleStage1 when its reveal tween starts.
		for (int i = 0; i < lootRewards.Count; ++i)
		{
			vaultRewards[i].transform.parent = slotsContainer.transform;
			vaultRewards[i].transform.localPosition = zoomHolder.transform.localPosition;
			vaultRewards[i].transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
			vaultRewards[i].gameObject.SetActive(false);
		}
	}

	// This method actually adds the content to the player's account.
	private void ApplyRewardEffects()
	{
		bool telemetryAdded = false;
		// Each entry is added to the inventory and reported as one telemetry event whose count is
		// the quantity and whose context holds the item name; this runs before the reveal, so the
		// grant does not depend on the animation finishing.
		foreach(LootinatorSpawnTable.LootEntry entry in lootRewards)
		{
			switch(entry.type)
			{
				case LootinatorSpawnTable.LootEntry.LootEntryType.Weapon:
				{
					Sparx.Hub.Instance.InventoryManager.AddItem(entry.name, entry.quantity);

					string context = "item/daily";
					int count = entry.quantity;
					Hashtable ctx = new Hashtable();
					ctx.Add("name", entry.name);
					Telemetry.Event(context, count, ctx);
					
					telemetryAdded = true;
					break;
				}
				case LootinatorSpawnTable.LootEntry.LootEntryType.CAC:
				{
					Sparx.Hub.Instance.InventoryManager.AddItem(entry.name, entry.quantity);

					string context = "cac/daily";
					int count = entry.quantity;
					Hashtable ctx = new Hashtable();
					ctx.Add("name", entry.name);
					Telemetry.Event(context, count, ctx);
					
					telemetryAdded = true;
					break;
				}
				default:
				{
					EB.Debug.LogError("Missing type implementation.");
					break;
				}
			}
		}

		// Flushed once after the loop, and only if at least one event was queued.
		if (telemetryAdded)
		{
			// Trigger an inmediate flush of telemetry events to the server
			Telemetry.Flush();
		}
	}
	
	private InventoryDB.MetaData GetMetaData(string itemName, InventoryItem.Category category)
	{
		// Returns null when no item in the category has exactly this name, since List.Find yields
		// the default on no match.
		List<InventoryDB.MetaData> itemList = InventoryDB.GetCategoryList(category);
		return itemList.Find (item => item.name == itemName);
	}	

	private void PlayTeleporterFX()
	{
		// A missing effect object or particle system is skipped; PS_Killer is attached after Play
		// starts.
		GameObject objFX = Util.GetObjectExactMatch(gameObject, "fx_teleporter");
		if (objFX != null)
		{
			ParticleSystem ps = objFX.GetComponent<ParticleSystem>();
			if (ps != null)
			{
				ps.Play();
				objFX.AddComponent<PS_Killer>();
			}
		}
	}

	private void PlayFireworksFX()
	{
		// Every child whose name matches fx_fireworks_ui is activated and played.
		GameObject[] objFirework = Util.GetObjects(gameObject, "fx_fireworks_ui");
		foreach (GameObject obj in objFirework)
		{
			obj.SetActive(true);
			ParticleSystem ps = obj.GetComponent<ParticleSystem>();
			if (null != ps)
			{
				ps.Play ();
				obj.AddComponent<PS_Killer>();
			}
		}

	}


	/// <summary>
	/// Super-ultra hard-coded scripts that each [reward] object will play to create the "dance" when the prize is revealed.
	/// </summary>
	/// <returns>The animation routine.</returns>
	private IEnumerator AnimateRewards()
	{
		PlayFireworksFX ();

		for (int i = 0; i < lootRewards.Count; ++i)
		{
			// Zoom in on initial object.
			GameObject lootObj = vaultRewards[i].gameObject;
			lootObj.SetActive(true);

			GameObject itemName = Util.GetObjectExactMatch(lootObj, "ItemName");
			itemName.gameObject.SetActive(false);

			// Reveal: the reward spins from 180 to 0 degrees while scaling from ItemScaleStage1 to
			// ItemScaleStage2, both over 0.25 seconds.
			TweenRotation tweenRotation = lootObj.AddComponent<TweenRotation>();
			tweenRotation.from = new Vector3(0.0f, 0.0f, 180.0f);
			tweenRotation.to = new Vector3(0.0f, 0.0f, 0.0f);
			tweenRotation.duration = 0.25f;
			tweenRotation.enabled = true;
			

			TweenScale tweenScale = lootObj.AddComponent<TweenScale>() as TweenScale;
			tweenScale.from = ItemScaleStage1;
			tweenScale.to = ItemScaleStage2;
			tweenScale.duration = 0.25f;
			tweenScale.enabled = true;
			// On finish, the name label appears and the state slot named by the reward's GetIndex
			// becomes 1, while the loop below waits on slot i.
			tweenScale.onFinished = (UITweener tween) =>
			{
				int index = tween.gameObject.GetComponent<VaultReward>().GetIndex();
				itemName.gameObject.SetActive(true);
				vaultItemAnimStates[index] = 1;
			};


			// Polls once per frame until the zoom-in has finished.
			while (vaultItemAnimStates[i] == 0)
			{
				yield return null;
			}

			starBG.SetActive(true);
			// Holds the revealed reward on the star background for 0.75 seconds.
			yield return new WaitForSeconds(0.75f);

			// Weapon rewards then shrink to ItemScaleStage3 and slide from the zoom holder into
			// grid slot i over 0.125 seconds; CAC rewards stay at the zoom spot with the star
			// background left on.
			if (!_isCAC)
			{
				// Move into grid.
				itemName.gameObject.SetActive(false);
				
				// The same TweenScale is reset and reused; onFinished is cleared so finishing the
				// shrink does not rerun the reveal callback, which writes 1 into the state.
				tweenScale.Reset();
				tweenScale.from = ItemScaleStage2;
				tweenScale.to = ItemScaleStage3;
				tweenScale.duration = 0.125f;
				tweenScale.enabled = true;
				tweenScale.onFinished = null;
				
				TweenPosition tweenPosition = lootObj.AddComponent<TweenPosition>() as TweenPosition;
				tweenPosition.from = zoomHolder.transform.localPosition;	
				tweenPosition.to = itemContainers[i].transform.localPosition;	
				tweenPosition.duration = 0.125f;	
				// Setting the state to 2 releases the wait below, and only then does the next
				// reward start.
				tweenPosition.onFinished = (UITweener tween) =>
				{
					int index = tween.gameObject.GetComponent<VaultReward>().GetIndex();
					vaultItemAnimStates[index] = 2;
				};
				tweenPosition.enabled = true;
				
				// Kill the sun ray stuff
				starBG.SetActive(false);
				
				
				// Wait for move to finish
				while (vaultItemAnimStates[i] != 2)
				{
					yield return null;
				}
			}
		}

		// Reached after every reward is placed: Done is shown and wired to OnClose.
		doneButton.SetActive(true);
		ButtonScript buttonScript = Util.FindComponent<ButtonScript>(doneButton);
		buttonScript.onButtonClick += OnClose;

		if (autoClose)
		{
			// Arms the timer that Update checks.
			autoCloseStartTime = EB.Time.Now;
		}

		if (_isCAC)
		{
			equipButton.SetActive(true);
			ButtonScript equipButtonScript = Util.FindComponent<ButtonScript>(equipButton);
			equipButtonScript.onButtonClick += OnEquip;
		}
		
		// Notifies the sequence system with SequenceEvent_OnLootinatorComplete once the reveal is
		// over.
		Sequence.Component.Activate(gameObject, "VaultRewardsUI", typeof(SequenceEvent_OnLootinatorComplete));
		
		yield break;
	}

	private static int SortGameObjectsByName(GameObject a, GameObject b)
	{
		// Culture-aware string comparison of names, e.g. Container1 sorts before Container2.
		return string.Compare(a.name, b.name);
	}

	/// <summary>
	/// Used as callback for sequences.
	/// </summary>
	/// <param name="enable">VaultDetailsUI popup will prohibit anything from continuing to transition out screen.</param>
	private void EnableInput(bool enable)
	{
		_enableInput = enable;
	}

	private void OnTutorialClose()
	{
		// Closes without checking _enableInput and without hiding the buttons, unlike OnClose.
		GameObject objStatusBar = ScreenManager.Instance.GetPersistentScreen("StatusBar");
		if (objStatusBar != null)
		{
			NGUITools.SetActive (objStatusBar, true);
		}
		EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnTransitionOutComplete);
	}

	private void HideContainers()
	{
		// Hides every grid slot; used for CAC rewards, which stay at the zoom spot.
		foreach (GameObject container in itemContainers)
		{
			container.SetActive(false);
		}
	}

	private void OnBack(GameObject caller)
	{
		// Done is active only after AnimateRewards has finished, so a back press before then does
		// nothing.
		if (doneButton.activeSelf)
		{
			OnClose (caller);

		}
	}
}
