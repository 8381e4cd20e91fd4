/*
 * Each frame, skips objects owned by another network peer, takes instructions from the controller
 * or else the keyboard, and forwards any result to Player.Move2Ancillary. Both sources return
 * null, so nothing is forwarded.
 */
using UnityEngine;

public class PlayerControlEditor : MonoBehaviour {
	
	Player _player;
	
	// Use this for initialization
	void Start () {
		_player = GetComponent<Player>();		
	}
	
	// Update is called once per frame
	void Update () {
		if(networkView && !networkView.isMine) return;
		
		Player.PlayerInstructions? instructions = UpdateController();
		if(instructions == null) instructions = UpdateKeyboard();
		if(instructions != null) _player.Move2Ancillary(instructions.Value);
	}
	
	Player.PlayerInstructions? UpdateKeyboard() {
		return null;
	}
	
	Player.PlayerInstructions? UpdateController() {
		return null;
	}
}
