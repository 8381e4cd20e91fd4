/*
 * Shows a gacha reward on a teleporter robot. Open and Close switch the teleporter between its
 * open and closed clips and fade a spin hint. SetSpinResult starts a coroutine that loads a
 * texture for each pre-spin prize and for the final result, flies a copy of the table's token into
 * the machine, and waits for the slot clip's "done" event from PlayAnimEvent. It then fades each
 * reward in and out and reveals the final one with its labels. animState is shared by Open, Close,
 * Update (which loops the hover clip) and the coroutine, and every member relies on the child
 * references Awake resolves by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GachaSpinner : MonoBehaviour {
    public AudioEvent startSpinAudioEvent;
    public AudioEvent prizeAwardedAudioEvent;
    public AudioEvent teleportAudioEvent;
    public AudioEvent finalTeleportAudioEvent;
    public AudioEvent slotAudioEvent;
    public ParticleSystem teleportOpenVfx;
    public ParticleSystem teleportSpinningVfx;

    /// <summary>
    /// Paths loaded during the current spin, kept so UnloadTextures can release each one
    /// afterwards; a path loaded twice is recorded twice and released twice.
    /// </summary>
    private List<string> loadedTextures = new List<string>();
    private GameObject itemCountContainer;
    private GameObject tokenContainer;
    private Animation teleporterAnim;
    private Animation rewardAnim;
    private GameObject rewardDetails;
    private UILabel itemAwardedHint;
    private UILabel itemNameLabel;
    private UILabel itemCountLabel;
    private UIWidget itemCountBg;
    private UITexture itemTexture;
    private UITexture cacTextureBg;
    private AudioEmitter audioEmitter;
    private LerpAlphaAnimation gachaSpinHintLerp;
    private LerpAnimation tokenLerpAnim;
    private UIWidget gachaSpinHint;
    /// <summary>
    /// Only Closed, Open and Hovering are assigned in this class.
    /// </summary>
    private GachaAnimationState animState = GachaAnimationState.Closed;
    /// <summary>
    /// Outstanding texture loads for the current spin; set to the prize count plus one, decremented
    /// by each load callback, and polled by the coroutine until it reaches zero.
    /// </summary>
    private int animationPendingLoads = 0;
    /// <summary>
    /// Set just after the slot clip starts and cleared by the clip's "done" event in PlayAnimEvent,
    /// which is how the coroutine learns the slot animation has finished.
    /// </summary>
    private bool waitingForAnimEvent = false;
    /// <summary>
    /// Captured in Awake so the fly-off displacement can be undone at the end of each spin.
    /// </summary>
    private Vector3 rewardAnimStartPos;
    private Vector3 tokenContainerOriginalPos;
    /// <summary>
    /// Baseline scale that AdjustTextureDimensionsForCategory resizes from, so category changes
    /// never compound across rewards.
    /// </summary>
    private Vector3 itemTextureOriginalSize;

    const string CacBgTexPath = "currency_ui/gacha_cac_bg.jpg";

    /// <summary>
    /// Acts only from Closed, so a repeated call does nothing; after the open clip ends, Update
    /// keeps the hover clip looping. The hint fades from its current alpha rather than from 1, so
    /// opening mid-fade doesn't jump.
    /// </summary>
    public void Open() {
        if (animState == GachaAnimationState.Closed) {
            AnimationState openAnimState = teleporterAnim["gacha_spinner_open"];
            teleporterAnim.Play("gacha_spinner_open");
            animState = GachaAnimationState.Open;
            gachaSpinHintLerp.startPoint = gachaSpinHint.alpha;
            gachaSpinHintLerp.endPoint = 0f;
            gachaSpinHintLerp.BeginAnimation();
            if (teleportOpenVfx != null) teleportOpenVfx.Play();
        }
    }

    /// <summary>
    /// Any non-Closed state, Hovering included, plays the close clip and fades the hint back to
    /// fully visible; both effects are stopped.
    /// </summary>
    public void Close() {
        EB.Debug.Log("GachaSpinner > Close > animState: " + animState);
        if (animState != GachaAnimationState.Closed) {
            AnimationState closeAnimState = teleporterAnim["gacha_spinner_close"];
            teleporterAnim.Play("gacha_spinner_close");
            animState = GachaAnimationState.Closed;
            gachaSpinHintLerp.startPoint = gachaSpinHint.alpha;
            gachaSpinHintLerp.endPoint = 1f;
            gachaSpinHintLerp.BeginAnimation();
            if (teleportOpenVfx != null) teleportOpenVfx.Stop();
            if (teleportSpinningVfx != null) teleportSpinningVfx.Stop();
        }
    }

    /// <summary>
    /// Returns at once; the sequence runs as a coroutine and calls animationCompleteCallback only
    /// at its very end. prespinResults may be null, but tableItem is dereferenced for its token.
    /// </summary>
    public void SetSpinResult(GachaManager.GachaResult result, List<EB.Sparx.GachaPossiblePrize> prespinResults, GachaTableItem tableItem, EB.Action animationCompleteCallback) {
        EB.Coroutines.Run(AnimateGachaResult(result, prespinResults, tableItem, animationCompleteCallback));
    }

    public void Exit() {

    }

    /// <summary>
    /// Receives events raised by animation clips by name: "slot" swaps the open effect for the
    /// spinning effect and plays the slot sound, "done" releases the coroutine waiting after the
    /// slot clip, and other names are ignored.
    /// </summary>
    public void PlayAnimEvent(string eventName) {
        if (eventName == "slot") {
            audioEmitter.Play(slotAudioEvent);
            if (teleportOpenVfx != null) teleportOpenVfx.Stop();
            if (teleportSpinningVfx != null) teleportSpinningVfx.Play();
        } else if (eventName == "done") {
            waitingForAnimEvent = false;
        }
    }

    /// <summary>
    /// Parents are looked up before their children: rewardDetails, rewardObj and itemCountContainer
    /// must be found first because the later lookups search inside them.
    /// </summary>
    void Awake() {
        GameObject robotObj = EB.Util.GetObjectExactMatch(gameObject, "Robot");
        teleporterAnim = EB.Util.FindComponent<Animation>(robotObj);

        GameObject rewardObj = EB.Util.GetObjectExactMatch(gameObject, "RewardImage");
        rewardAnim = EB.Util.FindComponent<Animation>(rewardObj);
        rewardAnimStartPos = rewardAnim.transform.localPosition;

        rewardDetails = EB.Util.GetObjectExactMatch(gameObject, "RewardDetails");
        GameObject itemNameLabelObj = EB.Util.GetObjectExactMatch(rewardDetails, "ItemName");
        itemNameLabel = itemNameLabelObj.GetComponent<UILabel>();

        itemCountContainer = EB.Util.GetObjectExactMatch(rewardObj, "Count");
        // Searched on the whole reward image rather than on itemCountContainer, so it returns
        // whatever UILabel FindComponent reaches first under it.
        itemCountLabel = EB.Util.FindComponent<UILabel>(rewardObj);

        GameObject rewardTextureObj = EB.Util.GetObjectExactMatch(rewardObj, "RewardTexture");
        itemTexture = EB.Util.FindComponent<UITexture>(rewardTextureObj);
        itemTextureOriginalSize = itemTexture.transform.localScale;

        GameObject cacBgTexObj = EB.Util.GetObjectExactMatch(rewardObj, "CacTextureBackground");
        cacTextureBg = EB.Util.FindComponent<UITexture>(cacBgTexObj);
        // Hidden at startup and again at the start of each reveal, while its alpha still follows
        // the item texture.
        cacTextureBg.gameObject.SetActive(false);

        GameObject itemAwardedHintObj = EB.Util.GetObjectExactMatch(rewardDetails, "HintYouGot");
        itemAwardedHint = EB.Util.FindComponent<UILabel>(itemAwardedHintObj);

        tokenContainer = EB.Util.GetObjectExactMatch(gameObject, "TokenContainer");
        tokenLerpAnim = EB.Util.FindComponent<LerpAnimation>(tokenContainer);
        tokenContainerOriginalPos = tokenContainer.transform.localPosition;

        GameObject itemCountBgObj = EB.Util.GetObjectExactMatch(itemCountContainer, "Bg");
        itemCountBg = EB.Util.FindComponent<UIWidget>(itemCountBgObj);

        audioEmitter = EB.Util.FindComponent<AudioEmitter>(gameObject);

        GameObject gachaSpinHintObj = EB.Util.GetObjectExactMatch(gameObject, "GachaSpinHint");
        gachaSpinHintLerp = EB.Util.FindComponent<LerpAlphaAnimation>(gachaSpinHintObj);
        gachaSpinHint = EB.Util.FindComponent<UIWidget>(gachaSpinHintObj);

        // The background texture is requested with this component passed as an extra argument and
        // released in OnDestroy; the callback just assigns it whenever it arrives.
        TexturePoolManager.Instance.LoadTexture(CacBgTexPath, this, (Texture2D tex) => {
            cacTextureBg.mainTexture = tex;
        });

        // Starts with empty labels, the count badge and item texture hidden, and the awarded hint
        // invisible.
        HideRewards();
    }

    /// <summary>
    /// Restarts the hover clip whenever nothing is playing in Open or Hovering, so hovering follows
    /// the open and slot clips without cutting them off; Closed is excluded so the close clip plays
    /// once and stays.
    /// </summary>
    void Update() {
        if ((animState == GachaAnimationState.Open || animState == GachaAnimationState.Hovering) && !teleporterAnim.isPlaying) {
            teleporterAnim.Play("gacha_spinner_hover");
        }
    }

    void OnDestroy() {
        TexturePoolManager.Instance.ReleaseTexture(CacBgTexPath);
    }

    void HideRewards() {
        itemNameLabel.text = string.Empty;
        itemCountLabel.text = string.Empty;
        itemCountContainer.SetActive(false);
        itemTexture.gameObject.SetActive(false);
        itemAwardedHint.alpha = 0f;
    }

    /// <summary>
    /// Records the path for later release and stores the texture on the given DisplayResult when
    /// the pool calls back, which is what the coroutine's pending-load wait counts down on.
    /// </summary>
    private void LoadDisplayTexture(DisplayResult displayResult) {
        loadedTextures.Add(displayResult.result.rewardTexturePath);
        TexturePoolManager.Instance.LoadTexture(displayResult.result.rewardTexturePath, (Texture2D tex) => {
            displayResult.texture = tex;
            animationPendingLoads--;
        });
    }

    /// <summary>
    /// Weapon, Boost, SoftCurrency and any unlisted category keep the original scale; Cac,
    /// SkillPoints and GachaSpin become a square 1.5 times the original height, e.g. original (200,
    /// 100, 1) becomes (150, 150, 1). The parameter shadows the field of the same name.
    /// </summary>
    private void AdjustTextureDimensionsForCategory(UITexture itemTexture, GachaManager.GachaResult.RewardCategory rewardCategory) {
        Vector3 goalSize = itemTextureOriginalSize;
        switch (rewardCategory) {
            case GachaManager.GachaResult.RewardCategory.Weapon:
            case GachaManager.GachaResult.RewardCategory.Boost:
            case GachaManager.GachaResult.RewardCategory.SoftCurrency:
                goalSize = itemTextureOriginalSize;
                break;
            case GachaManager.GachaResult.RewardCategory.Cac:
            case GachaManager.GachaResult.RewardCategory.SkillPoints:
            case GachaManager.GachaResult.RewardCategory.GachaSpin:
                goalSize = new Vector3(itemTextureOriginalSize.y * 1.5f, itemTextureOriginalSize.y * 1.5f, 1f);
                break;
        }
        itemTexture.transform.localScale = goalSize;
    }

    /// <summary>
    /// Clears the list after releasing so the next spin starts with no recorded paths.
    /// </summary>
    private void UnloadTextures() {
        foreach (string texturePath in loadedTextures) {
            TexturePoolManager.Instance.ReleaseTexture(texturePath);
        }
        loadedTextures.Clear();
    }

    private IEnumerator AnimateGachaResult(GachaManager.GachaResult result, List<EB.Sparx.GachaPossiblePrize> prespinResults, GachaTableItem tableItem, EB.Action animationCompleteCallback) {
        tokenContainer.SetActive(true);
        // One slot per pre-spin prize plus the final result at the last index: 3 pre-spins give 4
        // slots, 4 pending loads and the final result at index 3.
        animationPendingLoads = (prespinResults != null ? prespinResults.Count : 0) + 1;
        DisplayResult[] displayResults = new DisplayResult[animationPendingLoads];
        if (prespinResults != null) {
            for (int i = 0; i < prespinResults.Count; i++) {
                displayResults[i] = new DisplayResult();
                EB.Sparx.GachaPossiblePrize prize = prespinResults[i];
                // Pre-spin prizes are wrapped as results so the reveal loop can treat them like
                // the real one; only their texture and category are used there, and the labels
                // come from the final result.
                displayResults[i].result = new GachaManager.GachaResult(prize.Data, prize.Type, 0, 0);
                LoadDisplayTexture(displayResults[i]);
            }
        }
        int finalIdx = displayResults.Length - 1;
        displayResults[finalIdx] = new DisplayResult();
        displayResults[finalIdx].result = result;
        LoadDisplayTexture(displayResults[finalIdx]);
        while (animationPendingLoads > 0) {
            yield return null;
        }

        // The flying token is a copy of the table's token prefab with its scale and rotation;
        // names containing "_diamond" or "_platinum" are shrunk to 90%, and RotateAtSpeed is
        // removed so the copy doesn't spin in flight.
        GameObject tokenPrefab = tableItem.GetCurrentTokenPrefab();
        GameObject tokenInstance = null;
        if (tokenPrefab != null) {
            tokenInstance = NGUITools.AddChild(tokenContainer, tokenPrefab);
            tokenInstance.transform.localScale = tokenPrefab.transform.localScale;
            if (tokenPrefab.name.Contains("_diamond") || tokenPrefab.name.Contains("_platinum")) {
                tokenInstance.transform.localScale = tokenInstance.transform.localScale * 0.9f;
            }
            tokenInstance.transform.localRotation = tokenPrefab.transform.localRotation;
            RotateAtSpeed rot = EB.Util.FindComponent<RotateAtSpeed>(tokenInstance);
            if (rot != null) {
                rot.enabled = false;
                Destroy(rot);
            }
        }
        // Each loop adds local positions up to the ancestor named "GachaUI", without applying
        // parent rotation or scale, to place the table token and the lerp object in a shared
        // space.
        GameObject tableTokenInstance = tableItem.GetTokenInstance();
        Vector3 localStartPos = Vector3.zero;
        Transform t = tableTokenInstance.transform;
        while (t != null && t.gameObject.name != "GachaUI") {
            localStartPos += t.localPosition;
            t = t.parent;
        }
        Vector3 localEndPoint = Vector3.zero;
        t = tokenLerpAnim.transform;
        while (t != null && t.gameObject.name != "GachaUI") {
            localEndPoint += t.localPosition;
            t = t.parent;
        }
        Vector3 delta = localEndPoint - localStartPos;
        // Shifting the lerp's start back by the offset makes the copy begin where the table token
        // sits. E.g. table token sum (100, 0, 0), lerp sum (300, 50, 0): delta is (200, 50, 0),
        // and with endPoint (0, 0, 0) the start becomes (-200, -50, 0).
        tokenLerpAnim.startPoint = tokenLerpAnim.endPoint - delta;
        tokenLerpAnim.transform.localPosition = tokenLerpAnim.startPoint;
        tokenLerpAnim.transform.localScale = Vector3.one;
        // The real table token is hidden so only the flying copy is seen until the end of the
        // sequence.
        tableTokenInstance.SetActive(false);
        tokenLerpAnim.animationDuration = Tuning.Instance.Gacha_Token_LerpTime;
        tokenLerpAnim.BeginAnimation();

        while (tokenLerpAnim.IsAnimating()) {
            yield return null;
        }
        teleporterAnim.Play("gacha_spinner_slot");
        waitingForAnimEvent = true;
        while (waitingForAnimEvent) {
            yield return null;
        }
        // Hovering lets Update loop the hover clip after the slot clip; the token container is
        // reset to its original position and hidden for the next spin.
        animState = GachaAnimationState.Hovering;
        tokenContainer.transform.localPosition = tokenContainerOriginalPos;
        tokenContainer.SetActive(false);
        float pauseForEachReward = Tuning.Instance.Gacha_Spin_PauseForEachReward;
        float pauseBetweenRewards = Tuning.Instance.Gacha_Spin_PauseBetweenEachReward;
        float fadeTime = Tuning.Instance.Gacha_Spin_RewardFadeTime;
        float pauseAndFadeTimeScale = Tuning.Instance.Gacha_Spin_PauseAndFadeTimeScale;
        audioEmitter.Play(startSpinAudioEvent);
        cacTextureBg.gameObject.SetActive(false);
        // Each entry fades in over fadeTime, holds for pauseForEachReward, then either fades out
        // and waits pauseBetweenRewards or, for the last entry, reveals its labels. Alpha rises by
        // deltaTime / fadeTime per frame, so a fade lasts about fadeTime seconds.
        for (int i = 0; i < displayResults.Length; i++) {
            bool isLastItem = (i == displayResults.Length - 1);
            DisplayResult currentItem = displayResults[i];
            itemTexture.mainTexture = displayResults[i].texture;
            itemTexture.alpha = 0f;
            cacTextureBg.alpha = 0f;
            itemTexture.gameObject.SetActive(true);
            AdjustTextureDimensionsForCategory(itemTexture, displayResults[i].result.rewardCategory);

            while (itemTexture.alpha < 1f) {
                itemTexture.alpha += (Time.deltaTime / fadeTime);
                cacTextureBg.alpha = itemTexture.alpha;
                yield return null;
            }
            if (isLastItem) {
                audioEmitter.Play(finalTeleportAudioEvent);
            } else {
                audioEmitter.Play(teleportAudioEvent);
            }
            float currPauseTime = 0f;
            while (currPauseTime < pauseForEachReward) {
                currPauseTime += Time.deltaTime;
                yield return null;
            }

            if (!isLastItem) {
                while (itemTexture.alpha > 0f) {
                    itemTexture.alpha -= (Time.deltaTime / fadeTime);
                    cacTextureBg.alpha = itemTexture.alpha;
                    yield return null;
                }
                currPauseTime = 0f;
                while (currPauseTime < pauseBetweenRewards) {
                    currPauseTime += Time.deltaTime;
                    yield return null;
                }
            } else {
                itemNameLabel.text = result.rewardNameWithQuantity;
                itemNameLabel.alpha = 0f;
                itemCountLabel.text = "" + result.rewardCount;
                // The count badge shows only for counts above 1 and never for SoftCurrency,
                // SkillPoints or GachaSpin.
                bool isCountVisible = result.rewardCount > 1;
                switch (result.rewardCategory) {
                    case GachaManager.GachaResult.RewardCategory.SoftCurrency:
                    case GachaManager.GachaResult.RewardCategory.SkillPoints:
                    case GachaManager.GachaResult.RewardCategory.GachaSpin:
                        isCountVisible = false;
                        break;
                }
                itemCountContainer.SetActive(isCountVisible);
                itemTexture.gameObject.SetActive(true);
                itemAwardedHint.alpha = 1f;
                audioEmitter.Play(prizeAwardedAudioEvent);
                while (itemNameLabel.alpha < 1f) {
                    itemNameLabel.alpha += (Time.deltaTime / fadeTime);
                    itemAwardedHint.alpha = itemNameLabel.alpha;
                    itemCountLabel.alpha = itemNameLabel.alpha;
                    itemCountBg.alpha = itemNameLabel.alpha;
                    yield return null;
                }
            }
            // Once the index passes Gacha_Spin_PrespinsAtFullSpeed, timings shrink and compound.
            // With threshold 2, scale 0.8 and fadeTime 1, items 0 to 3 fade in 1 second, item 4 in
            // 0.8 and item 5 in 0.64.
            if (i > Tuning.Instance.Gacha_Spin_PrespinsAtFullSpeed) {
                pauseForEachReward *= pauseAndFadeTimeScale;
                pauseBetweenRewards *= pauseAndFadeTimeScale;
                fadeTime *= pauseAndFadeTimeScale;
            }
        }
        // Swaps back to the open effect and holds the final reward on screen for
        // Gacha_Spin_FinalRewardPauseTime seconds.
        if (teleportOpenVfx != null) teleportOpenVfx.Play();
        if (teleportSpinningVfx != null) teleportSpinningVfx.Stop();
        float pauseTime = Tuning.Instance.Gacha_Spin_FinalRewardPauseTime;
        while (pauseTime > 0f) {
            pauseTime -= Time.deltaTime;
            yield return null;
        }
        // Clip speed is the reciprocal of this value, so 0.5 plays the fly-off twice as fast; zero
        // or a negative value skips the fly-off.
        float animSpeed = Tuning.Instance.Gacha_Spin_RewardFlyOffTime;
        if (animSpeed > 0f) {
            rewardAnim.Play();
            foreach (AnimationState state in rewardAnim) {
                state.speed = 1f / animSpeed;
            }
            while (rewardAnim.isPlaying) {
                yield return null;
            }
        }
        // The count badge and texture object are hidden first, while the loop still counts the
        // texture alpha down to drive the fade of the name label, hint and count widgets.
        itemCountContainer.SetActive(false);
        itemTexture.gameObject.SetActive(false);
        itemAwardedHint.alpha = 0.0f;
        float finalFadeTime = Tuning.Instance.Gacha_Spin_FinalRewardFadeOutTime;
        while (itemTexture.alpha > 0f) {
            itemTexture.alpha -= (Time.deltaTime / finalFadeTime);
            cacTextureBg.alpha = itemTexture.alpha;
            itemNameLabel.alpha = itemTexture.alpha;
            itemAwardedHint.alpha = itemTexture.alpha;
            itemCountLabel.alpha = itemTexture.alpha;
            itemCountBg.alpha = itemTexture.alpha;
            yield return null;
        }
        // Everything changed for the spin is restored before the callback: reward position, the
        // table token's visibility, the temporary copy and the pooled textures.
        rewardAnim.transform.localPosition = rewardAnimStartPos;
        tableTokenInstance.SetActive(true);
        tableItem.ScaleToken(true, EB.SafeAction.Wrap(this, () => {}));
        Destroy(tokenInstance);
        UnloadTextures();
        animationCompleteCallback();
    }

    public enum GachaAnimationState {
        Closed,
        Open,
        Hovering,
        StopHovering,
        Slotting
    };

    /// <summary>
    /// Pairs a result with its loaded texture; texture stays null until the pool's callback runs.
    /// </summary>
    private class DisplayResult {
        public Texture2D texture;
        public GachaManager.GachaResult result;
    }
}
