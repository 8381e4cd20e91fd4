/*
 * Cycles reward previews on a gacha screen. SetData looks up each reward, loads its texture from
 * the pool, and marks the set ready once every load returns. While cycling is enabled and data is
 * ready, Update steps a per-item state machine: fade the name and picture in, hold, fade out, wait
 * hidden, then advance with wraparound. Pooled textures are released when new data replaces the
 * old set or the object is destroyed.
 */
using System.Collections.Generic;
using EB.Collections;
using EB;
using UnityEngine;
using Time = UnityEngine.Time;

public class GachaAttract : MonoBehaviour
{
    private LerpAlphaAnimation[] lerpAlphas;
    private UILabel itemName;
    private UITexture itemTexture;
    /// <summary>
    /// Set by EnableCycling; Update needs both this and dataReady to be true.
    /// </summary>
    private bool isCycling;
    private bool dataReady;

    private class AttractItem {
        public Texture2D texture;
        public GachaManager.GachaRewardInfo rewardInfo;
    }
    private List<AttractItem> attractItems;

    private int currentItemIndex;
    private State currentItemState;
    private float waitTime;


    public void EnableCycling(bool enabled)
    {
        EB.Debug.Log("GachaAttract > EnableCycling > " + enabled);
        isCycling = enabled;
    }

    public void SetData(List<string> items)
    {
        // Reset uses lerpAlphas, so SetData must come after Awake.
        Reset();

        attractItems = new List<AttractItem>();

        // Counts outstanding loads. With an empty list it starts at zero and no callback runs, so
        // dataReady stays false and nothing cycles.
        int pendingLoads = items.Count;
        foreach (string item in items)
        {
            GachaManager.GachaRewardInfo rewardInfo = GachaManager.Instance.GetRewardInfo(item);

            AttractItem attractItem = new AttractItem();
            attractItem.rewardInfo = rewardInfo;
            attractItems.Add(attractItem);

            // attractItem is declared inside the loop, so each callback fills its own item even if
            // loads finish out of order.
            TexturePoolManager.Instance.LoadTexture(rewardInfo.texturePath, this, (Texture2D tex) => {
                attractItem.texture = tex;
                pendingLoads--;
                if (pendingLoads == 0)
                {
                    dataReady = true;
                }
            });
        }
    }

    void Awake()
    {
        lerpAlphas = EB.Util.FindAllComponents<LerpAlphaAnimation>(gameObject);

        GameObject itemNameObject = EB.Util.GetObjectExactMatch(gameObject, "ItemName");
        itemName = EB.Util.FindComponent<UILabel>(itemNameObject);

        GameObject itemTextureObject = EB.Util.GetObjectExactMatch(gameObject, "ItemTexture");
        itemTexture = EB.Util.FindComponent<UITexture>(itemTextureObject);

        // Initialize the detail items as hidden
        itemName.text = string.Empty;
        // Widgets start transparent, so nothing shows until the first fade up.
        foreach (var lerpAlpha in lerpAlphas)
        {
            UIWidget uiWidget = lerpAlpha.gameObject.GetComponent<UIWidget>();
            if (uiWidget != null)
                uiWidget.alpha = 0;
        }
    }

