/*
 * Shows a timed reward popup. Awake caches the header label, the secondary label and the texture.
 * SetParameters can swap the header to the unlock text, then asks TexturePoolManager for the
 * image, and the secondary text is written only once that texture arrives. After the in-transition
 * finishes, a coroutine waits _timeOnScreen seconds and closes the popup. The out-transition then
 * clears both championship reward flags and hands the pooled texture back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChampionshipRewardUI : PopupScript {

    private UILabel firstLabel;
    private UILabel secondLabel;
    private Weapon _weapon;

    private UITexture texture;

    public float _timeOnScreen = 1.0f;

    private string _secondary = string.Empty;
    private string _texturePath = string.Empty;

    private void Awake() {
        firstLabel = EB.Util.GetObjectExactMatch(this.gameObject, "Label").GetComponent<UILabel>();
        secondLabel = EB.Util.GetObjectExactMatch(this.gameObject, "WeaponLabel").GetComponent<UILabel>();
        texture = EB.Util.FindComponent<UITexture>(EB.Util.GetObjectExactMatch(this.gameObject, "Texture"));

        firstLabel.text = EB.Localizer.Format("ID_UI_STAGEINFO_SPECIAL_REWARDS", string.Empty);
    }

    public void SetParameters( string texturePath, string secondary, bool isUnlock ) {
        if (isUnlock) {
            firstLabel.text = EB.Localizer.Format("ID_UI_RESULTS_UNLOCK", string.Empty);
        }
        _secondary = secondary;
        // The path is kept so ReleaseTexture can return the same texture to the pool on close; an
        // empty path skips the release.
        _texturePath = texturePath;
        LoadTexture(texturePath);
    }

    private void LoadTexture( string Path ) {
        TexturePoolManager.Instance.LoadTexture( Path, (Texture2D tex) => {
            texture.mainTexture = tex;
            secondLabel.text = _secondary;
        });
    }

    protected override void OnTransitionInComplete() {
        StartCoroutine(stayOnScreen());
    }

    protected override void OnTransitionOutComplete() {
        ChampionshipData.Instance._rewardWeapon = false;
        ChampionshipData.Instance._rewardItem = false;

        ReleaseTexture();
        base.OnTransitionOutComplete();
    }

    IEnumerator stayOnScreen() {
        // With the default of 1.0, the popup closes one second after it finished sliding in.
        yield return new WaitForSeconds(_timeOnScreen);
        Close(gameObject);
    }

    void ReleaseTexture() {
        if ( !string.IsNullOrEmpty( _texturePath ) ) {
            TexturePoolManager.Instance.ReleaseTexture( _texturePath );
        }
    }
}
