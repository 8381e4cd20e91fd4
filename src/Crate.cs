/*
 * Runs a pickup crate that gives a reward the first time a body tagged "Player" touches it in
 * physics layer 0, then has itself destroyed. Awake sets up replication (outside tutorial mode),
 * the audio emitter and the vault ignore list. Start wires the Farseer body and hooks
 * OnCollisionEvent. That handler picks the reward by CrateType, plays the sound, fires the
 * sequence event and sets _done. LateUpdate then hands the object to CrateManager, and until then
 * OnSerializeView streams position and velocity.
 */
using EB.Replication;
using EB.Sequence;
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

public class Crate : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Selects both the reward branch in OnCollisionEvent and the sound in PlayAudio; kSkill has no
    /// sound case there.
    /// </summary>
    public enum Type
    {
        kWeapon,
        kBoost,
        kHealth,
        kKey,
        kChest,
        kVault,
        kSkill,

    };
    public Type CrateType = Type.kWeapon;


    /// <summary>
    /// Used as the health amount (cast to float), item count, skill points or chest count, and
    /// shown in the pickup message.
    /// </summary>
    public int quantity;
    /// <summary>
    /// Sent with the OnCrate RPC by the client that owns the picking player.
    /// </summary>
    public int pointValue;
    public UnityEngine.GameObject inventoryPrefab;
    /// <summary>
    /// For weapon, boost and chest crates this is the item name given to the inventory and hashed
    /// for metadata lookup; for vault crates it is parsed as an integer spinner id, so "3" grants
    /// token 3.
    /// </summary>
    public string inventoryPrefabName;

    // Fudge factor for radius between crate and grounded player
    public float depthBuffer = 0.0f;
    public float widthBuffer = 1.0f;

    /// <summary>
    /// Stays null if Start finds no body, in which case no collision handler is hooked and
    /// OnSerializeView does nothing.
    /// </summary>
    Body _body;
    /// <summary>
    /// Set once a player pickup completes; after that collisions are ignored, state is no longer
    /// written and LateUpdate destroys the crate.
    /// </summary>
    bool _done;
    /// <summary>
    /// Left null in tutorial mode, where no replication view is fetched or added.
    /// </summary>
    private ReplicationView _view;
    /// <summary>
    /// Player ids skipped by vault pickups; OnPlayerTurnStart removes an id again.
    /// </summary>
    private List<uint> _playersToIgnoreForVault;

    private AudioEmitter _audioEmitter;

    public static string GetPickupMessage( Player player, InventoryDB.MetaData item, int quantity ) {
        return GetPickupMessage( player.PlayerName, item.friendlyName, quantity );
    }

    /// <summary>
    /// When LevelData.Instance is missing, local stays true and the first-person message is used.
    /// Players are matched by name, so a different name selects the message that includes
    /// playerName.
    /// </summary>
    public static string GetPickupMessage( string playerName, string itemName, int quantity ) {
        bool local = true;
        if ( LevelData.Instance != null ) {
            Player localPlayer = LevelData.Instance.GetPlayer();
            local = localPlayer.PlayerName == playerName;
        }

        // Message
        string message;
        if ( local ) {
            message = EB.Localizer.Format( "ID_GAME_MESSAGE_CRATE_PICKUP", itemName, quantity );
        } else {
            message = EB.Localizer.Format( "ID_GAME_MESSAGE_CRATE_PICKUP_OTHER", playerName, itemName, quantity );
        }

        return message;
    }

    /// <summary>
    /// Sets observed to this component and uses unreliable state sync, so each update depends only
    /// on the latest position and velocity sent.
    /// </summary>
    void Awake()
    {
        bool tuto = GameAttributes.IsTutorialGameMode();

        if (false == tuto)
        {
            _view = this.GetComponent<ReplicationView>();
            if (_view == null)
            {
                _view = this.gameObject.AddComponent<ReplicationView>();
            }
            _view.stateSynchronization = UnityEngine.NetworkStateSynchronization.Unreliable;
            _view.observed = this;
            _view.migrationSynchronization = NetworkMigrationSynchronization.ReliableDeltaCompressed;
        }
        _done = false;

        // A fresh AudioEmitter is added here; PlayAudio relies on it existing.
        _audioEmitter = this.gameObject.AddComponent<AudioEmitter>();
        _audioEmitter.m_PlayMode = AudioEmitter.PlayMode.PlayOnStart;

        // Created in Awake so the Contains checks in the collision handler and OnPlayerTurnStart
        // never meet a null list.
        _playersToIgnoreForVault = new List<uint>();
    }

    void Start()
    {
        // Body discovery happens in Start rather than Awake, and the SetZ message goes to every
        // component on the object.
        _body = Misc.DiscoverBody(this.gameObject);
        this.gameObject.SendMessage("SetZ", -20.0f);

        if (_body != null)
        {
            // The crate sits in category bit 8 and collides with bits 8, 1 and 0; OnCollisionEvent
            // treats bit 0 contacts as possible players and bit 1 contacts as surfaces that reset
            // the crate's motion.
            _body.CollisionCategories = (Category)(1 << 8);
            _body.CollidesWith = (Category)((1 << 8) | (1 << 1) | (1 << 0));
            _body.Position = FSHelper.Vector3ToFVector2(this.transform.position);
            _body.Enabled = true;
            // Sleeping is disabled and the body is positioned from the transform so replicated
            // positions and contacts start from the scene placement.
            _body.SleepingAllowed = false;
            _body.UserData = this.gameObject;
            _body.OnCollision += this.OnCollisionEvent;


        }
    }

    /// <summary>
    /// Key, chest and vault crates report their destruction to CrateManager; other types report
    /// nothing.
    /// </summary>
    void OnObjectKillerDeath()
    {
        if (CrateType == Type.kKey)
        {
            CrateManager.Instance.KeyDestroyed();
        }
        if (CrateType == Type.kChest)
        {
            CrateManager.Instance.ChestDestroyed();
        }
        if (CrateType == Type.kVault)
        {
            CrateManager.Instance.VaultDestroyed();
        }
    }

    // called on every collision of the crate.
    bool OnCollisionEvent(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
    {
        // The returned bool goes back to Farseer's contact handling: true for non-pickup contacts
        // and rejected pickups, false once a pickup completes or the crate is already done.
        if (!_done)
        {
            // Categories are compared for equality, so a fixture carrying several bits matches
            // neither branch.
            if (fixtureB.CollisionCategories == (Category)(1 << 1))
            {
                fixtureA.Body.ResetDynamics();
            }

            if (fixtureB.CollisionCategories == (Category)(1 << 0))
            {

                // Layer-0 bodies without the "Player" tag skip to the ResetDynamics call below.
                if (fixtureB.Body.UserTag == "Player")
                {

                    // The crate leaves the scene list before the type checks, including the
                    // branches below that return true and keep the crate in play.
                    CrateManager.Instance._cratesInScene.Remove(this.gameObject);

                    UnityEngine.GameObject playerObject = (UnityEngine.GameObject)fixtureB.Body.UserData;
                    if ( playerObject != null )
                    {
                        ReplicationView playerView = playerObject.GetComponent<ReplicationView>();
                        if (playerView != null)
                        {
                            switch (CrateType)
                        {
                            case Type.kHealth:
                                // Only the host sends the heal, buffered so clients that join
                                // later also receive it.
                                if (Manager.IsHost)
                                { 
                                    playerView.RPC("ApplyHealth", UnityEngine.RPCMode.AllBuffered, (float)quantity);
                                    Telemetry.Event("crate/health", quantity);
                                }
                                break;
                            case Type.kWeapon:
                            case Type.kBoost:
                                // With an empty name nothing is granted, but audio, OnCrate and
                                // destruction still follow.
                                if (!String.IsNullOrEmpty(inventoryPrefabName))
                                {
                                    string prefabName = inventoryPrefabName;
                                    Player player = playerObject.GetComponent<Player>();
                                    ReplicationView pView = player.GetComponent<ReplicationView>();
                                    // Only the client owning the player adds to the inventory; in
                                    // override mode the item goes to AddOverride with no
                                    // telemetry, and the unlock runs even for AI players.
                                    if (pView != null && pView.isMine)
                                    {
                                        EB.Sparx.InventoryManager inventoryManager = EB.Sparx.Hub.Instance.InventoryManager;

                                        if (inventoryManager.IsOverriden)
                                        {
                                            if (!player.IsAI)
                                            { 
                                                inventoryManager.AddOverride(prefabName, quantity);
                                            }
                                        }
                                        else
                                        {
                                            // Player might be an AI, in which case he has no inventory
                                            if (!player.IsAI)
                                            {
                                                Telemetry.Event("crate/item", quantity, new System.Collections.Hashtable() { { "name", prefabName } });
                                                inventoryManager.AddItem(prefabName, quantity);
                                            }
                                        }
                                        UnlocksManager.Instance.Unlock(prefabName + UnlocksManager.showUnlockSuffix);
                                    }

                                    // Every client shows the pickup message, looked up through the
                                    // hash of the prefab name.
                                    GameHUD gameHud = Setup.Instance.GetComponent<HUD>().HudObject.GetComponent<GameHUD>();
                                    InventoryDB.MetaData crateMetaData = InventoryDB.GetMetaData(EB.Hash.StringHash(prefabName));
                                    if (crateMetaData != null)
                                    {
                                        string message = GetPickupMessage(player, crateMetaData, quantity);
                                        gameHud.ShowMessage2(message, Tuning.Instance.Timer_CratePickup);
                                    }
                                    else
                                    {
                                        EB.Debug.LogWarning("Couldnt find inventory info for item: " + prefabName);
                                    }
                                }
                                break;
                            // A dying player is refused with return true, leaving _done false so
                            // the crate stays for a later touch; non-host clients skip straight to
                            // the shared steps.
                            case Type.kKey:
                                if (Manager.IsHost)
                                { 
                                    Player player = playerObject.GetComponent<Player>();
                                    if (!player.IsDying)
                                    {
                                        playerView.RPC("PickupKey", UnityEngine.RPCMode.AllBuffered);
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                    
                                }
                                break;
                            case Type.kChest:
                                // A player without a key gets no reward: the crate's motion is
                                // reset and it stays, as the else branch shows.
                                Player player2 = playerObject.GetComponent<Player>();
                                if (player2 && player2.HasKey)
                                {
                                    if (Manager.IsHost)
                                    { 
                                        playerView.RPC("ConsumeKey", UnityEngine.RPCMode.AllBuffered);
                                    }
                                    if (!String.IsNullOrEmpty(inventoryPrefabName))
                                    {
                                        ReplicationView pView = player2.GetComponent<ReplicationView>();
                                        if (pView != null && pView.isMine)
                                        {
                                            EB.Sparx.InventoryManager inventoryManager = EB.Sparx.Hub.Instance.InventoryManager;
                                            if (inventoryManager.IsOverriden)
                                            {
                                                if (!player2.IsAI)
                                                {
                                                    inventoryManager.AddOverride(inventoryPrefabName, quantity);
                                                }
                                            }
                                            else
                                            {
                                                // Player could be an AI, in which case it's not got an inventory so we skip
                                                if (!player2.IsAI) {
                                                    Telemetry.Event("crate/chest", quantity, new System.Collections.Hashtable() { { "name", inventoryPrefabName } });
                                                    inventoryManager.AddItem(inventoryPrefabName, quantity);
                                                }
                                            }
                                            UnlocksManager.Instance.Unlock(inventoryPrefabName + UnlocksManager.showUnlockSuffix);
                                        }

                                        // Unlike the weapon branch, no warning is logged here when
                                        // metadata is missing.
                                        GameHUD gameHud = Setup.Instance.GetComponent<HUD>().HudObject.GetComponent<GameHUD>();
                                        InventoryDB.MetaData crateMetaData = InventoryDB.GetMetaData(EB.Hash.StringHash(inventoryPrefabName));
                                        if (crateMetaData != null)
                                        {
                                            string message = GetPickupMessage(player2, crateMetaData, quantity);
                                            gameHud.ShowMessage2(message, Tuning.Instance.Timer_CratePickup);
                                        }
                                    }
                                }
                                else
                                {
                                    fixtureA.Body.ResetDynamics();
                                    return true;
                                }
                                break;
                            case Type.kVault:
                                // this needs an inventory prefab and I'm using that to define the
                                // type of spinner the player gets
                                if (!String.IsNullOrEmpty(inventoryPrefabName))
                                {
                                    Player player3 = playerObject.GetComponent<Player>();
                                    // Players on the ignore list are refused before anything else,
                                    // keeping the crate alive.
                                    if (_playersToIgnoreForVault.Contains(player3.PlayerId))
                                    {
                                        return true;
                                    }

                                    ReplicationView pView = player3.GetComponent<ReplicationView>();
                                    if (pView != null && pView.isMine)
                                    {
                                        int spinnerName = 0;
                                        // int.Parse throws on text such as "abc" or on values
                                        // beyond int range; the catch logs and leaves spinnerName
                                        // at 0, which is still granted.
                                        try
                                        {
                                            spinnerName = int.Parse(inventoryPrefabName);
                                        }
                                        catch (Exception)
                                        {
                                            EB.Debug.LogError("inventoryPrefabName '{0}' could not be parsed into an int.", inventoryPrefabName);
                                        }

                                        if (!player3.IsAI)
                                        {
                                            Profile.Instance.AddSessionGachaToken(spinnerName);
                                        }
                                        // VaultPickup runs for AI players too, only the token
                                        // grant is limited to humans.
                                        CrateManager.Instance.VaultPickup(true, "ID_UI_GACHA_SPIN_TOKEN", player3.PlayerName);
                                    }
                                }
                                else
                                {
                                    // A vault crate without a name logs this warning, yet the
                                    // pickup still completes and the crate is destroyed.
                                    EB.Debug.LogWarning("missing inventory prefab name for vault-type crate, skipping");
                                }
                                break;
                            case Type.kSkill:
                                // If the HUD lookup yields null, no skill points are awarded and
                                // no message is shown.
                                GameHUD hudObject = Setup.Instance.GetComponent<HUD>().HudObject.GetComponent<GameHUD>();
                                string skillMessage = string.Empty;
                                if (hudObject != null)
                                {
                                    string playerName = playerObject.GetComponent<Player>().PlayerName;
                                    // Only the client whose local player matches by name gains the
                                    // points; others only see the message naming the picker.
                                    if (LevelData.Instance.GetPlayer().PlayerName == playerName)
                                    {
                                        AttributesManager.instance.AddSkillPoints(quantity);
                                        skillMessage = EB.Localizer.Format("ID_GAME_MESSAGE_CRATE_PICKUP", "ID_UI_SKILLPOINTS", quantity);
                                    }
                                    else
                                    {
                                        skillMessage = EB.Localizer.Format("ID_GAME_MESSAGE_CRATE_PICKUP_OTHER", playerName, "ID_UI_SKILLPOINTS", quantity);
                                    }
                                    hudObject.ShowMessage2(skillMessage, Tuning.Instance.Timer_CratePickup);
                                }
                                break;
                            // Every declared Type has its own case above, so this logs only for
                            // values outside the enum.
                            default:
                                EB.Debug.Log("Not implemented crate type " + CrateType.ToString());
                                break;
                            }

                            // Reached by every completed pickup on every client; OnCrate is sent
                            // only by the owning client so the points are applied once.
                            PlayAudio();
                            if (playerView.isMine)
                            {
                                playerView.RPC("OnCrate", UnityEngine.RPCMode.AllBuffered, pointValue);                           
                            }
                        }
                        else
                        {
                            // A player without a view gets no reward, but the sequence event still
                            // fires and the crate is still marked done.
                            EB.Debug.LogError("missing view on " + playerObject.name);
                        }
                    }
                    else
                    {
                        EB.Debug.LogError("missing userData on fixture " + fixtureB.UserTag);
                    }

                    // The tutorial arrow's id is passed when present, otherwise an empty id, so
                    // sequence listeners always get SequenceEvent_CrateDestroyed.
                    UITutorialArrow arrow = this.gameObject.GetComponent<UITutorialArrow>();
                    if (arrow != null)
                    {
                        Component.Activate(this.gameObject, arrow.tutorialId,
                                                   typeof(SequenceEvent_CrateDestroyed));

                    }
                    else
                    {
                        Component.Activate(this.gameObject, string.Empty,
                                                   typeof(SequenceEvent_CrateDestroyed));

                    }
                    _done = true;
                    return false; // collide now
                }
                // Non-player bodies in layer 0 stop the crate's motion, as bit 1 contacts do
                // above.
                fixtureA.Body.ResetDynamics();


            }

            return true;
        }

        return false;
    }


    /// <summary>
    /// Contains followed by Remove removes one matching entry per turn start.
    /// </summary>
    void OnPlayerTurnStart(uint playerId)
    {
        if (_playersToIgnoreForVault.Contains(playerId))
        {
            _playersToIgnoreForVault.Remove(playerId);
        }
    }

    /// <summary>
    /// Both sides serialize the same four fixed16 fields in the same order; a writer stops once
    /// _done is set, while a reader keeps applying what arrives.
    /// </summary>
    void OnSerializeView( EB.BitStream stream ) {
        if ( _body == null )
            return;

        if ( stream.isWriting && _done )
            return;

        // Position comes from the transform rather than the body, and on read it is written back
        // to the transform while velocity goes to the body.
        FVector2 p = FSHelper.Vector3ToFVector2(transform.position);
        FVector2 v = _body.LinearVelocity;
        stream.SerializeFixed16(ref p.X, 8);
        stream.SerializeFixed16(ref p.Y, 8);
        stream.SerializeFixed16(ref v.X, 8);
        stream.SerializeFixed16(ref v.Y, 8);
        if (stream.isReading) {
            transform.position = FSHelper.FVector2ToVector3(p);
            _body.LinearVelocity = v;
        }
    }

    /// <summary>
    /// Play the appropriate audio for this crate type
    /// </summary>
    private void PlayAudio() 
    {
        // kSkill has no case, so audioSource stays null for it and null is passed to Play.
        AudioEvent audioSource = null;

        switch (CrateType) 
        {
            case Type.kWeapon:
                audioSource = CrateManager.Instance._weaponCrateAudioEvent;
                break;
            case Type.kHealth:
                audioSource = CrateManager.Instance._healthPackAudioEvent;
                break;
            case Type.kKey:
                audioSource = CrateManager.Instance._keyAudioEvent;
                break;
            case Type.kBoost:
                audioSource = CrateManager.Instance._boostAudioEvent;
                break;
            case Type.kChest:
                audioSource = CrateManager.Instance._chestAudioEvent;
                break;
            case Type.kVault:
                // Vault crates reuse the chest sound.
                audioSource = CrateManager.Instance._chestAudioEvent;
                break;
        }
        _audioEmitter.Play( audioSource );
    }


    /// <summary>
    /// Destruction waits for LateUpdate rather than happening inside the physics callback; while
    /// _done stays set, DestroyCrate is called again each frame until the object is gone.
    /// </summary>
    void LateUpdate()
    {
        if (_done)
        {
            CrateManager.Instance.DestroyCrate(gameObject);
        }
    }
}