    void Update()
    {
        if (isCycling && dataReady)
        {
            AttractItem currentItem = attractItems[currentItemIndex];

            if (currentItemState == State.Idle)
            {
                // Start showing the item
                itemName.text = currentItem.rewardInfo.friendlyName;
                itemTexture.mainTexture = currentItem.texture;
                AdjustTextureDimensionsForCategory(itemTexture, currentItem.rewardInfo.category);
                foreach (var lerpAlpha in lerpAlphas)
                {
                    lerpAlpha.startPoint = 0;
                    lerpAlpha.endPoint = 1;
                    lerpAlpha.animationDuration = Tuning.Instance.Gacha_Attract_FadeDuration;
                    lerpAlpha.BeginAnimation();
                }
                currentItemState = State.FadeUp;
            }
            else if (currentItemState == State.FadeUp)
            {
                // All fades share one duration, so the first one finishing stands for all of them.
                if (!lerpAlphas[0].IsAnimating())
                {
                    currentItemState = State.Wait;
                    // The hold time is read from Tuning again for each item.
                    waitTime = Tuning.Instance.Gacha_Attract_TimeToShowItem;
                }
            }
            else if (currentItemState == State.Wait)
            {
                waitTime -= Time.deltaTime;
                if (waitTime <= 0)
                {
                    // Start hiding the item
                    foreach (var lerpAlpha in lerpAlphas)
                    {
                        lerpAlpha.startPoint = 1;
                        lerpAlpha.endPoint = 0;
                        lerpAlpha.animationDuration = Tuning.Instance.Gacha_Attract_FadeDuration;
                        lerpAlpha.BeginAnimation();
                    }
                    currentItemState = State.FadeDown;
                }
            }
            else if (currentItemState == State.FadeDown)
            {
                if (!lerpAlphas[0].IsAnimating())
                {
                    currentItemState = State.HiddenWait;
                    waitTime = Tuning.Instance.Gacha_Attract_TimeBetweenItems;
                }
            }
            else if (currentItemState == State.HiddenWait)
            {
                waitTime -= Time.deltaTime;
                if (waitTime <= 0)
                {
                    // Move on to the next item
                    currentItemIndex = (currentItemIndex + 1) % attractItems.Count;
                    currentItemState = State.Idle;
                }
            }
        }
    }

    void OnDestroy()
    {
        ReleaseTextures();
    }

    void AdjustTextureDimensionsForCategory(UITexture itemTexture, GachaManager.GachaResult.RewardCategory rewardCategory)
    {
        Vector3 originalScale = itemTexture.transform.localScale;
        Vector3 itemScale = originalScale;

        switch (rewardCategory)
        {
            case GachaManager.GachaResult.RewardCategory.Weapon:
            case GachaManager.GachaResult.RewardCategory.Boost:
                // Adjust in accordance with spritesheet aspect ratio
                itemScale = new Vector3(originalScale.x, originalScale.x / 2, 1);
                break;
            case GachaManager.GachaResult.RewardCategory.Cac:
            case GachaManager.GachaResult.RewardCategory.SoftCurrency:
            case GachaManager.GachaResult.RewardCategory.SkillPoints:
                itemScale = new Vector3(originalScale.x, originalScale.x, 1);
                break;
        }

        // Categories not listed keep the original scale. The scale is written only when y moves by
        // more than one unit, so a Weapon after a Cac at x 256 rewrites y from 256 to 128, while
        // repeats of one category leave it alone.
        if (Mathf.Abs(itemScale.y - originalScale.y) > 1)
        {
            // Only set the scale if it has changed significatly
            itemTexture.transform.localScale = itemScale;
        }
    }

    private void ReleaseTextures()
    {
        if (attractItems != null)
        {
            foreach (AttractItem attractItem in attractItems)
            {
                // Each item holds one pool reference from SetData, released here by its texture
                // path.
                TexturePoolManager.Instance.ReleaseTexture(attractItem.rewardInfo.texturePath);
            }
            // Nulling the list makes a repeat call do nothing until SetData builds a new list.
            attractItems = null;
        }
    }

    private void Reset()
    {
        ReleaseTextures();
        foreach (var lerpAlpha in lerpAlphas)
        {
            UIWidget uiWidget = lerpAlpha.gameObject.GetComponent<UIWidget>();
            if (uiWidget != null)
                uiWidget.alpha = 0;
        }
        // Clearing dataReady stops Update until the new loads finish, and the state machine
        // restarts at the first item in Idle.
        dataReady = false;
        currentItemIndex = 0;
        currentItemState = State.Idle;
    }

    private enum State
    {
        /// <summary>
        /// Idle shows the current item and starts the fade in; the other states advance when the
        /// fade completes or when waitTime runs out.
        /// </summary>
        Idle,
        FadeUp,
        Wait,
        FadeDown,
        HiddenWait
    }
}
