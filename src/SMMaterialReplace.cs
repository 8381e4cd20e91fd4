/*
 * On start, swaps OrigMat for NewMat on this object's SmoothMoves bone animation, and does nothing
 * when the object has none.
 */
using UnityEngine;

public class SMMaterialReplace : MonoBehaviour
{
    public Material OrigMat;
    public Material NewMat;

    void Start()
    {
        SmoothMoves.BoneAnimation bone;
        bone = GetComponent<SmoothMoves.BoneAnimation>();
        if (bone != null)
        {
            bone.SwapMaterial(OrigMat, NewMat);
        }
    }
}
