/*
 * Marks a UI object that can display a tutorial arrow for its tutorial id. It registers with
 * TutorialManager on Start and unregisters on destroy. The manager calls ShowArrow or HideArrow,
 * which record the requested state and add or remove a BigArrow component set up from angle,
 * offset and type. Presses and clicks activate the matching sequence events for the tutorial id.
 */
using UnityEngine;
using EB.Sequence;

public class UITutorialArrow : MonoBehaviour
{
    public float angle = 0f;
    public string tutorialId = string.Empty;

    public Vector3 offset = Vector3.zero;

    private BigArrow arrow;
    public bool isArrowActive = false; //this is used to keep track if the arrow should be active or not

    public bool isArrowAllowed = true;
    public BigArrow.ArrowType arrowType = BigArrow.ArrowType.UI;
 
    public void ShowArrow()
    {
        isArrowActive = true;
        DoShowArrow();
    }

    public void DoShowArrow()
    {

        // When arrows are not allowed, a show request removes any existing arrow while
        // isArrowActive stays true.
        if (isArrowAllowed)
        {
            // Only one BigArrow is created; repeated show calls keep the existing one.
            if (arrow == null)
            {

                arrow = this.gameObject.AddComponent<BigArrow>();
                arrow.SetArrowType(arrowType);
                arrow.transform.position = this.gameObject.transform.position;
                arrow.SetOffset(offset.x, offset.y, offset.z);                
                arrow.SetAngle(angle);
                arrow.SetUIParent(this.gameObject);
                arrow.SetCallback(OnClickedFromArrow);
            


            }
        } else {
            DoHideArrow();
        }
    }

    public void OnClickedFromArrow() {
      
    }

  



    public void Start() {

        TutorialManager.Instance.RegisterArrow(tutorialId, this);
    }

    public void HideArrow()
    {
        isArrowActive = false;
        DoHideArrow();
    }

    public void DoHideArrow()
    {
        GameObject.Destroy(arrow);
        arrow = null;
    }


    /// <summary>
    /// Unregisters before changing the id, since UnRegisterArrow finds the list by the old id.
    /// </summary>
    public void ReregisterArrow(string newTutorialId)
    {
        TutorialManager.Instance.UnRegisterArrow(tutorialId, this);
        this.tutorialId = newTutorialId;
        TutorialManager.Instance.RegisterArrow(tutorialId, this);
    }

    public void OnUILayerChange(bool state)
    {
        // Registering again also reprocesses the id, reapplying its show or hide state.
        TutorialManager.Instance.RegisterArrow(tutorialId, this);
    }
	
    public void OnDestroy() 
    {
        HideArrow();
        // The manager may already be gone during teardown, hence the null check.
        if (TutorialManager.Instance != null) {
            TutorialManager.Instance.UnRegisterArrow(tutorialId, this);
        }
    }

    public void OnPress(bool down)
    {
        if (down)
        {
            EB.Sequence.Component.Activate(this.gameObject, this.tutorialId, typeof(SequenceEvent_OnButtonPressed));
        }
    }

    public void OnClick()
    {
        EB.Sequence.Component.Activate(this.gameObject, this.tutorialId, typeof(SequenceEvent_OnButtonClick));
    }

}
