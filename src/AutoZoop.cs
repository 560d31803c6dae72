/*
 * On each enable, starts a zoop on the target if it carries a ZoopAnimation.
 */
using UnityEngine;

public class AutoZoop : MonoBehaviour
{
    public GameObject zoopTarget;

    void OnEnable()
    {
        if (zoopTarget != null && zoopTarget.GetComponent<ZoopAnimation>() != null)
        {
            ZoopAnimation.StartZoop(zoopTarget, true);
        }
    }
}
