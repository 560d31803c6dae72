/*
 * Unfreezes the SkeletonGraphic on this object when it starts, if it is frozen.
 */
using UnityEngine;

public class FirstFrameFreeze : MonoBehaviour {

    void Start()
    {
        var anim = gameObject.GetComponent<Spine.Unity.SkeletonGraphic>();
        if (anim.freeze == true) anim.freeze = false;
    }
}
